using System;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// One entry of the devices editor: a device type, its device (null until a disabled type is
    /// first edited) and whether it is written to the devices file.
    /// </summary>
    public class DeviceData
    {
        public Type DeviceType { get; set; }
        public Device Device { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// The type name, with the device id for an enabled entry, e.g. "KeyboardWedge (1)".
        /// </summary>
        public string DeviceName
        {
            get { return Enabled && Device != null ? DeviceType.Name + " (" + Device.DeviceId + ")" : DeviceType.Name; }
        }
    }

    /// <summary>
    /// Raised by ctlEditDevice when a committed edit changes how the entry is listed.
    /// </summary>
    public class DeviceIdChangedEventArgs : EventArgs
    {
    }
}
