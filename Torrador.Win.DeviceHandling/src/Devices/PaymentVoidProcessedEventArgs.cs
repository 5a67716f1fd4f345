/*
 * Carries the outcome of a payment void: the device, the order id and transaction number it
 * applied to, a success flag and a failure reason. The constructor copies each argument into its
 * field with no checks.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class PaymentVoidProcessedEventArgs: EventArgs
    {
        private string m_OrderId;
        private string m_TransactionNo;
        private Device m_Device;
        private bool m_Success;
        private string m_FailureReason;


        /// <summary>
        /// Every string argument is stored as passed, including null or empty.
        /// </summary>
        public PaymentVoidProcessedEventArgs(Device device, string orderId, string transactionNo, bool success, string failureReason)
        {
            m_Device = device;
            m_OrderId = orderId;
            m_TransactionNo = transactionNo;
            m_Success = success;
            m_FailureReason = failureReason;
        }

        public string OrderId
        {
            get { return m_OrderId; }
            set { m_OrderId = value; }
        }

        public string TransactionNo
        {
            get { return m_TransactionNo; }
            set { m_TransactionNo = value; }
        }

        public bool Success
        {
            get { return m_Success; }
            set { m_Success = value; }
        }

        /// <summary>
        /// Exposes the constructor's failureReason under the name ErrorMessage. Nothing ties its
        /// content to Success, so a handler should check Success rather than infer the outcome from
        /// this text.
        /// </summary>
        public string ErrorMessage
        {
            get { return m_FailureReason; }
            set { m_FailureReason = value; }
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }
    }
}
