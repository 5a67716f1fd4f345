/*
 * Talks to a payment gateway by filling fixed XML templates with caller values, percent-encoding
 * the XML into a GET query string and reading the reply back as text. Both public calls take the
 * same path: build the XML, log it with the auth key masked, send it, log the raw reply, then
 * deserialize the reply into a GlobalPaymentsServiceClientRes that also keeps the raw text on
 * JsonData. The gateway URL, log path and timeout are fixed by the constructor. Network errors
 * from SendRequest are not caught here, so they reach the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Torrador.CustomClient.Drivers.GlobalPayments
{
	public class GlobalPaymentsServiceClient
	{
		/// <summary>
		/// Each brace placeholder appears once and is filled by GetXmlForCardPayment. Receipt copy
		/// label, tip support, suppressed UI and allowed duplicates are fixed. Values are
		/// substituted as raw text with no XML escaping.
		/// </summary>
		const string Xml_CollectPayment = "<XLINKEMVREQUEST>"
                 + "<XWEBID>{XWEBID}</XWEBID>"
                 + "<XWEBTERMINALID>{XWEBTERMINALID}</XWEBTERMINALID>"
                 + "<XWEBAUTHKEY>{XWEBAUTHKEY}</XWEBAUTHKEY>"
                 + "<TRANSACTIONTYPE>{TRANSACTIONTYPE}</TRANSACTIONTYPE>"
                 + "<AMOUNT>{AMOUNT}</AMOUNT>"
                 + "<RECEIPTCOPYLABEL>BOTH</RECEIPTCOPYLABEL>"
                 + "<RECEIPTSTORENAME>{RECEIPTSTORENAME}</RECEIPTSTORENAME>"
                 + "<RECEIPTADDRESS>{RECEIPTADDRESS}</RECEIPTADDRESS>"
                 + "<RECEIPTPHONE>{RECEIPTPHONE}</RECEIPTPHONE>"
                 + "<SUPPRESSUI/>"
                 + "<PONNUMBER>{PONNUMBER}</PONNUMBER>"
                 + "<TIPSUPPORT>0</TIPSUPPORT>"
                 + "<ALLOWDUPLICATES/>"
                 + "</XLINKEMVREQUEST>";

        /// <summary>
        /// Only the three credential placeholders vary; the transaction type is always ALIASCREATE.
        /// </summary>
        const string Xml_GenerateToken = "<XLINKEMVREQUEST>"
                 + "<XWEBID>{XWEBID}</XWEBID>"
                 + "<XWEBTERMINALID>{XWEBTERMINALID}</XWEBTERMINALID>"
                 + "<XWEBAUTHKEY>{XWEBAUTHKEY}</XWEBAUTHKEY>"
                 + "<TRANSACTIONTYPE>ALIASCREATE</TRANSACTIONTYPE>"
                 + "</XLINKEMVREQUEST>";


        private string _gatewayUrl;
		private string _logFile;
		/// <summary>
		/// Timeout in seconds; SendRequest multiplies it by 1000, so 30 becomes 30000 ms.
		/// </summary>
		private int _timeout;

		public GlobalPaymentsServiceClient(string gatewayUrl, string logFile, int timeout)
		{
			_gatewayUrl = gatewayUrl;
			_logFile = logFile;
			_timeout = timeout;
		}

        /// <summary>
        /// uniqueTranId is sent as PONNUMBER, and amount and transactionType go out exactly as
        /// given. Any exception from SendRequest propagates to the caller.
        /// </summary>
        public GlobalPaymentsServiceClientRes CollectPayment(string uniqueTranId, string amount, string transactionType,
            string webId, string webTerminalId, string webAuthKey,
            string storeName, string address, string phone)
        {
            string paramString = GetXmlForCardPayment(uniqueTranId, amount, transactionType, webId, webTerminalId, webAuthKey, storeName, address, phone);        
            // The key is masked only in the logged copy; the unmasked string is what gets sent.
            AddLog(MaskAuthKey(paramString));
            string resp_raw = SendRequest(paramString);

            AddLog(resp_raw);
            var resp = Utility.Deserialize<GlobalPaymentsServiceClientRes>(resp_raw);
            // The raw reply is kept whatever its format, so callers can inspect or store it.
            resp.JsonData = resp_raw;

            return resp;
        }

        public GlobalPaymentsServiceClientRes RequestToken(string webId, string webTerminalId, string webAuthKey)
        {
            string paramString = GetXmlForGenerateToken(webId, webTerminalId, webAuthKey);
            AddLog(MaskAuthKey(paramString));
            string resp_raw = SendRequest(paramString);

            AddLog(resp_raw);
            var resp = Utility.Deserialize<GlobalPaymentsServiceClientRes>(resp_raw);
            resp.JsonData = resp_raw;

            return resp;
        }
        
        private string GetXmlForCardPayment(string uniqueTranId, string amount, string transactionType,
            string webId, string webTerminalId, string webAuthKey,
            string storeName, string address, string phone)
        {
            // string.Replace treats a null value as empty, so a null argument leaves its element
            // empty rather than throwing.
            return Xml_CollectPayment.Replace("{XWEBID}", webId)
                .Replace("{XWEBTERMINALID}", webTerminalId)
                .Replace("{XWEBAUTHKEY}", webAuthKey)
                .Replace("{AMOUNT}", amount)
                .Replace("{TRANSACTIONTYPE}", transactionType)
                .Replace("{RECEIPTSTORENAME}", storeName)
                .Replace("{RECEIPTADDRESS}", address)
                .Replace("{PONNUMBER}", uniqueTranId)
                .Replace("{RECEIPTPHONE}", phone);
        }

        private string GetXmlForGenerateToken(string webId, string webTerminalId, string webAuthKey)
        {
            return Xml_GenerateToken.Replace("{XWEBID}", webId)
                .Replace("{XWEBTERMINALID}", webTerminalId)
                .Replace("{XWEBAUTHKEY}", webAuthKey);
        }

        private static string MaskAuthKey(string xml)
        {
            // The lazy .*? stops at the first closing tag, so "<XWEBAUTHKEY>abc</XWEBAUTHKEY>"
            // becomes "<XWEBAUTHKEY>****</XWEBAUTHKEY>" and nothing after it is touched.
            return Regex.Replace(xml, "<XWEBAUTHKEY>.*?</XWEBAUTHKEY>", "<XWEBAUTHKEY>****</XWEBAUTHKEY>");
        }

        private string SendRequest(string paramstring)
		{
			// EscapeDataString percent-encodes <, > and / so the whole XML travels as a single
			// query value; a null string is sent as empty.
			HttpWebRequest request =
				(HttpWebRequest)WebRequest.Create(_gatewayUrl.AddSlashForward() + "Initialize?xl2Parameters=" + Uri.EscapeDataString(paramstring ?? string.Empty));
			request.KeepAlive = true;
			request.Timeout = _timeout * 1000;
			request.Method = "GET";

			using (WebResponse response = request.GetResponse())
			using (Stream stream = response.GetResponseStream())
			{
				if (stream == null)
				{
					// A text message is returned instead of throwing, and callers pass it straight
					// to the deserializer.
					return "No response stream received.";
				}

				string characterSet = ((HttpWebResponse)response).CharacterSet;
				// Encoding.Default is used when the response names no character set.
				Encoding encoding = Encoding.Default;

				if (characterSet.ContainsData())
					encoding = Encoding.GetEncoding(characterSet);

				using (StreamReader reader = new StreamReader(stream, encoding))
				{
                    var resp_raw = reader.ReadToEnd();

                    reader.Close();
					stream.Close();

					return resp_raw;
				}
			}
		}

		private void AddLog(string message)
		{
			// Only an exact empty string disables logging. A null path reaches File.AppendText,
			// which throws, and the catch swallows that.
			if (_logFile == string.Empty)
				return;

			try
			{
				var sw = File.AppendText(_logFile);
				sw.WriteLine(DateTime.Now.ToString() + ": " + message);
				sw.Close();
				sw.Dispose();
			}
			catch { }
		}
	}
}
