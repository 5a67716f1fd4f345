// STAND-IN for the Capita smart client, the program beside the pinpad that runs each card
// transaction the SmartGateway passes on, which can't be had here. Loopback only. Line protocol on
// TCP: "PAY ref amount refund cnp [accountId]", "TOKEN ref cnp [accountId]" or "STATUS", answered by
// one JSON object. A transaction walks the pinpad through its statuses (card, PIN, authorising);
// the amount's pence pick the outcome: .99 cancelled, .98 no card presented in time, .50-.97
// declined, else completed. The receipts carry the reference and amount sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;

namespace CapitaSmartGateway
{
    public class SmartClient : IDisposable
    {
        private readonly TcpListener _listener;
        private int _status = 46, _transactionNo;
        private string _statusText = "Ready";
        public int StepMs = 300;
        public readonly List<string> Printed = new List<string>();

        public SmartClient(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(delegate ()
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                string[] words = (reader.ReadLine() ?? "").Split(' ');
                var answer = new Dictionary<string, string>();
                if (words[0] == "STATUS")
                {
                    answer["StatusCode"] = _status.ToString();
                    answer["StatusDescription"] = _statusText;
                }
                else if (words[0] == "PAY" && words.Length >= 5)
                    answer = Transaction(words[1], decimal.Parse(words[2], CultureInfo.InvariantCulture), words[3] == "true", false);
                else if (words[0] == "TOKEN" && words.Length >= 3)
                    answer = Transaction(words[1], 0, false, true);
                else
                    answer["ResponseCode"] = "-2";
                writer.WriteLine(JsonConvert.SerializeObject(answer));
            }
        }

        private void Step(int status, string text)
        {
            _status = status;
            _statusText = text;
            Thread.Sleep(StepMs);
        }

        private Dictionary<string, string> Transaction(string reference, decimal amount, bool refund, bool token)
        {
            int pence = (int)(amount * 100) % 100;
            var r = new Dictionary<string, string>();
            Step(32, "Starting transaction");
            Step(3, "Insert, swipe or tap card");
            if (pence == 98)
            {
                Step(46, "Ready");
                r["ResponseCode"] = "-135";
                r["ResponseDescription"] = "Timed out waiting for a card";
                return r;
            }
            Step(5, "Card inserted");
            Step(12, "Enter PIN");
            if (pence == 99)
            {
                Step(49, "Transaction cancelled");
                Step(46, "Ready");
                r["ResponseCode"] = "-99";
                r["ResponseDescription"] = "Cancelled on the pinpad";
                return r;
            }
            Step(14, "Authorising");
            bool approved = pence < 50;
            string no = Interlocked.Increment(ref _transactionNo).ToString("D6");
            DateTime now = DateTime.Now;
            r["ResponseCode"] = approved ? "0" : "5";
            r["ResponseDescription"] = approved ? (token ? "Card referenced" : "Completed") : "Declined";
            r["Amount"] = amount.ToString(CultureInfo.InvariantCulture);
            r["TransactionDateTime"] = now.ToString("yyyy-MM-ddTHH:mm:ss");
            r["TransactionId"] = "CAP" + no;
            r["MerchantNumber"] = "21212121";
            r["TerminalId"] = "SC" + Port;
            r["CardScheme"] = "VISA";
            r["MaskedPan"] = "************" + no.Substring(2);
            r["ExpiryDate"] = now.AddYears(2).ToString("MMyy");
            r["VerificationMethod"] = "PIN";
            r["CaptureMethod"] = "ICC";
            if (approved)
                r["AuthCode"] = "C" + no;
            if (approved && token)
                r["TokenId"] = "TOK" + reference + no;
            string receipt = (token ? "CARD REFERENCE" : refund ? "REFUND" : "SALE") + "  VISA " + r["MaskedPan"] + "\n"
                + "REF " + reference + "  TXN " + r["TransactionId"] + "\n" + now.ToString("dd/MM/yyyy HH:mm:ss") + "\n"
                + (token ? "" : "AMOUNT GBP " + r["Amount"] + "\n") + (approved ? "AUTH CODE " + r["AuthCode"] : "DECLINED") + "\n";
            r["CustomerReceipt"] = receipt + "CUSTOMER COPY";
            r["MerchantReceipt"] = receipt + "MERCHANT COPY";
            Step(17, "Printing merchant receipt");
            Step(53, "Printing customer receipt");
            lock (Printed)
            {
                Printed.Add(r["MerchantReceipt"]);
                Printed.Add(r["CustomerReceipt"]);
            }
            Step(46, "Ready");
            return r;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
