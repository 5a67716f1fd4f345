/*
 * Holds a card payment request and renders it as the terminal's XML Request element. That element
 * carries the transaction type, the TranId, the amount in minor units, the reference and the
 * receipt flag.
 */
using System;

namespace Torrador.CustomClient.Drivers
{
    public class NoireCardPaymentRequest
    {
        public string TranId { get; set; }
        public NoireTransactionType TransactionType { get; set; }
        public string RefNumber { get; set; }
        public decimal Amount { get; set; }
        public bool PrintReceipt { get; set; }

        public static string ToXml(NoireCardPaymentRequest request)
        {
            // Amount is multiplied by 100 and converted to an integer, rounding halves to even, so
            // 12.34 gives 1234 and 12.345 gives 1234. The receipt flag becomes 1 or 0.
            return string.Format("<Request Type=\"{0}\" TranId=\"{1}\" Version=\"1.0\"><Amount>{2}</Amount><RefNumber>{3}</RefNumber>"
                + "<Receipt>{4}</Receipt></Request>",
                convertStringToTransactionType(request.TransactionType), 
                request.TranId, 
                Convert.ToInt32(request.Amount * 100).ToString(),
                request.RefNumber,
                request.PrintReceipt ? "1":"0");     
        }

        /// <summary>
        /// Maps each of the four transaction types to its name on the wire; any other value gives
        /// an empty Type attribute.
        /// </summary>
        private static string convertStringToTransactionType(NoireTransactionType tranType)
        {
            string outVal = "";

            switch (tranType)
            {
                case NoireTransactionType.Purchase:
                    outVal = "Purchase";
                    break;
                case NoireTransactionType.Refund:                    
                    outVal = "Refund";
                    break;
                case NoireTransactionType.CustomerNotPresentPurchase:                    
                    outVal = "PhoneMailPurchase";
                    break;
                case NoireTransactionType.CustomerNotPresentRefund:                    
                    outVal = "PhoneMailRefund";
                    break;
            }

            return outVal;
        }        
    }
}
