/*
 * Carries only the device whose photo capture was cancelled; the constructor stores it without a
 * null check.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class PhotoCancelledEventArgs: EventArgs
    {
        private Device m_Device;


        public PhotoCancelledEventArgs(Device device)
        {
            m_Device = device;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }
    }
}
