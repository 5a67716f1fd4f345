/*
 * Carries the device list that GantnerClient reports through DevicesListChanged after each
 * DevicesChanged from the DeviceController.
 */
using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Gantner.Entities;
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class DevicesListChangedEventArgs : EventArgs
    {
        public IEnumerable<DeviceEntity> Devices { get; set; }
    }
}
