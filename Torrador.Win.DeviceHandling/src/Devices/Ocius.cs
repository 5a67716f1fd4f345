/*
 * Describes a payment device reached by IP address and port, with a timeout and log file path,
 * that implements ISupportsPayment. The fields have no initializers, so the address and log path
 * start null and the port and timeout start at zero until set. Every operation has an empty body.
 * CancelPayment, both RequestPayment overloads, Login, Logout, RequestToken and
 * RequestCustomCommand are virtual, while RequestPaymentVoid is not.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class Ocius : Device, ISupportsPayment
    {
        #region Member Variables
        private string _ipAddress;
        private int _ipPort;
        private int _timeout;
        private string _logfile;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Ocius()
        {
            // DeviceName gets a general payment-device label, while DeviceDriver gets the class
            // name.
            DeviceName = "PaymentDevice";
            DeviceDriver = "Ocius";
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_OCIUS;
        }

        #region Properties
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        public int IpPort
        {
            get { return _ipPort; }
            set { _ipPort = value; }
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
        /// Not virtual, so a subclass cannot override it. Calls through ISupportsPayment reach this
        /// body unless the subclass implements that interface again.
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
        /// These two events are not virtual, so a subclass can only subscribe to them.
        /// </summary>
        public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
        public virtual event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// Virtual, so a subclass can override this event with its own and raise it.
        /// </summary>
        public virtual event CustomCommandCallBackHandler OnCustomCommandCallBack;

        public virtual void RequestCustomCommand(string command)
        {
        }
        #endregion
    }
}
