/*
 * Describes a card-payment pinpad reached through a gateway URL, with a timeout and log file path,
 * and the ISupportsPayment and IStoresPaymentData members. The properties only store their values.
 * Every operation has an empty virtual body, so calling one on this class has no effect. All
 * events here are virtual, the custom-command callback included.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class PaymentExpressPinpad : Device, ISupportsPayment, IStoresPaymentData
    {
        /// <summary>
        /// Timeout has no initializer and starts at zero, while the gateway URL and log path start
        /// empty rather than null.
        /// </summary>
        private int _timeout;
        private string _gatewayUrl = string.Empty;
        private string _logFile = string.Empty;

        public PaymentExpressPinpad()
        {
            DeviceName = "PaymentExpressPinpad";
            DeviceDriver = "PaymentExpressPinpad";
        }

        public override string ToFriendlyName()
        {
            // Returns a fixed literal rather than a value read from Strings.
            return "Payment Express Payments Pinpad";
        }

        public string GatewayUrl
        {
            get { return _gatewayUrl; }
            set { _gatewayUrl = value; }
        }

        public string Logfile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }

        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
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
        /// This event is virtual, like the others, so a derived driver can override it and raise it
        /// itself.
        /// </summary>
        public virtual event CustomCommandCallBackHandler OnCustomCommandCallBack;
    }
}
