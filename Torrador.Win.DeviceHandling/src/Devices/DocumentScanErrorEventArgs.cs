/*
 * Carries the device whose document scan failed and an error text. Both are stored exactly as the
 * constructor receives them, and both stay settable afterwards.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class DocumentScanErrorEventArgs: EventArgs
    {
        private Device m_Device;


        public DocumentScanErrorEventArgs(Device device, string error)
        {
            m_Device = device;
            Error = error;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public string Error { get; set; }
    }
}
