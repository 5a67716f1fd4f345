/*
 * Describes a card-payment pinpad reached through a gateway URL, with a timeout and log file path,
 * and the full ISupportsPayment and IStoresPaymentData surface. Properties only store their
 * values. Each operation, RequestCustomCommand included, has an empty virtual body, so on this
 * class a call changes no state and raises no event. Listeners subscribe to separate events for
 * processed, refused, cancelled and voided payments, token results, progress and saved payment
 * data.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class GlobalPaymentsPinpad : Device, ISupportsPayment, IStoresPaymentData
    {
        /// <summary>
        /// Gateway URL and log path start empty rather than null, so string operations on them are
        /// possible before they are set.
        /// </summary>
        private string _gatewayUrl = string.Empty;
        /// <summary>
        /// Defaults to 90, so a device created without settings still has a nonzero limit.
        /// </summary>
        private int _timeout = 90;
        private string _logFile = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public GlobalPaymentsPinpad()
        {
            DeviceName = "GlobalPaymentsPinpad";
            DeviceDriver = "GlobalPaymentsPinpad";
        }

        public override string ToFriendlyName()
        {
            return "Global Payments Pinpad";
        }

        public string GatewayUrl
        {
            get { return _gatewayUrl; }
            set { _gatewayUrl = value; }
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
        /// Receives content to print, which the base body ignores.
        /// </summary>
        public virtual void RequestPrintPaymentData(string content)
        {
        }

        public virtual void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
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

        public virtual void RequestCustomCommand(string command)
        {
        }

        /// <summary>
        /// Not virtual, unlike the events above. A subclass can subscribe to it but cannot override
        /// or raise it.
        /// </summary>
        public event CustomCommandCallBackHandler OnCustomCommandCallBack;
    }
}
