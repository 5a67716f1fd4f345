namespace Torrador.CustomClient.Drivers.GlobalPayments
{
	/// <summary>
	/// Result of an XLink EMV request, read from the JSON the gateway answers with (property
	/// names match case-insensitively, e.g. "RESULT", "APPROVALCODE"). Result is "APPROVED",
	/// "DECLINED", "CANCELLED" or "ERROR"; TransactionDateTime is yyyyMMddHHmmss.
	/// </summary>
	public class GlobalPaymentsServiceClientRes
	{
		public string Result { get; set; }
		public string ResultMessage { get; set; }
		public string ApprovalCode { get; set; }
		public string TransactionId { get; set; }
		public string TransactionType { get; set; }
		public string ApprovedAmount { get; set; }
		public string TransactionDateTime { get; set; }
		public string TerminalId { get; set; }
		public string MaskedAccount { get; set; }
		public string CardBrand { get; set; }
		public string ExpirationDate { get; set; }
		public string EntryMode { get; set; }
		public string CardholderVerification { get; set; }
		/// <summary>
		/// The card token, returned by an ALIASCREATE request.
		/// </summary>
		public string Alias { get; set; }
		public string CustomerReceipt { get; set; }
		public string MerchantReceipt { get; set; }

		/// <summary>
		/// The raw response, kept so it can be saved and printed again later.
		/// </summary>
		public string JsonData { get; set; }
	}
}
