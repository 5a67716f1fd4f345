/*
 * Plain data holder with settable string values for an order id, a transaction number, an amount
 * and a card field.
 */
namespace Torrador.CustomClient.Drivers
{
    public class CreditCardPreAuthCompletionState
    {
        public string OrderId { get; set; }
        public string TransactionNo { get; set; }
        public string Amount { get; set; }
        public string CC { get; set; }
    }
}
