/*
 * Describes a payment terminal addressed by a terminal ID and IP address, with a second address
 * and port for a TDMS host, plus a timeout, log file, login name and password. It implements
 * ISupportsPayment only, so it has no print or saved-payment-data members. No field has an
 * initializer, so strings start null and numbers start at zero until assigned. Each operation has
 * an empty body.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class Noire : Device, ISupportsPayment
    {
        #region Member Variables
        /// <summary>
        /// With no initializers, every string here is null and every number is zero until set, so
        /// treat null or zero as unset.
        /// </summary>
        private string _terminalId;
        private string _terminalIpAddress;
        private string _TDMSIpAddress;
        private int _TDMSIpAddressPort;
        private int _timeout;
        private string _logfile;
        /// <summary>
        /// The credentials are kept as plain strings. The Login method takes its own arguments and
        /// its base body does not read these fields.
        /// </summary>
        private string _loginName;
        private string _password;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Noire()
        {
            DeviceName = "Noire";
            DeviceDriver = "Noire";
        }

        /// <summary>
        /// The display name is read from Strings.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NOIRE;
        }

        #region Properties
        public string TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        public string TerminalIpAddress
        {
            get { return _terminalIpAddress; }
            set { _terminalIpAddress = value; }
        }

        public string TDMSIpAddress
        {
            get { return _TDMSIpAddress; }
            set { _TDMSIpAddress = value; }
        }

        public int TDMSIpAddressPort
        {
            get { return _TDMSIpAddressPort; }
            set { _TDMSIpAddressPort = value; }
        }
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string Logfile
        {
            get { return _logfile; }
            set { _logfile = value; }
        }

        public string LoginName
        {
            get { return _loginName; }
            set { _loginName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion

        #region ISupportsPayment Overrideable Methods
        public virtual void CancelPayment()
        {
        }

        public virtual void RequestPayment(string merchantAccountNumber, string merchantReferenceNumber, decimal amount, decimal cashbackAmount, bool refund)
        {
        }

        /// <summary>
        /// This extended overload carries every transaction flag plus accountId and cardType. The
        /// base body uses none of them.
        /// </summary>
        public virtual void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund,
            bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction,
            bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
        }

        public virtual void Login(string userId, string password, string options)
        {
        }

        public virtual void Logout()
        {
        }

        public virtual void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
        }

        /// <summary>
        /// Not virtual, unlike the other operations, so a subclass cannot override it. Calls
        /// through ISupportsPayment reach this body unless the subclass implements that interface
        /// again.
        /// </summary>
        public void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
        {
        }

        public virtual event PaymentErrorHandler OnPaymentError;
        public virtual event PaymentRefusedHandler OnPaymentRefused;
        public virtual event PaymentProcessedHandler OnPaymentProcessed;
        public virtual event PaymentCancelledHandler OnPaymentCancelled;
        public virtual event TokenGeneratedHandler OnTokenGenerated;
        public virtual event TokenRefusedHandler OnTokenRefused;
        /// <summary>
        /// These two events are not virtual, so a subclass can neither override nor raise them.
        /// </summary>
        public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
        public virtual event PaymentProgressHandler OnPaymentProgress;

        public virtual void RequestCustomCommand(string command)
        {
        }

        /// <summary>
        /// Also not virtual, so a subclass can only subscribe to it.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;
        #endregion
    }
}
