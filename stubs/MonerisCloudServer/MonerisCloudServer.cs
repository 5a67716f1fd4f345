// STAND-IN for the Moneris Cloud gateway (a REST service that passes requests to a cloud-paired
// pinpad and hands back its receipt), which can't be had here. Loopback only (HttpListener on
// 127.0.0.1). A POST of {storeId, apiToken, terminalId, txnType, request} is validated and answered
// with a receipt whose receiptUrl is then polled with GET; the first polls report the pinpad still
// working, the next one the transaction receipt. Everything in the answer comes from the request and
// from what this terminal did before: the amount's cents give the response code (.00-.49 approved
// with that code, .50-.96 declined with it, .97 re-initialisation required, .98 cancel key, .99
// pinpad timeout), a correction must name a transaction number this stand-in approved, a pairing
// token must be digits, an unpaired or busy terminal is refused, and a batch close totals the
// approved transactions since the last one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MonerisCloudServer
{
    public class MonerisCloudServer : IDisposable
    {
        private static readonly string[] TxnTypes = { "pair", "initialization", "unpair", "batterystatus", "batchclose", "purchase", "purchasecorrection", "refund" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Ticket> _tickets = new Dictionary<string, Ticket>();
        private readonly Dictionary<string, Terminal> _terminals = new Dictionary<string, Terminal>();
        private int _transactionNo;
        public int PollsBeforeReceipt = 2;
        public readonly List<string> Requests = new List<string>();

        private class Ticket { public string TerminalId; public int Polls; public JObject Receipt; }

        private class Terminal
        {
            public bool Unpaired, Busy;
            public int Batch = 1, Transactions;
            public readonly List<JObject> Approved = new List<JObject>();
        }

        public MonerisCloudServer(int port)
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
                int status = 200;
                string body;
                lock (_tickets)
                {
                    if (context.Request.HttpMethod == "POST")
                        body = Post(new StreamReader(context.Request.InputStream).ReadToEnd()).ToString(Formatting.None);
                    else
                    {
                        Ticket ticket;
                        _tickets.TryGetValue(context.Request.Url.Segments.Last(), out ticket);
                        body = ticket == null ? "Unknown receipt" : Poll(ticket).ToString(Formatting.None);
                        status = ticket == null ? 404 : 200;
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Post(string json)
        {
            lock (Requests) Requests.Add(json);
            JObject root = JObject.Parse(json);
            string terminalId = (string)root["terminalId"];
            int typeNo;
            string type = ((string)root["txnType"] ?? "").ToLowerInvariant();
            if (int.TryParse(type, out typeNo) && typeNo >= 0 && typeNo < TxnTypes.Length)
                type = TxnTypes[typeNo];
            if (string.IsNullOrEmpty((string)root["storeId"]) || string.IsNullOrEmpty((string)root["apiToken"]) || string.IsNullOrEmpty(terminalId))
                return new JObject { ["error"] = "storeId, apiToken and terminalId are required" };
            if (!TxnTypes.Contains(type))
                return new JObject { ["error"] = "Unknown txnType " + (string)root["txnType"] };

            Terminal terminal;
            if (!_terminals.TryGetValue(terminalId, out terminal))
                _terminals[terminalId] = terminal = new Terminal();
            if (terminal.Unpaired && type != "pair")
                return Validation(908, "Pinpad " + terminalId + " is not paired", true);
            if (terminal.Busy)
                return Validation(904, "Pinpad " + terminalId + " is in another transaction", true);

            string cloudTicket = Guid.NewGuid().ToString("N");
            _tickets[cloudTicket] = new Ticket { TerminalId = terminalId, Receipt = Finish(terminal, terminalId, type, (JObject)root["request"] ?? new JObject()) };
            terminal.Busy = true;
            JObject accepted = Validation(1, "Request accepted by pinpad " + terminalId, false);
            accepted["receipt"]["CloudTicket"] = cloudTicket;
            accepted["receipt"]["receiptUrl"] = "http://127.0.0.1:" + Port + "/receipt/" + cloudTicket;
            return accepted;
        }

        private static JObject Validation(int code, string message, bool error)
        {
            return new JObject { ["receipt"] = new JObject { ["ResponseCode"] = code, ["Message"] = message, ["Completed"] = false, ["Error"] = error, ["TimedOut"] = false } };
        }

        private JObject Poll(Ticket ticket)
        {
            // Here the receipt comes after a fixed number of polls; a real pinpad finishes when
            // the cardholder and host do.
            if (++ticket.Polls < PollsBeforeReceipt)
                return new JObject { ["receipt"] = new JObject { ["Completed"] = false, ["Error"] = false, ["TimedOut"] = false } };
            _terminals[ticket.TerminalId].Busy = false;
            return new JObject { ["receipt"] = ticket.Receipt };
        }

        /// <summary>The receipt the pinpad ends the request with.</summary>
        private JObject Finish(Terminal terminal, string terminalId, string type, JObject request)
        {
            DateTime now = DateTime.Now;
            string no = Interlocked.Increment(ref _transactionNo).ToString("D6");
            terminal.Transactions++;
            var r = new JObject
            {
                ["Completed"] = true, ["error"] = false, ["timedOut"] = false, ["terminalId"] = terminalId,
                ["transDate"] = now.ToString("yy-MM-dd"), ["transTime"] = now.ToString("HH:mm:ss"),
                ["txnName"] = new[] { "Pair", "Initialization", "Unpair", "BatteryStatus", "BatchClose", "Purchase", "PurchaseCorrection", "Refund" }[Array.IndexOf(TxnTypes, type)]
            };
            string code = "000";
            if (type == "pair")
            {
                string token = (string)request["pairingToken"] ?? "";
                code = token.Length > 0 && token.All(char.IsDigit) ? "000" : "055";
                terminal.Unpaired = code != "000" && terminal.Unpaired;
            }
            else if (type == "unpair")
                terminal.Unpaired = true;
            else if (type == "batterystatus")
            {
                // The battery level falls with this terminal's transaction count here instead of
                // coming from a real battery.
                r["batteryPercentageLevel"] = Math.Max(5, 100 - terminal.Transactions).ToString();
                r["batteryChargingStatus"] = "Not charging";
            }
            else if (type == "batchclose")
            {
                Func<string, JObject[]> of = name => terminal.Approved.Where(t => (string)t["txnName"] == name).ToArray();
                Func<JObject[], string> total = list => list.Sum(t => decimal.Parse((string)t["amount"], CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture);
                foreach (string side in new[] { "host", "device" })
                {
                    // Both sides get the same figures from one list here, so host and device
                    // totals always agree.
                    r[side + "PurchaseCount"] = of("Purchase").Length.ToString();
                    r[side + "PurchaseTotal"] = total(of("Purchase"));
                    r[side + "RefundCount"] = of("Refund").Length.ToString();
                    r[side + "RefundTotal"] = total(of("Refund"));
                    r[side + "CorrectionCount"] = of("PurchaseCorrection").Length.ToString();
                    r[side + "CorrectionTotal"] = total(of("PurchaseCorrection"));
                    r[side + "PaymentCount"] = r[side + "PaymentCorrectionCount"] = r[side + "CreditCount"] = "0";
                    r[side + "PaymentTotal"] = r[side + "PaymentCorrectionTotal"] = "0.00";
                }
                r["batchNumber"] = (terminal.Batch++).ToString("D3");
                r["conditionCode"] = "000";
                terminal.Approved.Clear();
            }
            else if (type != "initialization")
            {
                string amount = (string)request["amount"] ?? "";
                decimal value;
                if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                    return new JObject { ["Completed"] = false, ["error"] = true, ["errorCode"] = "101", ["timedOut"] = false, ["txnName"] = r["txnName"] };
                int cents = (int)(value * 100) % 100;
                r["receiptId"] = (string)request["orderId"];
                r["amount"] = amount;
                r["transType"] = type == "purchase" ? "00" : type == "refund" ? "04" : "11";
                if (cents >= 97)
                {
                    r["Completed"] = false;
                    r["error"] = true;
                    r["timedOut"] = cents == 99;
                    r["errorCode"] = cents == 99 ? "400" : cents == 98 ? "401" : "160";
                    r["initRequired"] = cents == 97;
                    return r;
                }
                string original = (string)request["txnNumber"];
                code = type == "purchasecorrection" && !terminal.Approved.Any(t => (string)t["transId"] == original) ? "055" : cents.ToString("D3");
                r["transId"] = type == "purchasecorrection" ? original : no + "-0_" + terminalId;
                r["authCode"] = int.Parse(code) < 50 ? "A" + no : "";
                r["referenceNumber"] = "6600" + no;
                // The card data is fixed to one VISA chip card with PIN here, not taken from the
                // card that was presented.
                r["pan"] = "************" + no.Substring(2);
                r["cardType"] = "V";
                r["accountType"] = "4";
                r["cardName"] = "VISA";
                r["appLabel"] = "VISA CREDIT";
                r["aid"] = "A0000000031010";
                r["swipeIndicator"] = "C";
                r["cvmIndicator"] = "P";
                r["iso"] = int.Parse(code) < 50 ? "00" : "05";
                r["tvrArqc"] = "0000008000";
                r["tsi"] = "E800";
                r["languageCode"] = 1;
                if (int.Parse(code) < 50)
                    terminal.Approved.Add(r);
            }
            r["responseCode"] = code;
            return r;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
