/*
 * Describes a card-payment pinpad as a set of connection settings plus the payment and
 * stored-payment-data members of ISupportsPayment and IStoresPaymentData. The constructor sets the
 * inherited DeviceName and DeviceDriver so the device can be identified. Properties expose the
 * client address and port, gateway URL, timeout and log file path. Every operation has an empty
 * virtual body, so calling one on this class has no effect, and any of them can be overridden.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class CapitaPinpad : Device, ISupportsPayment, IStoresPaymentData
    {
        #region Member Variables
        /// <summary>
        /// Address and port have no initializer, so they start as null and zero. Nothing here
        /// checks them, so code that connects must not rely on them until a caller has set both.
        /// </summary>
        private string _smartClientAddress;
        private int _smartClientPort;
        /// <summary>
        /// Starts empty rather than null, so string calls on it do not throw before it is set.
        /// </summary>
        private string _smartGatewayServiceUrl = string.Empty;
        /// <summary>
        /// Starts at 2 rather than zero, so a Timeout that was never set still holds a positive
        /// value.
        /// </summary>
        private int _timeout = 2;
        private string _logFile = string.Empty;
        #endregion
        
        #region Constructor(s)
        /// <summary>
        /// Both inherited identifiers get the same literal, which is how this device type is told
        /// apart from the others.
        /// </summary>
        public CapitaPinpad()
        {
            DeviceName = "CapitaPinpad";
            DeviceDriver = "CapitaPinpad";
        }
        #endregion

        /// <summary>
        /// Returns a fixed literal rather than a value read from Strings.
        /// </summary>
        public override string ToFriendlyName()
        {
            return "Capita Pinpad";
        }

        #region Properties
        public string SmartGatewayServiceUrl
        {
            get { return _smartGatewayServiceUrl; }
            set { _smartGatewayServiceUrl = value; }
        }

        public string SmartClientAddress
        {
            get { return _smartClientAddress; }
            set { _smartClientAddress = value; }
        }

        public int SmartClientPort
        {
            get { return _smartClientPort; }
            set { _smartClientPort = value; }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        public string Logfile
        {
            get { return _logFile; }
            set { _logFile = value; }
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
        /// This extended overload passes every transaction option in one call: the flags, accountId
        /// and cardType. The base body uses none of them.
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

        /// <summary>
        /// Listeners subscribe to these events to hear about outcomes. Being virtual, each event
        /// can be overridden by a subclass.
        /// </summary>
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

        public virtual void RequestCustomCommand(string command)
        {
        }

        /// <summary>
        /// Unlike the events above, this one is not virtual, so a subclass cannot override it.
        /// Because it is a field-like event, a subclass can subscribe to it but cannot raise it.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;
        #endregion
    }
}
