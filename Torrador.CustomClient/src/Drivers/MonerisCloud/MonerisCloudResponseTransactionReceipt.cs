/*
 * Holds a finished transaction's receipt as Json.NET reads it. Each property is bound to the exact
 * camelCase key of the reply through its JsonProperty attribute, so renaming a C# property is
 * harmless but changing an attribute string breaks the mapping. Almost everything stays text. Only
 * the flags, the language code and the transaction name are typed, and ErrorCodeEnum interprets
 * the error code on demand without being serialized. Keys missing from the reply leave their
 * property at its default: null for text, and false or zero for the typed fields.
 */
using Newtonsoft.Json;
using System;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
    /// <summary>
    /// The receipt of a finished transaction, read from the same reply body as the validation receipt
    /// once it reports completed, errored or timed out. Dates are yy-mm-dd and hh:mm:ss; amounts and
    /// totals are kept as the text the cloud sent.
    /// </summary>
    public class MonerisCloudResponseTransactionReceipt
    {
        [JsonProperty("accountType")]
        public String AccountType { get; set; }
        [JsonProperty("aid")]
        public String Aid { get; set; }
        /// <summary>
        /// Kept as the cloud's text, so any arithmetic needs an explicit parse. An absent amount
        /// stays null rather than becoming zero.
        /// </summary>
        [JsonProperty("amount")]
        public String Amount { get; set; }
        [JsonProperty("appLabel")]
        public String AppLabel { get; set; }
        [JsonProperty("appPreferredName")]
        public String AppPreferredName { get; set; }
        [JsonProperty("authCode")]
        public String AuthCode { get; set; }
        [JsonProperty("batchNumber")]
        public String BatchNumber { get; set; }
        [JsonProperty("batteryChargingStatus")]
        public String BatteryChargingStatus { get; set; }
        [JsonProperty("batteryPercentageLevel")]
        public String BatteryPercentageLevel { get; set; }
        [JsonProperty("cardName")]
        public String CardName { get; set; }
        [JsonProperty("cardType")]
        public String CardType { get; set; }
        [JsonProperty("conditionCode")]
        public String ConditionCode { get; set; }
        [JsonProperty("cvmIndicator")]
        public String CvmIndicator { get; set; }
        /// <summary>
        /// The device and host counters cover the same set of kinds: correction, credit, payment
        /// correction, payment, purchase and refund. Credit has a count only. All of them are
        /// strings, so comparing a device total with its host total means parsing both first.
        /// </summary>
        [JsonProperty("deviceCorrectionCount")]
        public String DeviceCorrectionCount { get; set; }
        [JsonProperty("deviceCorrectionTotal")]
        public String DeviceCorrectionTotal { get; set; }
        [JsonProperty("deviceCreditCount")]
        public String DeviceCreditCount { get; set; }
        [JsonProperty("devicePaymentCorrectionCount")]
        public String DevicePaymentCorrectionCount { get; set; }
        [JsonProperty("devicePaymentCorrectionTotal")]
        public String DevicePaymentCorrectionTotal { get; set; }
        [JsonProperty("devicePaymentCount")]
        public String DevicePaymentCount { get; set; }
        [JsonProperty("devicePaymentTotal")]
        public String DevicePaymentTotal { get; set; }
        [JsonProperty("devicePurchaseCount")]
        public String DevicePurchaseCount { get; set; }
        [JsonProperty("devicePurchaseTotal")]
        public String DevicePurchaseTotal { get; set; }
        [JsonProperty("deviceRefundCount")]
        public String DeviceRefundCount { get; set; }
        [JsonProperty("deviceRefundTotal")]
        public String DeviceRefundTotal { get; set; }
        /// <summary>
        /// A plain Boolean, so a reply without this key reads as false. ErrorCode carries the
        /// detail as text.
        /// </summary>
        [JsonProperty("error")]
        public Boolean Error { get; set; }
        [JsonProperty("errorCode")]
        public String ErrorCode { get; set; }
        [JsonProperty("formFactor")]
        public String FormFactor { get; set; }
        [JsonProperty("hostCorrectionCount")]
        public String HostCorrectionCount { get; set; }
        [JsonProperty("hostCorrectionTotal")]
        public String HostCorrectionTotal { get; set; }
        [JsonProperty("hostCreditCount")]
        public String HostCreditCount { get; set; }
        [JsonProperty("hostPaymentCorrectionCount")]
        public String HostPaymentCorrectionCount { get; set; }
        [JsonProperty("hostPaymentCorrectionTotal")]
        public String HostPaymentCorrectionTotal { get; set; }
        [JsonProperty("hostPaymentCount")]
        public String HostPaymentCount { get; set; }
        [JsonProperty("hostPaymentTotal")]
        public String HostPaymentTotal { get; set; }
        [JsonProperty("hostPurchaseCount")]
        public String HostPurchaseCount { get; set; }
        [JsonProperty("hostPurchaseTotal")]
        public String HostPurchaseTotal { get; set; }
        [JsonProperty("hostRefundCount")]
        public String HostRefundCount { get; set; }
        [JsonProperty("hostRefundTotal")]
        public String HostRefundTotal { get; set; }
        /// <summary>
        /// Also false when the key is absent, so false cannot be told apart from "not reported".
        /// </summary>
        [JsonProperty("initRequired")]
        public Boolean InitRequired { get; set; }
        [JsonProperty("iso")]
        public String ISO { get; set; }
        [JsonProperty("isoResponseCode")]
        public String IsoResponseCode { get; set; }
        /// <summary>
        /// Unlike most fields this is an Int32. A value Json.NET cannot convert to a number fails
        /// the deserialization of the whole receipt, and an absent key reads as 0.
        /// </summary>
        [JsonProperty("languageCode")]
        public Int32 LanguageCode { get; set; }
        [JsonProperty("pan")]
        public String Pan { get; set; }
        [JsonProperty("receiptId")]
        public String ReceiptId { get; set; }
        [JsonProperty("referenceNumber")]
        public String ReferenceNumber { get; set; }
        [JsonProperty("responseCode")]
        public String ResponseCode { get; set; }
        [JsonProperty("swipeIndicator")]
        public String SwipeIndicator { get; set; }
        [JsonProperty("tcacc")]
        public String Tcacc { get; set; }
        [JsonProperty("terminalId")]
        public String TerminalId { get; set; }
        /// <summary>
        /// False when absent, so a reply that omits the flag looks the same as one that did not
        /// time out.
        /// </summary>
        [JsonProperty("timedOut")]
        public Boolean TimedOut { get; set; }
        [JsonProperty("transDate")]
        public String TransDate { get; set; }
        [JsonProperty("transId")]
        public String TransId { get; set; }
        [JsonProperty("transTime")]
        public String TransTime { get; set; }
        [JsonProperty("transType")]
        public String TransType { get; set; }
        [JsonProperty("tsi")]
        public String Tsi { get; set; }
        [JsonProperty("tvrArqc")]
        public String TvrArqc { get; set; }
        [JsonProperty("tvrTcacc")]
        public String TvrTcacc { get; set; }
        /// <summary>
        /// Read into the MonerisCloudTransactionType enum. Json.NET accepts a member name or a
        /// number here, and a name matching no member fails the whole deserialization.
        /// </summary>
        [JsonProperty("txnName")]
        public MonerisCloudTransactionType TxnName { get; set; }

        /// <summary>
        /// ErrorCode read as a MonerisCloudResponseTransactionErrorCode, or null when it is empty or not a number.
        /// </summary>
        [JsonIgnore]
        public MonerisCloudResponseTransactionErrorCode? ErrorCodeEnum
        {
            // Computed on every read and marked JsonIgnore, so it never appears in serialized
            // output and always follows the current ErrorCode.
            get
            {
                Int32 code;
                // TryParse allows surrounding whitespace and a sign, so " 12 " gives 12 and "-1"
                // gives -1. The number is cast without checking that it is a declared member, so
                // "999" yields an unnamed enum value rather than null.
                return Int32.TryParse(this.ErrorCode, out code) ? (MonerisCloudResponseTransactionErrorCode?)code : null;
            }
        }
    }
}
