/*
 * Carries a refused card token request in full: the device, a result of type
 * OciusTransactionResult, the card details as text, the transaction time, merchant and terminal
 * ids, scheme name, floor limit, sequence and authorisation codes, verification and capture
 * methods, and an error string. The constructor takes all sixteen values by position and copies
 * each into its private field. Each field is then exposed through a read-write property that does
 * no validation.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class TokenRefusedEventArgs : EventArgs
    {
        private Device m_Device;
        private OciusTransactionResult m_OciusTransactionResult;
        private string m_CardNumber;
        /// <summary>
        /// The expiry, issue and start values are strings, not dates, so their format is whatever
        /// the raiser supplies; nothing here parses them.
        /// </summary>
        private string m_CardExpiryDate;
        private string m_CardIssueNumber;
        private string m_CardStartDate;
        /// <summary>
        /// The only date held as a DateTime; its Kind and time zone are whatever the caller's value
        /// carried.
        /// </summary>
        private DateTime m_TransactionDateTime;
        private string m_MerchantNumber;
        private string m_TerminalId;
        private string m_CardSchemeName;
        /// <summary>
        /// Decimal keeps base-10 amounts exact: a floor limit of 25.10 stays 25.10 rather than
        /// becoming a binary approximation.
        /// </summary>
        private decimal m_CardFloorLimit;
        private string m_EftSequenceNumber;
        private string m_AuthorisationCode;
        private string m_CustomerVerificationMethod;
        private string m_CaptureMethod;
        private string m_ErrorString;
        
       
        /// <summary>
        /// Fourteen of the sixteen parameters are strings or other values in a long positional
        /// list. Transposing two strings, for example merchantNumber and terminalId, still
        /// compiles. The body assigns fields in parameter order, so that is where to verify the
        /// mapping after any signature change.
        /// </summary>
        public TokenRefusedEventArgs(Device device, OciusTransactionResult result, string cardNumber, string cardExpiryDate, string cardIssueNumber, string cardStartDate, DateTime transactionDateTime, string merchantNumber, string terminalId, string cardSchemeName, decimal cardFloorLimit, string eftSequenceNumber, string authorisationCode, string customerVerificationMethod, string captureMethod, string errorString)
        {
            m_Device = device;
            m_OciusTransactionResult = result;
            m_CardNumber = cardNumber;
            m_CardExpiryDate = cardExpiryDate;
            m_CardIssueNumber = cardIssueNumber;
            m_CardStartDate = cardStartDate;
            m_TransactionDateTime = transactionDateTime;
            m_MerchantNumber = merchantNumber;
            m_TerminalId = terminalId;
            m_CardSchemeName = cardSchemeName;
            m_CardFloorLimit = cardFloorLimit;
            m_EftSequenceNumber = eftSequenceNumber;
            m_AuthorisationCode = authorisationCode;
            m_CustomerVerificationMethod = customerVerificationMethod;
            m_CaptureMethod = captureMethod;
            m_ErrorString = errorString;
        }


        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public OciusTransactionResult OciusTransactionResult
        {
            get { return m_OciusTransactionResult; }
            set { m_OciusTransactionResult = value; }
        }

        public string CardNumber
        {
            get { return m_CardNumber; }
            set { m_CardNumber = value; }
        }

        public string CardExpiryDate
        {
            get { return m_CardExpiryDate; }
            set { m_CardExpiryDate = value; }
        }

        public string CardIssueNumber
        {
            get { return m_CardIssueNumber; }
            set { m_CardIssueNumber = value; }
        }

        public string CardStartDate
        {
            get { return m_CardStartDate; }
            set { m_CardStartDate = value; }
        }

        public DateTime TransactionDateTime
        {
            get { return m_TransactionDateTime; }
            set { m_TransactionDateTime = value; }
        }

        public string MerchantNumber
        {
            get { return m_MerchantNumber; }
            set { m_MerchantNumber = value; }
        }

        public string TerminalId
        {
            get { return m_TerminalId; }
            set { m_TerminalId = value; }
        }

        public string CardSchemeName
        {
            get { return m_CardSchemeName; }
            set { m_CardSchemeName = value; }
        }

        public decimal CardFloorLimit
        {
            get { return m_CardFloorLimit; }
            set { m_CardFloorLimit = value; }
        }

        public string EftSequenceNumber
        {
            get { return m_EftSequenceNumber; }
            set { m_EftSequenceNumber = value; }
        }

        public string AuthorisationCode
        {
            get { return m_AuthorisationCode; }
            set { m_AuthorisationCode = value; }
        }

        public string CustomerVerificationMethod
        {
            get { return m_CustomerVerificationMethod; }
            set { m_CustomerVerificationMethod = value; }
        }

        public string CaptureMethod
        {
            get { return m_CaptureMethod; }
            set { m_CaptureMethod = value; }
        }

        /// <summary>
        /// Holds the refusal text exactly as passed. It is separate from OciusTransactionResult,
        /// and nothing keeps the two consistent.
        /// </summary>
        public string ErrorString
        {
            get { return m_ErrorString; }
            set { m_ErrorString = value; }
        }

    }
}
