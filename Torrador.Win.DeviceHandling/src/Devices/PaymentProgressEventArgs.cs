/*
 * Carries a progress update raised during a payment: the device, a message such as text for the
 * customer, and a NoReturn flag. The constructor stores all three as given, and each property
 * stays settable.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class PaymentProgressEventArgs: EventArgs
    {
        private string m_Message;
        private bool m_noReturn;
        private Device m_Device;


        /// <summary>
        /// Parameter order is device, flag, message; the flag's meaning is set by whoever raises
        /// and handles the event, not by anything here.
        /// </summary>
        public PaymentProgressEventArgs(Device device, bool noReturn, string message)
        {
            m_Device = device;
            m_Message = message;
            m_noReturn = noReturn;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public bool NoReturn
        {
            get { return m_noReturn; }
            set { m_noReturn = value; }
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }
    }
}
