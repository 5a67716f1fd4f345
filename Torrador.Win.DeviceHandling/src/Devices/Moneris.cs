/*
 * Describes a card-payment terminal reached through a serial COM port and a host. It has separate
 * command and prompt timeouts, a log file path, and the ISupportsPayment and IStoresPaymentData
 * members. The properties only store their values. Every operation, RequestCustomCommand included,
 * has an empty virtual body, so calling one on this class has no effect. Each kind of outcome has
 * its own event for listeners to subscribe to.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class Moneris : Device,ISupportsPayment, IStoresPaymentData
    {
        /// <summary>
        /// The COM port starts null, while the host and log path start empty, so check COMPort for
        /// null before doing string work on it.
        /// </summary>
        private string _comPort;
        private string _host = string.Empty;
        /// <summary>
        /// The command timeout defaults to 30 and the prompt timeout to 3. They are kept apart so
        /// each can be set independently.
        /// </summary>
        private int _commandTimeeout = 30;
        private int _promptTimeout = 3;
        private string _logFile = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public Moneris()
        {
            DeviceName = "Moneris";
            DeviceDriver = "Moneris";
        }
        /// <summary>
        /// The display name is read from Strings.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NOIRE;
        }

        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        public string COMPort
        {
            get { return _comPort; }
            set { _comPort = value; }
        }

        public int CommandTimeout
        {
            get { return _commandTimeeout; }
            set { _commandTimeeout = value; }
        }

        public int PromptTimeout
        {
            get { return _promptTimeout; }
            set { _promptTimeout = value; }
        }

        public string Logfile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }
        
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

        public virtual void RequestPrintPaymentData(string content)
        {
        }

        public virtual void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
        {
        }

        public virtual void RequestCustomCommand(string command)
        {
        }

        public virtual event PaymentErrorHandler OnPaymentError;
        public virtual event PaymentRefusedHandler OnPaymentRefused;
        public virtual event PaymentProcessedHandler OnPaymentProcessed;
        public virtual event PaymentCancelledHandler OnPaymentCancelled;
        public virtual event TokenGeneratedHandler OnTokenGenerated;
        public virtual event TokenRefusedHandler OnTokenRefused;
        public virtual event SavePaymentDataHandler OnSavePaymentData;
        public virtual event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public virtual event PaymentVoidProcessedHandler OnPaymentVoidProcessed;
        public virtual event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// Not virtual, unlike the events above. A subclass can subscribe to it but cannot override
        /// or raise it.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;
    }
}
