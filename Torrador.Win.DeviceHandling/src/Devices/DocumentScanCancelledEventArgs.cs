/*
 * Carries only the device whose document scan was cancelled; the constructor stores it without a
 * null check.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class DocumentScanCancelledEventArgs: EventArgs
    {
        private Device m_Device;


        public DocumentScanCancelledEventArgs(Device device)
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
