/*
 * Contract for card payment plugins created by OciusWindowlessBuilder, together with the delegates
 * its events use. Setup, login and payment calls are made on the plugin, but CollectPayment
 * returns nothing, so a payment's outcome reaches callers only through the five events.
 */
namespace Torrador.Win.DeviceHandling.Plugins.OciusWindowless
{
    public interface IOciusWindowless
    {
        void Initialize(string logFile, string ip, int port, string printerName, string receiptFolder, string receiptName);
        bool Login(string username, string password, string options);
        bool Logout();
        /// <summary>
        /// The same method serves sales and refunds, chosen by the refund flag.
        /// </summary>
        void CollectPayment(string merchantAccountNumber, string referenceId, decimal amount, bool refund);
        void CancelPayment();

        event PaymentSuccessfullHandler OnPaymentSuccessfull;
        event PaymentErrorHandler OnPaymentError;
        event PaymentRefusedHandler OnPaymentRefused;
        event PaymentCancelledHandler OnPaymentCancelled;
        event PaymentProgressHandler OnPaymentProgress;
        void Close();
    }
    /// <summary>
    /// Unlike PaxtonCardSwippedHandler, these handlers receive no sender, only the event data.
    /// </summary>
    public delegate void PaymentSuccessfullHandler(PaymentSuccessfullEventArgs args);
    public delegate void PaymentErrorHandler(PaymentErrorEventArgs args);
    public delegate void PaymentRefusedHandler(PaymentRefusedEventArgs args);
    public delegate void PaymentCancelledHandler(PaymentCancelledEventArgs args);
    public delegate void PaymentProgressHandler(PaymentProgressEventArgs args);
}
