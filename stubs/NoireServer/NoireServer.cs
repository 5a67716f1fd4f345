// Stand-in for the Noire card terminal's HTTP interface (the terminal itself can't be had here).
// An HttpListener on 127.0.0.1 that asks for Basic credentials (the terminal's login name and
// password) and serves what the driver calls:
//   GET  /cgi-bin/cardpayment                 liveness page
//   POST /cgi-bin/cardpayment                 <Request Type="Purchase|Refund|PhoneMailPurchase|PhoneMailRefund|DayClose" ...>
//   GET  /cgi-bin/admin/query?terminalId=..   terminal status (Response element, then DeviceInfo)
//   GET  /cgi-bin/initialize?...terminalid=.. pairing: takes the terminal id and the TDMS address -> "result=N"
//   GET  /cgi-bin/admin/tms?function=..       TDMS sync / host downloads -> "result=N"
// Answers come from the request and the terminal's state: amounts are in minor units as sent,
// sales above the card limit are declined, a terminal that was never initialised says so in its
// status bits (1) and refuses payments, and payments since the last day close set bit 256.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace NoireStub
{
    public class NoireServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private int _sequence;
        private int _dayCount;
        private long _dayNet;

        public NoireServer(int port, string loginName, string password)
        {
            Port = port;
            LoginName = loginName;
            Password = password;
            CardLimit = 100000;
            CardBrand = "VISA";
            // Every approval reports this one masked card number and expiry, whereas a real
            // terminal reports whichever card was presented.
            CardNumber = "************0119";
            CardExpiry = "2812";
            MerchantNumber = "000012345678";
            Requests = new List<string>();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            _listener.Realm = "Noire";
        }

        public int Port { get; private set; }
        public string LoginName { get; private set; }
        public string Password { get; private set; }
        /// <summary>Terminal id given at initialisation; null until the terminal has been initialised.</summary>
        public string TerminalId { get; set; }
        public string TdmsAddress { get; private set; }
        /// <summary>Purchases above this many minor units are declined.</summary>
        public long CardLimit { get; set; }
        public string CardBrand { get; set; }
        public string CardNumber { get; set; }
        public string CardExpiry { get; set; }
        public string MerchantNumber { get; set; }
        /// <summary>"METHOD path?query" followed by the body, for every authorised request.</summary>
        public List<string> Requests { get; private set; }
        public event Action<string> RequestReceived;

        public void Start()
        {
            _listener.Start();
            new Thread(serve) { IsBackground = true, Name = "Noire stand-in" }.Start();
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch (Exception) { }
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => answer(context));
            }
        }

        private void answer(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                HttpListenerBasicIdentity identity = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
                if (identity == null || identity.Name != LoginName || identity.Password != Password)
                {
                    status = 401;
                    body = "Unauthorized";
                }
                else
                {
                    string text = "";
                    if (context.Request.HasEntityBody)
                        using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                            text = reader.ReadToEnd();
                    string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + (text.Length > 0 ? " " + text : "");
                    lock (_lock) Requests.Add(request);
                    RequestReceived?.Invoke(request);
                    body = route(context.Request, text, ref status);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                body = ex.Message;
            }
            byte[] bytes = Encoding.ASCII.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private string route(HttpListenerRequest request, string body, ref int status)
        {
            string path = request.Url.AbsolutePath;
            var q = request.QueryString;
            lock (_lock)
            {
                if (path == "/cgi-bin/cardpayment" && request.HttpMethod == "GET")
                    return "<html><body>Noire terminal " + (TerminalId ?? "(not initialised)") + "</body></html>";
                if (path == "/cgi-bin/cardpayment" && request.HttpMethod == "POST")
                    return cardPayment(body);
                if (path == "/cgi-bin/admin/query")
                    return string.Format("<Response Type=\"Query\" TranID=\"{0}\"><TerminalID>{1}</TerminalID><ResponseCode>000</ResponseCode>"
                        + "<Date>{2:yyyyMMdd}</Date><Time>{2:HHmmss}</Time><AppStatusCode>{3:X}</AppStatusCode><DeviceSerialNo>NS-0001</DeviceSerialNo>"
                        + "<SoftwareVersion>1.0</SoftwareVersion><MerchantName>STAND-IN</MerchantName></Response>"
                        + "<DeviceInfo>Terminal {7} asked as {4}; TDMS {5}; {6} payments since day close</DeviceInfo>",
                        q["tranID"], TerminalId, DateTime.Now, appStatus(), q["terminalId"], TdmsAddress ?? "(none)", _dayCount, TerminalId ?? "(not initialised)");
                if (path == "/cgi-bin/initialize")
                {
                    int port;
                    if (string.IsNullOrEmpty(q["terminalid"]) || string.IsNullOrEmpty(q["ip"]) || !int.TryParse(q["port"], out port) || port <= 0)
                        return "result=1";
                    TerminalId = q["terminalid"];
                    TdmsAddress = q["ip"] + ":" + port;
                    return "result=0";
                }
                if (path == "/cgi-bin/admin/tms")
                {
                    string function = q["function"];
                    bool known = function == "sync" || function == "Host1Download" || function == "Host2Download";
                    return "result=" + (!known ? 2 : TerminalId == null || q["ip"] + ":" + q["port"] != TdmsAddress ? 1 : 0);
                }
            }
            status = 404;
            return "Not found";
        }

        private string cardPayment(string body)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(body);
            XmlElement r = doc.DocumentElement;
            string type = r.GetAttribute("Type");
            string tranId = r.GetAttribute("TranId");
            DateTime now = DateTime.Now;
            if (type == "DayClose")
            {
                string closed = string.Format("<Response Type=\"DayClose\" TranID=\"{0}\"><TerminalID>{1}</TerminalID><Date>{2:yyyyMMdd}</Date><Time>{2:HHmmss}</Time>"
                    + "<ResponseCode>{3}</ResponseCode><BatchStatus>0</BatchStatus><HostCount>{4}</HostCount><HostNet>{5}</HostNet>"
                    + "<TerminalCount>{4}</TerminalCount><TermianlNet>{5}</TermianlNet><AppStatusCode>{6:X}</AppStatusCode></Response>",
                    tranId, TerminalId, now, TerminalId == null ? "091" : "000", _dayCount, _dayNet, appStatus() & ~256);
                if (TerminalId != null) { _dayCount = 0; _dayNet = 0; }
                return closed;
            }
            long amount = long.Parse(text(r, "Amount"), CultureInfo.InvariantCulture);
            bool refund = type == "Refund" || type == "PhoneMailRefund";
            string code = TerminalId == null ? "091"
                : type != "Purchase" && type != "PhoneMailPurchase" && !refund ? "012"
                : !refund && amount > CardLimit ? "051" : "000";
            string auth = "";
            if (code == "000")
            {
                _sequence++;
                _dayCount++;
                _dayNet += refund ? -amount : amount;
                // The authorisation code is derived locally from the reference, amount and
                // sequence instead of coming from the card issuer. On .NET Core string hash codes
                // differ from process to process, so the same request need not give the same code
                // in another run.
                auth = (Math.Abs((text(r, "RefNumber") + amount + _sequence).GetHashCode()) % 1000000).ToString("D6");
            }
            return string.Format("<Response Type=\"{0}\" TranID=\"{1}\"><TerminalID>{2}</TerminalID><RefNumber>{3}</RefNumber><Date>{4:yyyyMMdd}</Date>"
                + "<Time>{4:HHmmss}</Time><TotalAmount>{5}</TotalAmount><ResponseCode>{6}</ResponseCode><AccountNumber>{7}</AccountNumber>"
                + "<AuthCode>{8}</AuthCode><MerchantNumber>{9}</MerchantNumber><CardEntryMethod>{10}</CardEntryMethod><CardExpDate>{11}</CardExpDate>"
                + "<CardBrand>{12}</CardBrand><AppStatusCode>{13:X}</AppStatusCode></Response>",
                type, tranId, TerminalId, text(r, "RefNumber"), now, amount, code, CardNumber, auth, MerchantNumber,
                type.StartsWith("PhoneMail") ? "Manual" : "Chip", CardExpiry, CardBrand, appStatus());
        }

        private int appStatus()
        {
            return (TerminalId == null ? 1 : 0) | (_dayCount > 0 ? 256 : 0);
        }

        private static string text(XmlElement e, string name)
        {
            XmlNode node = e.SelectSingleNode(name);
            return node == null ? "" : node.InnerText;
        }
    }
}
