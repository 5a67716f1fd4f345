/*
 * Carries the device that hit a smartcard error and a message text. Both are stored exactly as the
 * constructor receives them, and both stay settable afterwards.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class SmartcardErrorEventArgs : EventArgs
    {
        private Device m_Device;
        private string m_Message;


        public SmartcardErrorEventArgs(Device device, string message)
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
