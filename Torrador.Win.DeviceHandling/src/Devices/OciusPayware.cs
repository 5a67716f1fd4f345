namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Ocius payment device. It uses separate ports for transaction results and for status events.
    /// </summary>
    public class OciusPayware : Device, ISupportsPayment, IStoresPaymentData
    {
        private string _ipAddress;
        private string _logfile;
        /// <summary>
        /// The defaults are 25000 for transactions and 25001 for status. Each applies unless the
        /// configuration sets it.
        /// </summary>
        private int _txnPort = 25000;
        private int _statusPort = 25001;

        public OciusPayware()
        {
            // DeviceName is the generic "PaymentDevice", while DeviceDriver is "OciusPayware".
            DeviceName = "PaymentDevice";
            DeviceDriver = "OciusPayware";
        }

        #region ToFriendlyName Method

        /// <summary>
        /// Returns the friendly name of the device for display purposes
        /// </summary>
        public override string ToFriendlyName()
        {
            //Works for any Culture
            return "OciusPayware";
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the IP address on which the pinpad is setup.
        /// </summary>
        public string IpAddress
        {
            // Starts null; this field has no initialiser.
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        /// <summary>
        /// Gets or sets the port on which the pinpad will listen transaction result event.
        /// </summary>
        public int TxnPort
        {
            get { return _txnPort; }
            set { _txnPort = value; }
        }

        /// <summary>
        /// Gets or sets the port on which the pinpad will listen card pseudo change event.
        /// </summary>
        public int StatusPort
        {
            get { return _statusPort; }
            set { _statusPort = value; }
        }

        /// <summary>
        /// Gets or sets the file path of the file which records all the communication done with the pinpad.
        /// </summary>
        public string Logfile
        {
            // Starts null, unlike the pinpads that default their log file to an empty string.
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
        public void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount,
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
        /// This event is launched when the pinpad has partially retrieved the payment card token.
        /// </summary>
        public event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;

        /// <summary>
        /// This event is launched when the pinpad has processed a payment void / chargeback.
        /// </summary>
        public event PaymentVoidProcessedHandler OnPaymentVoidProcessed;

        /// <summary>
        /// This event is launched when the pinpad device has some updates during the payment like message to client.
        /// </summary>
        public virtual event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// This event is launched when the pinpad device receives the custom command callback message. Used by the Country Pack Fiscal Printer module.
        /// </summary>
        public virtual event CustomCommandCallBackHandler OnCustomCommandCallBack;

        /// <summary>
        /// Declared last in this class. The order of declaration has no effect on the order in
        /// which events are raised.
        /// </summary>
        public virtual event SavePaymentDataHandler OnSavePaymentData;

        #endregion

        #endregion
    }
}
