/*
 * Sends small XML commands to the gateway URL over HTTP POST and turns each reply into a parsed
 * response object. Each public call fills one of three templates with its own arguments plus the
 * fixed login details from PaymentExpressLoginInfo. It logs the request, sends it through
 * SendRequest, logs the reply and passes the text to the matching GetFromString. The login info,
 * URL, log path and timeout are set once in the constructor and shared by every call. The client
 * keeps no per-transaction state, so the caller passes the transaction reference to each call.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using System.Xml.XPath;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressServiceClient
    {
        /// <summary>
        /// GetXmlForCardPayment fills each {Name} placeholder by plain text replacement. A
        /// placeholder without a matching Replace call would be sent as the literal "{Name}".
        /// </summary>
        private const String Xml_CollectPayment = "<Scr action=\"doScrHIT\" user=\"{user}\" key=\"{key}\"><Amount>{Amount}</Amount><Cur>{Currency}</Cur><TxnType>{TxnType}</TxnType><Station>{Station}</Station><TxnRef>{TxnRef}</TxnRef><DeviceId>{DeviceId}</DeviceId><PosName>{PosName}</PosName><VendorId>{VendorId}</VendorId><MRef>{MRef}</MRef><EnableAddBillCard>{EnableAddBillCard}</EnableAddBillCard></Scr>";

        /// <summary>
        /// Carries only station and reference besides the credentials. TxnType is fixed to Status
        /// in the template rather than substituted.
        /// </summary>
        private const String Xml_StatusCheck = "<Scr action=\"doScrHIT\" user=\"{user}\" key=\"{key}\"><Station>{Station}</Station><TxnType>Status</TxnType><TxnRef>{TxnRef}</TxnRef></Scr>";

        private const String Xml_ButtonClicked = "<Scr action=\"doScrHIT\" user=\"{user}\" key=\"{key}\"><Station>{Station}</Station><TxnType>UI</TxnType><UiType>Bn</UiType><Name>{ButtonName}</Name><Val>{ButtonVal}</Val><TxnRef>{TxnRef}</TxnRef></Scr>";

        private String _gatewayUrl;
        private String _logFile;
        private PaymentExpressLoginInfo _info;

        /// <summary>
        /// Seconds; SendRequest converts this to milliseconds.
        /// </summary>
        private Int32 _timeout;

        public PaymentExpressServiceClient(PaymentExpressLoginInfo info, String gatewayUrl, String logFile, int timeout)
        {
            _gatewayUrl = gatewayUrl;
            _logFile = logFile;
            _timeout = timeout;
            _info = info;
        }

        /// <summary>
        /// The amount is passed through as text, so the caller decides its format (the pinpad form
        /// uses the invariant culture). A true captureToken sends EnableAddBillCard as "1"; false
        /// leaves the element empty.
        /// </summary>
        public PaymentExpressServiceClientStatusRes StartTransaction(String amount, String transactionType, String reference, String merchantRef, Boolean captureToken)
        {
            String paramstring = GetXmlForCardPayment(_info.User, _info.Key, amount, _info.Currency, transactionType, _info.Station, reference, _info.Workstation, _info.PosName, _info.VendorId, merchantRef, captureToken ? "1" : "");
            AddLog(paramstring);
            String result = SendRequest(paramstring);
            AddLog(result);
            return PaymentExpressServiceClientStatusRes.GetFromString(result);
        }

        public PaymentExpressServiceClientStatusRes StatusCheck(String reference)
        {
            String xml = GetXmlForStatusCheck(_info.User, _info.Key, _info.Station, reference);
            AddLog(xml);
            String result = "";
            result = SendRequest(xml);
            AddLog(result);
            return PaymentExpressServiceClientStatusRes.GetFromString(result);
        }

        private String GetXmlForCardPayment(String user, String key, String amount, String currency, String transactionType, String station, String reference, String deviceId, String posName, String vendorId, String merchantref, String captureToken)
        {
            return Xml_CollectPayment.Replace("{user}", user).Replace("{key}", key)
                .Replace("{Amount}", amount).Replace("{Currency}", currency)
                .Replace("{TxnType}", transactionType).Replace("{Station}", station).Replace("{TxnRef}", reference)
                .Replace("{DeviceId}", deviceId).Replace("{PosName}", posName).Replace("{VendorId}", vendorId)
                .Replace("{MRef}", merchantref).Replace("{EnableAddBillCard}", captureToken);
        }
        private String GetXmlForStatusCheck(String user, String key, String station, String reference)
        {
            return Xml_StatusCheck.Replace("{user}", user).Replace("{key}", key)
                .Replace("{Station}", station).Replace("{TxnRef}", reference);
        }
        private String GetXmlForButtonClicked(String user, String key, String station, String reference, String btnName, String val)
        {
            return Xml_ButtonClicked.Replace("{user}", user).Replace("{key}", key)
                .Replace("{Station}", station).Replace("{TxnRef}", reference).Replace("{ButtonName}", btnName)
                .Replace("{ButtonVal}", val);
        }

        /// <summary>
        /// Returns the whole response body as text. Failures in GetRequestStream or GetResponse,
        /// including non-success HTTP statuses, reach the caller as WebException.
        /// </summary>
        private String SendRequest(String paramstring)
        {
            // ASCII encoding turns any non-ASCII character into '?', one byte per character, so
            // ContentLength equals the XML's character count.
            byte[] requestBytes = new ASCIIEncoding().GetBytes(paramstring);
            var req = (HttpWebRequest)WebRequest.Create(_gatewayUrl);
            req.KeepAlive = true;
            // A positive setting is seconds (45 gives 45000 ms); zero or a negative value falls
            // back to 30 seconds.
            if (_timeout > 0)
                req.Timeout = _timeout * 1000;
            else
                req.Timeout = 30 * 1000;
            req.Method = "POST";
            req.ContentType = "application/xml";
            req.ContentLength = requestBytes.Length;
            var stOut = req.GetRequestStream();
            stOut.Write(requestBytes, 0, requestBytes.Length);
            using (WebResponse resp = req.GetResponse())
            {
                using (Stream stIn = resp.GetResponseStream())
                {
                    // This message is returned as the reply text, so the caller's GetFromString
                    // fails to load it as XML and reports a parse error.
                    if (stIn == null)
                        return "No response stream received.";
                    var characterSet = ((HttpWebResponse)resp).CharacterSet;
                    var encoding = Encoding.Default;

                    // Uses the charset the server declared when ContainsData accepts it; otherwise
                    // the machine's default encoding.
                    if (characterSet.ContainsData())
                    {
                        encoding = Encoding.GetEncoding(characterSet);
                    }
                    using (var sr = new System.IO.StreamReader(stIn, encoding))
                    {
                        var result = sr.ReadToEnd();
                        sr.Close();
                        stIn.Close();
                        return result;
                    }
                }
            }
        }
        public PaymentExpressServiceClientButtonClickRes ButtonClicked(String reference, String btnName, String val)
        {
            String xml = GetXmlForButtonClicked(_info.User, _info.Key, _info.Station, reference, btnName, val);
            AddLog(xml);
            String result = "";
            result = SendRequest(xml);
            AddLog(result);
            return PaymentExpressServiceClientButtonClickRes.GetFromString(result);
        }

        private void AddLog(String message)
        {
            Utility.AddToLogFile(_logFile, HideKey(message));
        }

        /// <summary>
        /// Masks the key attribute before anything is logged: user="u" key="abc" becomes user="u"
        /// key="***". Text without a key attribute passes through unchanged, and null is returned
        /// as null.
        /// </summary>
        private static String HideKey(String message)
        {
            if (message == null)
                return message;
            return Regex.Replace(message, "key=\"[^\"]*\"", "key=\"***\"");
        }
    }

    /// <summary>
    /// Terminal settings copied into every request; Workstation is sent as the DeviceId element.
    /// </summary>
    public class PaymentExpressLoginInfo
    {
        public String User { get; set; }
        public String Key { get; set; }
        public String Station { get; set; }
        public String Currency { get; set; }
        public String Workstation { get; set; }
        public String PosName { get; set; }
        public String VendorId { get; set; }
    }
}
