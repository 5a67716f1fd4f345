/*
 * Request that adds UniqueDeviceId to the base message fields.
 */
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public sealed class GenericRequest : CommandBase
    { 
        public string UniqueDeviceId { get; set; }
    }
}
