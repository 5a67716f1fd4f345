/*
 * Parses the terminal's XML reply to a card payment into typed fields. NoireClient helpers do the
 * element lookup and the conversion of dates, times, amounts and status codes. Success is decided
 * from the response code string, and the app status bits are exposed so the driver can act on
 * them.
 */
using System;
using System.Xml;

namespace Torrador.CustomClient.Drivers
{
    public class NoireCardPaymentResponse
    {
        public string TranId { get; set; }
        public NoireTransactionType TransactionType { get; set; }
        public string TerminalId { get; set; }
        public string RefNumber { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }
        public decimal TotalAmount { get; set; } 
        public string ResponseCode { get; set; }
        public string AccountNumber { get; set; }
        public string AuthCode { get; set; }        
        public string MerchantNumber { get; set; }
        public string CardEntryMethod { get; set; }
        public string CardExpiryDate { get; set; }
        public string CardBrand { get; set; }
        public NoireAppStatusCode AppStatusCode { get; set; }


        /// <summary>
        /// Throws on an empty or non-numeric code; "051" gives 51.
        /// </summary>
        public int ResponseCodeInteger
        {
            get
            {
                return Convert.ToInt32(ResponseCode);
            }
        }

        /// <summary>
        /// Adds the parsed time of day to the parsed date.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return Date.Add(Time);
            }
        }

        /// <summary>
        /// True only for the exact string "000"; "0" or "00" count as failures.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return !string.IsNullOrEmpty(ResponseCode) && ResponseCode == "000";
            }
        }

        /// <summary>
        /// False when the terminal reported no status flags.
        /// </summary>
        public bool HasAppStatusCode
        {
            get
            {
                return AppStatusCode != NoireAppStatusCode.None;
            }
        }

        /// <summary>
        /// The root element must carry TranID and Type attributes. A missing attribute, malformed
        /// XML or a failing conversion is rethrown as a plain Exception that includes the raw XML.
        /// </summary>
        public static NoireCardPaymentResponse FromXml(string xml)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                // Load Xml
                xmlDoc.LoadXml(xml);

                return new NoireCardPaymentResponse()
                {
                    TranId = xmlDoc.DocumentElement.Attributes.GetNamedItem("TranID").Value, 
                    TransactionType = convertStringToTransactionType(xmlDoc.DocumentElement.Attributes.GetNamedItem("Type").Value),
                    TerminalId =  NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TerminalID"),
                    RefNumber = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "RefNumber"),
                    Date = NoireClient.ConvertToDate(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Date")),
                    Time = NoireClient.ConvertToTime(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "Time")),
                    TotalAmount = NoireClient.ConvertToAmount(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "TotalAmount")),
                    ResponseCode = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "ResponseCode"),
                    AccountNumber = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "AccountNumber"),
                    AuthCode = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "AuthCode"),
                    MerchantNumber = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "MerchantNumber"),
                    CardEntryMethod = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "CardEntryMethod"),
                    CardBrand = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "CardBrand"),
                    CardExpiryDate = NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "CardExpDate"),
                    AppStatusCode = NoireClient.GetAppStatusCode(NoireClient.GetResponseValueOrEmpty(xmlDoc.DocumentElement, "AppStatusCode")),
                };

            }
            catch (Exception ex)
            {
                throw new Exception("Error parsing Card Payment Response. Xml:" + xml + " Details:" + ex.Message);
            }
        }

        /// <summary>
        /// Unknown or empty type names fall back to Purchase.
        /// </summary>
        private static NoireTransactionType convertStringToTransactionType(string type)
        {
            NoireTransactionType outType = NoireTransactionType.Purchase;

            switch (type)
            {
                case "Purchase":
                    outType = NoireTransactionType.Purchase;
                    break;
                case "PhoneMailPurchase":
                    outType = NoireTransactionType.CustomerNotPresentPurchase;
                    break;
                case "PhoneMailRefund":
                    outType = NoireTransactionType.CustomerNotPresentRefund;
                    break;
                case "Refund":
                    outType = NoireTransactionType.Refund;
                    break;
                default:
                    outType = NoireTransactionType.Purchase;
                    break;
            }

            return outType;
        }

    }
}
