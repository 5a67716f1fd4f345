namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Cloud payment device, reached through a gateway URL and terminal id instead of a local
    /// address.
    /// </summary>
    public class MonerisCloud : Device, ISupportsPayment, IStoresPaymentData
    {
        //Connection properties
        private string _gatewayUrl = string.Empty;
        /// <summary>
        /// Starts as an empty string, so an unconfigured terminal id is "" rather than null.
        /// </summary>
        private string _terminalId = string.Empty;
        private int _pollingInterval = 500; //default is 500ms
        /// <summary>
        /// With the defaults, 120000 / 500 = 240 polling intervals fit inside one request timeout.
        /// Changing either value changes that ratio.
        /// </summary>
        private int _requestTimeout = 120000; //default is 2 minutes
        private string _logfile = string.Empty;


        /// <summary>
        /// DeviceName and DeviceDriver share the same key.
        /// </summary>
        public MonerisCloud()
        {
            DeviceName = "MonerisCloud";
            DeviceDriver = "MonerisCloud";
        }

        #region ToFriendlyName Method

        /// <summary>
        /// Returns the friendly name of the device for display purposes
        /// </summary>
        public override string ToFriendlyName()
        {
            //Works for any Culture
            return Strings.FRIENDLYNAME_MONERISCLOUD;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the gateway Url.
        /// </summary>
        public string GatewayUrl
        {
            // Stored as given; the format is not checked here.
            get { return _gatewayUrl; }
            set { _gatewayUrl = value; }
        }

        /// <summary>
        /// Gets or sets the terminal Id.
        /// </summary>
        public string TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        /// <summary>
        /// Gets or sets the Polling Interval.
        /// </summary>
        public int PollingInterval
        {
            // No lower bound is enforced, so 0 or a negative value is accepted as it stands.
            get { return _pollingInterval; }
            set { _pollingInterval = value; }
        }

        /// <summary>
        /// Gets or sets the Request Timeout.
        /// </summary>
        public int RequestTimeout
        {
            // No lower bound is enforced, so 0 or a negative value is accepted as it stands.
            get { return _requestTimeout; }
            set { _requestTimeout = value; }
        }

        /// <summary>
        /// Gets or sets the file path of the file which records all the communication done with the pinpad.
        /// </summary>
        public string Logfile
        {
            get { return _logfile; }
            set { _logfile = value; }
        }

        #endregion

        #region Public Methods (Implementation of interface methods)

        /// <summary>
        /// Start a cancellation request.
        /// </summary>
        public virtual void CancelPayment()
        {
        }

        /// <summary>
        /// Request that the pinpad make a payment.
        /// </summary>
        public virtual void RequestPayment(string merchantAccountNumber, string merchantReferenceNumber, decimal amount,
            decimal cashbackAmount, bool refund)
        {
        }

        /// <summary>
        /// Start a payment request.
        /// </summary>
        public virtual void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount,
            decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent,
            bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth,
            bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
        }

        /// <summary>
        /// Login to the pinpad if not already logged in. The user will not be logged into all binded pinpad devices, so is Logout.
        /// </summary>
        public virtual void Login(string userId, string password, string options)
        {
        }

        /// <summary>
        /// Logout of the pinpad. The user will not be logged into all binded pinpad devices, so is Login.
        /// </summary>
        public virtual void Logout()
        {
        }

        /// <summary>
        /// Start a request to get the payment card token of the specified merchant reference number
        /// </summary>
        public virtual void RequestToken(string merchantAccountNumber, string merchantReference, string accountId,
            bool customerNotPresent)
        {
        }

        /// <summary>
        /// Start a request to print the payment receipt. Used by pinpads. 
        /// </summary>
        public virtual void RequestPrintPaymentData(string content)
        {
        }

        /// <summary>
        /// Request a payment void / chargeback to the pinpad.
        /// </summary>
        public virtual void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount,
            bool cardholderNotPresent)
        {
        }

        /// <summary>
        /// Request a custom command to the pinpad. Used by the Country Pack Fiscal Printer module.
        /// </summary>
        public virtual void RequestCustomCommand(string command)
        {
        }

        #region Event Handling Methods

        /// <summary>
        /// This event is launched when the pinpad generates an error.
        /// </summary>
        public virtual event PaymentErrorHandler OnPaymentError;

        /// <summary>
        /// This event is launched when the pinpad refuses a payment.
        /// </summary>
        public virtual event PaymentRefusedHandler OnPaymentRefused;

        /// <summary>
        /// This event is launched when the pinpad has processed a payment.
        /// </summary>
        public virtual event PaymentProcessedHandler OnPaymentProcessed;

        /// <summary>
        /// This event is launched when the pinpad has cancelled a payment.
        /// </summary>
        public virtual event PaymentCancelledHandler OnPaymentCancelled;

        /// <summary>
        /// This event is launched when the pinpad has retrieved the payment card token.
        /// </summary>
        public virtual event TokenGeneratedHandler OnTokenGenerated;

        /// <summary>
        /// This event is launched when the pinpad has found an error retrieving the payment card token.
        /// </summary>
        public virtual event TokenRefusedHandler OnTokenRefused;

        /// <summary>
        /// Declared with no summary, like its counterparts in the other pinpad classes.
        /// </summary>
        public virtual event SavePaymentDataHandler OnSavePaymentData;

        /// <summary>
        /// This event is launched when the pinpad has partially retrieved the payment card token.
        /// </summary>
        public virtual event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;

        /// <summary>
        /// This event is launched when the pinpad has processed a payment void / chargeback.
        /// </summary>
        public virtual event PaymentVoidProcessedHandler OnPaymentVoidProcessed;

        /// <summary>
        /// This event is launched when the pinpad device has some updates during the payment like message to client.
        /// </summary>
        public virtual event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// This event is launched when the pinpad device receives the custom command callback message. Used by the Country Pack Fiscal Printer module.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;

        #endregion

        #endregion
    }
}
