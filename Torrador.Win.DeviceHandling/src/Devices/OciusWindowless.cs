namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Card payment device handling class
    /// </summary>
    public class OciusWindowless : Device, ISupportsPayment
    {
        /// <summary>
        /// Payment device that also holds the receipt folder, receipt file name and receipt printer
        /// settings.
        /// </summary>
        private string _ipAddress;
        /// <summary>
        /// The address, port and timeout start at null, 0 and 0 until configured; this class sets
        /// no defaults.
        /// </summary>
        private int _ipPort;
        private int _timeout;
        private string _logfile;
        private string _receiptFolder;
        private string _receiptName;
        private string _printerName;

        /// <summary>
        /// DeviceName and DeviceDriver share the same key.
        /// </summary>
        public OciusWindowless()
        {
            DeviceName = "OciusWindowless";
            DeviceDriver = "OciusWindowless";
        }

        #region ToFriendlyName Method

        /// <summary>
        /// Returns the friendly name of the device for display purposes
        /// </summary>
        public override string ToFriendlyName()
        {
            //Works for any Culture
            return Strings.FRIENDLYNAME_OCIUS;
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
            get { return _ipPort; }
            set { _ipPort = value; }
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
            get { return _logfile; }
            set { _logfile = value; }
        }

        /// <summary>
        /// Gets or sets the folder for receipt sending from pinpad
        /// </summary>
        public string ReceiptFolder
        {
            // The folder and file name are kept separately and are not combined or validated here.
            get { return _receiptFolder; }
            set { _receiptFolder = value; }
        }

        /// <summary>
        /// Gets or sets the file name for receipt sending to pinpad
        /// </summary>
        public string ReceiptName
        {
            get { return _receiptName; }
            set { _receiptName = value; }
        }

        /// <summary>
        /// Gets or sets the receipt printer name
        /// </summary>
        public string PrinterName
        {
            // Stored as given. No check is made that a printer with this name exists.
            get { return _printerName; }
            set { _printerName = value; }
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
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;

        #endregion

        #endregion
    }
}
