/*
 * Carries the device whose photo capture failed and a message text. Both come from the constructor
 * without checks and stay settable afterwards.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class PhotoErrorEventArgs: EventArgs
    {
        private Device m_Device;
        private string m_Message;


        public PhotoErrorEventArgs(Device device, string message)
        {
            m_Device = device;
            m_Message = message;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
    }
}
