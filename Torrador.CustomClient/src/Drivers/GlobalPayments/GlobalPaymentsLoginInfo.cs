/*
 * Holds two sets of gateway credentials, one debit and one credit, plus the store name, address
 * and phone printed on receipts; it has no behavior.
 */
namespace Torrador.CustomClient.Drivers.GlobalPayments
{
	public class GlobalPaymentsLoginInfo
	{
		public string DebitWebId { get; set; }
		public string DebitWebTerminalId { get; set; }
		public string DebitWebAuthKey { get; set; }

		public string CreditWebId { get; set; }
		public string CreditWebTerminalId { get; set; }
		public string CreditWebAuthKey { get; set; }

		public string RecieptStoreName { get; set; }
		public string RecieptAddress { get; set; }
		public string RecieptPhone { get; set; }
	}
}
