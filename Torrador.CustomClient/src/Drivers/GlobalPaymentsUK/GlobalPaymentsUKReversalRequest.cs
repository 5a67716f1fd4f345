namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// Reverses a payment the pinpad has accepted. Like the report commands it rides in PrivateData
    /// (REVERSAL00) with a zero amount; the number of the transaction to reverse follows the fixed fields.
    /// </summary>
    public class GlobalPaymentsUKReversalRequest : GlobalPaymentsUKPaymentRequest
    {
        public string TransactionNumber { get; set; }

        public GlobalPaymentsUKReversalRequest(string transactionNumber, int ePosNumber)
        {
            TransactionNumber = transactionNumber;
            EPosNumber = ePosNumber;
            PrivateData = "REVERSAL";
        }

        public override string GetString()
        {
            return base.GetString() + TransactionNumber;
        }
    }
}
