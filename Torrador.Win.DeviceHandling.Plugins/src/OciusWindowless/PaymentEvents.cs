/*
 * Data carried by the IOciusWindowless payment events, one class per outcome. Success and refusal
 * carry the same card and transaction details, with RefusedMessage added for refusals, while
 * error, cancellation and progress carry only a single text.
 */
using System;

namespace Torrador.Win.DeviceHandling.Plugins.OciusWindowless
{
    public class PaymentSuccessfullEventArgs : EventArgs
    {
        public int Status { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// Card dates and the issue number are kept as strings, while only TranDate is a DateTime.
        /// </summary>
        public string ExpiryDate { get; set; }
        public string IssueNo { get; set; }
        public string CardStartDate { get; set; }
        public DateTime TranDate { get; set; }
        public string AuthCode { get; set; }
        public string CaptureMethod { get; set; }
        public string CustomerVerificationMethod { get; set; }
        public string TerminalId { get; set; }
        public string TranId { get; set; }
        public string CardScheme { get; set; }
    }
    /// <summary>
    /// Duplicates every PaymentSuccessfullEventArgs property rather than deriving from it, so code
    /// handling both outcomes cannot treat them through a shared base type.
    /// </summary>
    public class PaymentRefusedEventArgs : EventArgs
    {
        public int Status { get; set; }
        public decimal Amount { get; set; }
        public string ExpiryDate { get; set; }
        public string IssueNo { get; set; }
        public string CardStartDate { get; set; }
        public DateTime TranDate { get; set; }
        public string AuthCode { get; set; }
        public string CaptureMethod { get; set; }
        public string CustomerVerificationMethod { get; set; }
        public string TerminalId { get; set; }
        public string TranId { get; set; }
        public string CardScheme { get; set; }
        public string RefusedMessage { get; set; }
    }

    public class PaymentErrorEventArgs : EventArgs
    {
        public string Error { get; set; }
    }
    public class PaymentCancelledEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
    /// <summary>
    /// Raised during a payment to report intermediate text, unlike the other events, which each
    /// report a final outcome.
    /// </summary>
    public class PaymentProgressEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
