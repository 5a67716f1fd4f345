using System;
using System.Xml;
using System.Xml.Serialization;

namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// Outcome the pinpad reports for a payment, report command or reversal.
    /// </summary>
    public enum GlobalPaymentsUKTransactionResponse
    {
        Success,
        Cancelled,
        Failed
    }

    /// <summary>
    /// A message from the pinpad. Each one is an XML document whose root element names its kind, for
    /// example &lt;Broadcast&gt;&lt;Code&gt;INSERT&lt;/Code&gt;&lt;Description&gt;Insert card&lt;/Description&gt;&lt;/Broadcast&gt;;
    /// an optional &lt;Text&gt; child carries text for the user.
    /// </summary>
    public class GlobalPaymentsUKResponseMessage
    {
        public GlobalPaymentsUKResponseMessageType MessageType { get; set; }
        public string RawMessage { get; set; }
        public string Text { get; set; }

        public virtual string GetUserMessage()
        {
            return Text;
        }

        /// <summary>
        /// Reads the fields of this kind from the root element.
        /// </summary>
        protected virtual void Read(XmlElement root)
        {
            Text = Field(root, "Text");
        }

        protected static string Field(XmlElement root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// Throws when the text is not XML or the root element is not a message kind.
        /// </summary>
        public static GlobalPaymentsUKResponseMessage FromString(string rawMessage)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(rawMessage);
            var type = (GlobalPaymentsUKResponseMessageType)Enum.Parse(typeof(GlobalPaymentsUKResponseMessageType), doc.DocumentElement.Name);
            GlobalPaymentsUKResponseMessage message;
            switch (type)
            {
                case GlobalPaymentsUKResponseMessageType.PaymentFinalization: message = new GlobalPaymentsUKResponseMessagePaymentFinalization(); break;
                case GlobalPaymentsUKResponseMessageType.Command: message = new GlobalPaymentsUKResponseMessageCommand(); break;
                case GlobalPaymentsUKResponseMessageType.Reversal: message = new GlobalPaymentsUKResponseMessagePaymentReversal(); break;
                case GlobalPaymentsUKResponseMessageType.Broadcast: message = new GlobalPaymentsUKResponseMessagePaymentBroadcast(); break;
                case GlobalPaymentsUKResponseMessageType.Receipt: message = new GlobalPaymentsUKResponseMessageReceipt(); break;
                default: message = new GlobalPaymentsUKResponseMessage(); break;
            }
            message.MessageType = type;
            message.RawMessage = rawMessage;
            message.Read(doc.DocumentElement);
            return message;
        }

        /// <summary>
        /// &lt;Result&gt; holds Success, Cancelled or Failed; anything else counts as Failed.
        /// </summary>
        protected static GlobalPaymentsUKTransactionResponse ReadResult(XmlElement root)
        {
            GlobalPaymentsUKTransactionResponse result;
            return Enum.TryParse(Field(root, "Result"), true, out result) ? result : GlobalPaymentsUKTransactionResponse.Failed;
        }
    }

    /// <summary>
    /// The pinpad's final answer to a payment: &lt;PaymentFinalization&gt;&lt;Result&gt;Success&lt;/Result&gt;&lt;Text&gt;...&lt;/Text&gt;&lt;/PaymentFinalization&gt;.
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentFinalization : GlobalPaymentsUKResponseMessage
    {
        public GlobalPaymentsUKTransactionResponse TransactionStatus { get; set; }

        protected override void Read(XmlElement root)
        {
            base.Read(root);
            TransactionStatus = ReadResult(root);
        }

        public override string GetUserMessage()
        {
            return string.IsNullOrWhiteSpace(Text) ? TransactionStatus.ToString() : Text;
        }
    }

    /// <summary>
    /// The answer to a command (a payment request or a report command), root &lt;Command&gt;; shaped like a
    /// finalization, which is how the payment window reads it.
    /// </summary>
    public class GlobalPaymentsUKResponseMessageCommand : GlobalPaymentsUKResponseMessagePaymentFinalization
    {
    }

    /// <summary>
    /// The answer to a reversal request: &lt;Reversal&gt;&lt;Result&gt;...&lt;/Result&gt;&lt;Text&gt;...&lt;/Text&gt;&lt;/Reversal&gt;.
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentReversal : GlobalPaymentsUKResponseMessage
    {
        public GlobalPaymentsUKTransactionResponse TransactionStatus { get; set; }

        protected override void Read(XmlElement root)
        {
            base.Read(root);
            TransactionStatus = ReadResult(root);
        }

        public override string GetUserMessage()
        {
            return string.IsNullOrWhiteSpace(Text) ? TransactionStatus.ToString() : Text;
        }
    }

    /// <summary>
    /// A status line the pinpad shows while it works: &lt;Broadcast&gt;&lt;Code&gt;..&lt;/Code&gt;&lt;Description&gt;..&lt;/Description&gt;&lt;/Broadcast&gt;.
    /// </summary>
    public class GlobalPaymentsUKResponseMessagePaymentBroadcast : GlobalPaymentsUKResponseMessage
    {
        public string Code { get; set; }
        public string Description { get; set; }

        protected override void Read(XmlElement root)
        {
            base.Read(root);
            Code = Field(root, "Code");
            Description = Field(root, "Description");
        }
    }

    /// <summary>
    /// Details of the transaction a receipt belongs to, the &lt;MetaData&gt; element of a receipt message.
    /// </summary>
    [XmlRoot("MetaData")]
    public class GlobalPaymentsUKReceiptMetaData
    {
        public string TerminalId { get; set; }
        public string IssuerName { get; set; }
        public string AuthorizationCode { get; set; }
        public string TransactionType { get; set; }
        public string TransactionNumber { get; set; }
        public string Pan { get; set; }
        public string VerificationMethod { get; set; }
        public string CaptureMethod { get; set; }
        public bool RequiresSignatureVerification { get; set; }
        public bool PrintCardHolderReceiptByDefault { get; set; }
    }

    /// <summary>
    /// The receipts of the last transaction or report: &lt;Receipt&gt;&lt;MetaData&gt;...&lt;/MetaData&gt;
    /// &lt;MerchantReceipt&gt;, &lt;CardHolderReceipt&gt;, &lt;CardHolderReceiptVoid&gt;, &lt;AuxiliaryReceipt&gt;&lt;/Receipt&gt;.
    /// </summary>
    public class GlobalPaymentsUKResponseMessageReceipt : GlobalPaymentsUKResponseMessage
    {
        private static readonly XmlSerializer MetaDataSerializer = new XmlSerializer(typeof(GlobalPaymentsUKReceiptMetaData));

        public GlobalPaymentsUKReceiptMetaData MetaData { get; set; }
        public string MerchantReceipt { get; set; }
        public string CardHolderReceipt { get; set; }
        public string CardHolderReceiptVoid { get; set; }
        public string AuxiliaryReceipt { get; set; }

        protected override void Read(XmlElement root)
        {
            base.Read(root);
            XmlNode metaData = root.SelectSingleNode("MetaData");
            MetaData = metaData == null
                ? new GlobalPaymentsUKReceiptMetaData()
                : (GlobalPaymentsUKReceiptMetaData)MetaDataSerializer.Deserialize(new XmlNodeReader(metaData));
            MerchantReceipt = Field(root, "MerchantReceipt");
            CardHolderReceipt = Field(root, "CardHolderReceipt");
            CardHolderReceiptVoid = Field(root, "CardHolderReceiptVoid");
            AuxiliaryReceipt = Field(root, "AuxiliaryReceipt");
        }

        /// <summary>
        /// Reads a receipt message that is already loaded, e.g. a stored one with extra attributes on its root.
        /// </summary>
        public static GlobalPaymentsUKResponseMessageReceipt FromString(XmlDocument doc, string content)
        {
            var receipt = new GlobalPaymentsUKResponseMessageReceipt();
            receipt.MessageType = GlobalPaymentsUKResponseMessageType.Receipt;
            receipt.RawMessage = content;
            receipt.Read(doc.DocumentElement);
            return receipt;
        }
    }
}
