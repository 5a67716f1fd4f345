/*
 * Carries a partly completed card token request: the device, the order id and transaction number,
 * the card scheme name and whether the card is a credit card. The constructor assigns each
 * argument to its field without checks, and every property has a public setter.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class TokenGeneratedPartiallyEventArgs : EventArgs
    {
        private string m_OrderId;
        private string m_TransactionNo;
        private string m_CardSchemeName;
        private bool m_IsCreditCard;
        private Device m_Device;


        /// <summary>
        /// The parameter order is device, order id, transaction number, scheme name, credit flag.
        /// The body assigns the scheme before the transaction number, but the assignments are
        /// independent, so the order has no effect.
        /// </summary>
        public TokenGeneratedPartiallyEventArgs(Device device, string orderId, string transactionNo, string cardSchemeName, bool isCreditCard)
        {
            m_Device = device;
            m_OrderId = orderId;
            m_CardSchemeName = cardSchemeName;
            m_TransactionNo = transactionNo;
            m_IsCreditCard = isCreditCard;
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

        public string CardSchemeName
        {
            get { return m_CardSchemeName; }
            set { m_CardSchemeName = value; }
        }

        public bool IsCreditCard
        {
            get { return m_IsCreditCard; }
            set { m_IsCreditCard = value; }
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }
    }
}
