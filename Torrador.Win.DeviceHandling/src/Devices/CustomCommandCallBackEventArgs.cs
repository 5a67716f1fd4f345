/*
 * Carries the reply to a custom command: the device that answered, an error flag and the message
 * text. The constructor stores all three as given, and every property keeps a public setter.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class CustomCommandCallBackEventArgs : EventArgs
    {
        private string m_Message;
        private bool m_IsError;
        private Device m_Device;


        /// <summary>
        /// Parameter order is device, error flag, message, which differs from the field order
        /// above; no argument is checked for null.
        /// </summary>
        public CustomCommandCallBackEventArgs(Device device, bool isError, string message)
        {
            m_Device = device;
            m_Message = message;
            m_IsError = isError;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public bool IsError
        {
            get { return m_IsError; }
            set { m_IsError = value; }
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
    }
}
