// STAND-IN for the Global Payments XLink gateway (the local service that drives the EMV pinpad and
// answers once the card has been dealt with), which can't be had here. Loopback only. It serves
// GET <url>/Initialize?xl2Parameters=<XLINKEMVREQUEST xml> and answers with the JSON result built
// from that request: the credentials must be given, the amount's pence pick the card outcome
// (.99 cancelled on the pinpad, .50-.98 declined, else approved) and the receipts carry the store
// lines, order number and amount sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace GlobalPaymentsXLink
{
    public class XLinkServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private int _transactionNo;
        public readonly List<string> Requests = new List<string>();

        public XLinkServer(int port)
        {
            Port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                string body;
                int status = 200;
                string xml = context.Request.QueryString["xl2Parameters"];
                if (!context.Request.Url.AbsolutePath.EndsWith("/Initialize") || xml == null)
                {
                    status = 404;
                    body = "Unknown request";
                }
                else
                {
                    lock (Requests) Requests.Add(xml);
                    body = JsonConvert.SerializeObject(Answer(xml));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public Dictionary<string, string> Answer(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Func<string, string> field = name => doc.DocumentElement[name] == null ? "" : doc.DocumentElement[name].InnerText;
            string type = field("TRANSACTIONTYPE");
            var res = new Dictionary<string, string>();
            res["TRANSACTIONTYPE"] = type;
            if (field("XWEBID") == "" || field("XWEBTERMINALID") == "" || field("XWEBAUTHKEY") == "")
            {
                res["RESULT"] = "ERROR";
                res["RESULTMESSAGE"] = "Missing XWebID, terminal ID or auth key";
                return res;
            }
            DateTime now = DateTime.Now;
            string no = Interlocked.Increment(ref _transactionNo).ToString("D6");
            res["TRANSACTIONDATETIME"] = now.ToString("yyyyMMddHHmmss");
            res["TERMINALID"] = field("XWEBTERMINALID");
            res["TRANSACTIONID"] = "XL" + no;
            // The masked account, brand, expiry, entry mode and verification are fixed or made
            // from the counter here, not read from a presented card.
            res["MASKEDACCOUNT"] = "************" + no.Substring(2);
            res["CARDBRAND"] = type.StartsWith("DEBIT") ? "DEBIT" : "VISA";
            res["EXPIRATIONDATE"] = now.AddYears(2).ToString("MMyy");
            res["ENTRYMODE"] = "CHIP";
            res["CARDHOLDERVERIFICATION"] = "PIN";
            if (type == "ALIASCREATE")
            {
                res["RESULT"] = "APPROVED";
                res["RESULTMESSAGE"] = "Alias created";
                res["ALIAS"] = "AL" + field("XWEBID") + no;
                return res;
            }
            decimal amount = decimal.Parse(field("AMOUNT"), CultureInfo.InvariantCulture);
            int pence = (int)(amount * 100) % 100;
            // The outcome depends only on the amount's pence here, whereas the real gateway gets
            // it from the pinpad and the card issuer.
            res["RESULT"] = pence == 99 ? "CANCELLED" : pence >= 50 ? "DECLINED" : "APPROVED";
            res["RESULTMESSAGE"] = pence == 99 ? "Cancelled on the pinpad" : pence >= 50 ? "Declined by issuer" : "Approved";
            if (res["RESULT"] == "CANCELLED")
                return res;
            if (res["RESULT"] == "APPROVED")
            {
                res["APPROVALCODE"] = "A" + no;
                res["APPROVEDAMOUNT"] = field("AMOUNT");
            }
            string receipt = field("RECEIPTSTORENAME") + "\n" + field("RECEIPTADDRESS") + "\n" + field("RECEIPTPHONE") + "\n\n"
                + type + "  " + res["CARDBRAND"] + " " + res["MASKEDACCOUNT"] + "\n"
                + "ORDER " + field("PONNUMBER") + "  TXN " + res["TRANSACTIONID"] + "\n"
                + now.ToString("dd/MM/yyyy HH:mm:ss") + "\n"
                + "AMOUNT " + field("AMOUNT") + "\n"
                + res["RESULT"] + (res.ContainsKey("APPROVALCODE") ? " " + res["APPROVALCODE"] : "") + "\n";
            res["CUSTOMERRECEIPT"] = receipt + "CUSTOMER COPY";
            res["MERCHANTRECEIPT"] = receipt + "MERCHANT COPY";
            return res;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
