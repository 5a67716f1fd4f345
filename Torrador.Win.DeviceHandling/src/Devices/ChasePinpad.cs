namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Card payment device handling class.
    /// </summary>
    public class ChasePinpad : Device, ISupportsPayment, IStoresPaymentData
    {
        /// <summary>
        /// Port starts at 0 until configured.
        /// </summary>
        private int _port;
        private string _ipAddress = string.Empty;
        /// <summary>
        /// The default is 2. The unit is decided by the code that reads this value.
        /// </summary>
        private int _timeout = 2;
        private string _logFile = string.Empty;

        public ChasePinpad()
        {
            // DeviceName and DeviceDriver are both "CapitaPinpad" here, not the class name. Any
            // lookup by these strings must use that text.
            DeviceName = "CapitaPinpad";
            DeviceDriver = "CapitaPinpad";
        }

        #region ToFriendlyName Method

        /// <summary>
        /// Returns the friendly name of the device for display purposes
        /// </summary>
        public override string ToFriendlyName()
        {
            //Works for any Culture
            return "Chase Pinpad";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the IP address on which the pinpad is setup.
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        /// <summary>
        /// Gets or sets the port on which the pinpad is setup.
        /// </summary>
        public int IpPort
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Gets or sets the timeout on pinpad requests.
        /// </summary>
        /// 
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Gets or sets the file path of the file which records all the communication done with the pinpad.
        /// </summary>
        public string Logfile
        {
            get { return _logFile; }
            set { _logFile = value; }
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
        /// Declared with no summary. As with the other events in this class, it is only raised by
        /// code outside these bodies.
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
