/*
 * Reply whose Parameters hides the inherited dictionary with a separate DeviceEntity-typed one,
 * which starts null.
 */
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Gantner.Enums;
using Torrador.Win.DeviceHandling.Gantner.Entities;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class GetDevicesResponse : CommandResponse
    {
        public new Dictionary<string, DeviceEntity> Parameters { get; set; }

        public GetDevicesResponse()
            : base()
        { }
    }
}
