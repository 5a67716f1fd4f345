// STAND-IN for the Moneris Nst pinpad SDK: the receipt a Terminal request ends with (a plain public class, so the
// driver can store and reload it with XmlSerializer).
namespace Nst
{
    /// <summary>
    /// Receipt fields are all public settable properties, strings except the error code and request
    /// kind, so the stub Terminal sets them by name from the pinpad's Name=Value answer.
    /// </summary>
    public enum TransCode { Purchase, Refund, PurchaseCorrection, PreauthCompletion, KeyExchange }

    public class TerminalReceipt
    {
        public TerminalException.ErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public TransCode TransCode { get; set; }
        public string Completed { get; set; }
        public string ResponseCode { get; set; }
        public string IsoCode { get; set; }
        public string Message { get; set; }
        public string OrderId { get; set; }
        public string ReceiptId { get; set; }
        public string StoreId { get; set; }
        public string TerminalId { get; set; }
        public string TransactionNo { get; set; }
        public string TransType { get; set; }
        public string TransDate { get; set; }
        public string TransTime { get; set; }
        public string Amount { get; set; }
        public string AuthCode { get; set; }
        public string RefNum { get; set; }
        public string Lang { get; set; }
        public string EchoData { get; set; }
        public string SafCount { get; set; }
        public string AccountType { get; set; }
        public string CardType { get; set; }
        public string CardPlan { get; set; }
        public string Pan { get; set; }
        public string PanEntry { get; set; }
        public string CvmIndicator { get; set; }
        public string AppPreferredName { get; set; }
        public string AppLabel { get; set; }
        public string Aid { get; set; }
        public string ARQC { get; set; }
        public string TvrARQC { get; set; }
        public string TCACC { get; set; }
        public string TvrTCACC { get; set; }
        public string TSI { get; set; }
        public string MCEmvData1 { get; set; }
        public string MCEmvData2 { get; set; }
        public string MCEmvData3 { get; set; }
    }
}
