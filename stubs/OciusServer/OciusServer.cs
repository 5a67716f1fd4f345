// Stand-in for the Ocius payment service (the PC-side service a card terminal is driven through),
// which cannot be had here. It listens on 127.0.0.1 only, on a transaction socket and a status
// socket, and speaks the lines the drivers send and read:
//  - transaction socket: one command per line, "L2,user,pin,options" (login), "O,0" (logout),
//    "T,..." (a 30-field transaction record), "CONTTXN,id[,data]" (answers to prompts), "REP,n"
//    (reports), "OLS" (offline upload). Every command is answered by one comma-separated result
//    record (result code, terminate-loop flag, amount, ..., message at field 17, 40 fields); an
//    authorisation waiting for confirmation gets the record with flag 0 first. The connection is
//    closed after the final record.
//  - status socket: lines "terminalId,sequence,code,description,parameters", sent to every
//    connected status client; on connecting a client gets Ready (46) or LoginRequired (45).
// Everything it answers is taken from the request and from its state: the logged-in user, the
// amounts, types and reference sent, the prompts it is told to ask (cashback, signature,
// referral, receipt) and the card it holds (number, scheme, limit above which a sale is declined).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace OciusStub
{
    /// <summary>
    /// Runs two loopback listeners, with a reader thread for each accepted connection. Each line on
    /// the transaction socket is logged; a CONTTXN line is posted as an answer into the current
    /// operation's queue, and any other line starts a new operation on its own thread, while a
    /// second one gets a Transaction In Progress record. An operation reports its steps as status
    /// lines to all status clients and waits on the queue for the answers it accepts, until
    /// CardTimeoutMs passes or Stop posts its -1000 marker. A final record frees the operation slot
    /// before it is written, then the sending side is shut.
    /// </summary>
    public class OciusServer : IDisposable
    {
        // Status codes and result codes as the drivers read them.
        public const int AwaitingCard = 3, CardInserted = 5, CardProcessing = 7, WaitingForCashback = 11, PinEntry = 12,
            AuthorisingTransaction = 14, AuthResultReceived = 16, SigConfirmationRequired = 18, ConfirmAuthCode = 20,
            FinalResultReceived = 23, VoiceReferral = 24, StartingTransaction = 32, RequestingReport = 34,
            LoginRequired = 45, Ready = 46, PrintingCustomerReceipt = 53, UnexpectedLogin = 63, InvalidAmount = 145,
            CancellingTransaction = 194, CustomerReceiptRequired = 256, CustomerReceipt = 530;
        public const int Completed = 0, Declined = 5, Authorised = 6, Rejected = 7, UnspecifiedError = -1, InvalidTxnType = -2,
            AlreadyLoggedIn = -84, NotLoggedIn = -85, CancelledTxn = -99, TimeoutWaitingForCard = -135;
        // Continue action ids the drivers send.
        public const int ContConfirmSignature = 3, ContRejectSignature = 4, ContVoiceReferralAuthorised = 7,
            ContVoiceReferralRejected = 8, ContCancel = 12, ContConfirmAuthCode = 20, ContRejectAuthCode = 21,
            ContCashbackRequired = 29, ContCashbackNotRequired = 30, ContReplaceAccount = 34, ContCancelReplaceAccount = 35,
            ContAcceptCustomerReceipt = 73, ContRejectCustomerReceipt = 74;
        private const int PresentCardSignal = 0;

        private readonly int _requestedTxnPort, _requestedStatusPort;
        private readonly object _lock = new object();
        private readonly List<Connection> _statusClients = new List<Connection>();
        private readonly List<Connection> _all = new List<Connection>();
        private BlockingCollection<Continue> _continues;
        private TcpListener _txnListener, _statusListener;
        private int _statusSequence, _eftSequence, _operations;
        /// <summary>Number of the command being served (0: none); one at a time, like the service.</summary>
        private int _operation;

        /// <param name="txnPort">Transaction port on 127.0.0.1; 0 picks a free one (see TxnPort after Start).</param>
        /// <param name="statusPort">Status port on 127.0.0.1; 0 picks a free one.</param>
        public OciusServer(int txnPort, int statusPort)
        {
            _requestedTxnPort = txnPort;
            _requestedStatusPort = statusPort;
            Users = new Dictionary<string, string>();
            Prompts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Requests = new List<string>();
            StatusSent = new List<string>();
            ManagerPin = "";
            CardNumber = "476173******0119";
            CardScheme = "VISA";
            CardExpiry = "2812";
            CardLimit = 1000m;
            TerminalId = "22160001";
            MerchantId = "21212121";
            CardTimeoutMs = 60000;
            StepDelayMs = 30;
        }

        public int TxnPort { get; private set; }
        public int StatusPort { get; private set; }
        /// <summary>User id -> PIN of the accounts that may log in.</summary>
        public Dictionary<string, string> Users { get; private set; }
        /// <summary>PIN that allows replacing the logged-in account with another one.</summary>
        public string ManagerPin { get; set; }
        public string LoggedInUser { get; private set; }
        /// <summary>Prompts asked during a transaction: cashback (card-present sales), signature, referral, receipt.</summary>
        public HashSet<string> Prompts { get; private set; }
        /// <summary>The card waits to be presented (Present) instead of being presented at once.</summary>
        public bool HoldCard { get; set; }
        public string CardNumber { get; set; }
        public string CardScheme { get; set; }
        public string CardExpiry { get; set; }
        /// <summary>Sales (plus cashback) above this amount are declined by the card issuer.</summary>
        public decimal CardLimit { get; set; }
        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
        public int CardTimeoutMs { get; set; }
        public int StepDelayMs { get; set; }
        /// <summary>Every line received on the transaction socket, as received.</summary>
        public List<string> Requests { get; private set; }
        /// <summary>Every status line sent.</summary>
        public List<string> StatusSent { get; private set; }
        /// <summary>Every result record sent, raised after it was written.</summary>
        public event Action<string> RecordSent;
        public event Action<string> RequestReceived;
        public event Action<string> StatusLineSent;

        public void Start()
        {
            _txnListener = new TcpListener(IPAddress.Loopback, _requestedTxnPort);
            _txnListener.Start();
            TxnPort = ((IPEndPoint)_txnListener.LocalEndpoint).Port;
            _statusListener = new TcpListener(IPAddress.Loopback, _requestedStatusPort);
            _statusListener.Start();
            StatusPort = ((IPEndPoint)_statusListener.LocalEndpoint).Port;
            new Thread(() => acceptLoop(_txnListener, false)) { IsBackground = true, Name = "Ocius stand-in txn" }.Start();
            new Thread(() => acceptLoop(_statusListener, true)) { IsBackground = true, Name = "Ocius stand-in status" }.Start();
        }

        public void Stop()
        {
            if (_txnListener != null) _txnListener.Stop();
            if (_statusListener != null) _statusListener.Stop();
            lock (_lock)
            {
                foreach (Connection c in _all) c.Close();
                _all.Clear();
                _statusClients.Clear();
            }
            BlockingCollection<Continue> waiting = _continues;
            if (waiting != null) waiting.Add(new Continue(-1000, "", null));
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>The customer presents the held card.</summary>
        public void PresentCard()
        {
            post(new Continue(PresentCardSignal, "", null));
        }

        /// <summary>The customer presses Cancel on the terminal.</summary>
        public void CancelOnTerminal()
        {
            post(new Continue(ContCancel, "", null));
        }

        /// <summary>Sends a status line to every connected status client.</summary>
        public void SendStatus(int code, string description, string parameters = "")
        {
            string line = string.Format("{0},{1},{2},{3},{4}", TerminalId, Interlocked.Increment(ref _statusSequence), code, description, parameters);
            Connection[] clients;
            lock (_lock)
            {
                StatusSent.Add(line);
                clients = _statusClients.ToArray();
            }
            foreach (Connection c in clients)
                c.Write(line);
            StatusLineSent?.Invoke(line);
            if (StepDelayMs > 0) Thread.Sleep(StepDelayMs);
        }

        private void acceptLoop(TcpListener listener, bool status)
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Connection c = new Connection(client);
                lock (_lock)
                {
                    _all.Add(c);
                    if (status) _statusClients.Add(c);
                }
                new Thread(() => readLoop(c, status)) { IsBackground = true, Name = "Ocius stand-in connection" }.Start();
                if (status)
                {
                    string line = string.Format("{0},{1},{2},{3},", TerminalId, Interlocked.Increment(ref _statusSequence),
                        LoggedInUser == null ? LoginRequired : Ready, LoggedInUser == null ? "Login Required" : "Ready");
                    c.Write(line);
                    lock (_lock) StatusSent.Add(line);
                    StatusLineSent?.Invoke(line);
                }
            }
        }

        private void readLoop(Connection c, bool status)
        {
            StringBuilder pending = new StringBuilder();
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = c.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (status) continue; // the status socket only carries what the service sends
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    string text = pending.ToString();
                    int end;
                    while ((end = text.IndexOf('\n')) >= 0)
                    {
                        string line = text.Substring(0, end).Trim('\r', ' ');
                        text = text.Substring(end + 1);
                        if (line.Length > 0) handle(c, line);
                    }
                    pending.Clear().Append(text);
                }
            }
            catch (Exception) { }
            lock (_lock)
            {
                _statusClients.Remove(c);
                _all.Remove(c);
            }
            c.Close();
        }

        private void handle(Connection c, string line)
        {
            lock (_lock) Requests.Add(line);
            RequestReceived?.Invoke(line);
            string[] f = line.Split(',');
            string command = f[0].Trim().ToUpperInvariant();
            if (command == "CONTTXN")
            {
                int id;
                if (f.Length > 1 && int.TryParse(f[1], out id))
                    post(new Continue(id, f.Length > 2 ? string.Join(",", f.Skip(2)).TrimEnd(',') : "", c));
                return;
            }
            int operation;
            lock (_lock)
            {
                if (_operation != 0)
                {
                    c.Write(record(UnspecifiedError, "Transaction In Progress"));
                    c.EndSending();
                    return;
                }
                operation = _operation = ++_operations;
                _continues = new BlockingCollection<Continue>();
            }
            new Thread(() =>
            {
                try { run(c, command, f); }
                catch (Exception) { }
                finally { end(operation); }
            }) { IsBackground = true, Name = "Ocius stand-in " + command }.Start();
        }

        private void run(Connection c, string command, string[] f)
        {
            switch (command)
            {
                case "L2": login(c, f); break;
                case "O": logout(c); break;
                case "T": transaction(c, f); break;
                case "REP": report(c, f); break;
                case "OLS":
                    if (notLoggedIn(c)) return;
                    reply(c, record(Completed, "No Offline Txns"), true);
                    SendStatus(Ready, "Ready");
                    break;
                default: reply(c, record(InvalidTxnType, "Invalid Command " + command), true); break;
            }
        }

        private void login(Connection c, string[] f)
        {
            string user = f.Length > 1 ? f[1] : "", pin = f.Length > 2 ? f[2] : "";
            string expected;
            if (!Users.TryGetValue(user, out expected) || expected != pin)
            {
                reply(c, record(UnspecifiedError, "Invalid User ID or PIN"), true);
                SendStatus(LoggedInUser == null ? LoginRequired : Ready, LoggedInUser == null ? "Login Required" : "Ready");
                return;
            }
            if (LoggedInUser == user)
            {
                reply(c, record(AlreadyLoggedIn, "Ped User Already Logged In"), true);
                SendStatus(Ready, "Ready");
                return;
            }
            if (LoggedInUser != null)
            {
                // Another account is logged in: it is replaced only with the manager's PIN.
                SendStatus(UnexpectedLogin, "Unexpected Login", LoggedInUser);
                Continue answer = waitFor(CardTimeoutMs, ContReplaceAccount, ContCancelReplaceAccount);
                if (answer == null || answer.Id != ContReplaceAccount)
                {
                    reply(answer == null ? c : answer.From ?? c, record(CancelledTxn, "Login Cancelled"), true);
                    SendStatus(Ready, "Ready");
                    return;
                }
                string managerPin = answer.Data.StartsWith("MGRPIN=") ? answer.Data.Substring(7) : answer.Data;
                if (ManagerPin.Length == 0 || managerPin != ManagerPin)
                {
                    reply(answer.From ?? c, record(UnspecifiedError, "Invalid Manager PIN"), true);
                    SendStatus(Ready, "Ready");
                    return;
                }
            }
            LoggedInUser = user;
            reply(c, record(Completed, "Login Successful"), true);
            SendStatus(Ready, "Ready");
        }

        private void logout(Connection c)
        {
            if (notLoggedIn(c)) return;
            LoggedInUser = null;
            reply(c, record(Completed, "Logout Successful"), true);
            SendStatus(LoginRequired, "Login Required");
        }

        private void report(Connection c, string[] f)
        {
            if (notLoggedIn(c)) return;
            string number = f.Length > 1 ? f[1] : "";
            SendStatus(RequestingReport, "Requesting Report", number);
            reply(c, record(Completed, "Report " + number + " Complete"), true);
            SendStatus(Ready, "Ready");
        }

        private bool notLoggedIn(Connection c)
        {
            if (LoggedInUser != null) return false;
            reply(c, record(NotLoggedIn, "Ped User Not Logged In"), true);
            SendStatus(LoginRequired, "Login Required");
            return true;
        }

        private void transaction(Connection c, string[] f)
        {
            if (notLoggedIn(c)) return;
            if (f.Length < 30)
            {
                reply(c, record(UnspecifiedError, "Invalid Record"), true);
                return;
            }
            int type, modifier;
            int.TryParse(f[2], out type);
            int.TryParse(f[3], out modifier);
            bool registerOnly = f[26] == "3";
            bool notPresent = modifier >= 1000;
            decimal amount;
            bool amountOk = decimal.TryParse(f[10], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount);
            Txn t = new Txn { Type = type, Amount = amountOk ? amount : 0m, AmountText = f[10], Reference = f[22], Account = f[23], RegisterOnly = registerOnly, NotPresent = notPresent };
            t.Sequence = Interlocked.Increment(ref _eftSequence);
            if (type != 1 && type != 2)
            {
                reply(c, record(InvalidTxnType, "Invalid Transaction Type"), true);
                return;
            }
            if (!registerOnly && (!amountOk || amount <= 0m))
            {
                SendStatus(InvalidAmount, "Invalid Amount", f[10]);
                reply(c, record(UnspecifiedError, "Invalid Amount"), true);
                SendStatus(Ready, "Ready");
                return;
            }

            SendStatus(StartingTransaction, "Starting Transaction");
            SendStatus(AwaitingCard, "Awaiting Card");
            Continue step = HoldCard ? waitFor(CardTimeoutMs, PresentCardSignal, ContCancel) : poll(ContCancel);
            if (HoldCard && step == null)
            {
                finish(c, t, TimeoutWaitingForCard, "Timeout Waiting For Card", null);
                return;
            }
            if (step != null && step.Id == ContCancel) { cancelled(c, t, step); return; }
            SendStatus(CardInserted, "Card Inserted");
            SendStatus(CardProcessing, "Card Processing");

            if (Prompts.Contains("cashback") && type == 1 && !notPresent && !registerOnly)
            {
                SendStatus(WaitingForCashback, "Waiting for Cashback");
                step = waitFor(CardTimeoutMs, ContCashbackRequired, ContCashbackNotRequired, ContCancel);
                if (step == null || step.Id == ContCancel) { cancelled(c, t, step); return; }
                decimal cashback;
                if (step.Id == ContCashbackRequired && decimal.TryParse(step.Data, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out cashback))
                    t.Cashback = cashback;
            }
            bool signature = Prompts.Contains("signature");
            if (!signature && !notPresent) SendStatus(PinEntry, "Pin Entry");
            SendStatus(AuthorisingTransaction, "Authorising Transaction");
            t.AuthCode = authCode(t);
            // The decline is decided here from CardLimit, where the real service gets it from the
            // card issuer; only sales (type 1) are compared, so with a limit of 1000 a sale of 900
            // with 150 cashback is declined and a refund of any amount is not.
            bool declined = type == 1 && t.Amount + t.Cashback > CardLimit;

            if (Prompts.Contains("referral") && !registerOnly && !declined)
            {
                // The issuer asks for a call; the operator either enters the code given on the phone or rejects.
                SendStatus(VoiceReferral, "Voice Referral", "Call 0800 " + t.Reference);
                step = waitFor(CardTimeoutMs, ContVoiceReferralAuthorised, ContVoiceReferralRejected, ContCancel);
                if (step == null || step.Id == ContCancel) { cancelled(c, t, step); return; }
                if (step.Id == ContVoiceReferralRejected) { finish(c, t, Declined, "Referral Declined", step); return; }
                string code = step.Data.StartsWith("AUTHCODE=") ? step.Data.Substring(9) : step.Data;
                if (code.Length == 0) { finish(c, t, Declined, "No Auth Code", step); return; }
                t.AuthCode = code;
            }
            SendStatus(AuthResultReceived, "Authorisation Result Received");
            if (declined) { finish(c, t, Declined, "Declined", null); return; }

            if (notPresent && !registerOnly)
            {
                // Card not present: the address and security-code checks come back with the
                // authorisation, which has to be confirmed before it is charged.
                reply(c, record(Authorised, "Confirm Authorisation", t, terminate: "0"), false);
                SendStatus(ConfirmAuthCode, "Confirm Auth Code", t.AuthCode);
                step = waitFor(CardTimeoutMs, ContConfirmAuthCode, ContRejectAuthCode, ContCancel);
                if (step == null || step.Id == ContCancel) { cancelled(c, t, step); return; }
                if (step.Id == ContRejectAuthCode) { finish(c, t, Rejected, "Auth Code Rejected", step); return; }
            }
            if (signature && !registerOnly)
            {
                SendStatus(SigConfirmationRequired, "Signature Confirmation Required");
                step = waitFor(CardTimeoutMs, ContConfirmSignature, ContRejectSignature, ContCancel);
                if (step == null || step.Id == ContCancel) { cancelled(c, t, step); return; }
                if (step.Id == ContRejectSignature) { finish(c, t, Rejected, "Signature Rejected", step); return; }
            }
            if (Prompts.Contains("receipt"))
            {
                SendStatus(CustomerReceiptRequired, "Customer Receipt Required");
                step = waitFor(CardTimeoutMs, ContAcceptCustomerReceipt, ContRejectCustomerReceipt, ContCancel);
                if (step == null || step.Id == ContCancel) { cancelled(c, t, step); return; }
                if (step.Id == ContAcceptCustomerReceipt)
                {
                    SendStatus(PrintingCustomerReceipt, "Printing Customer Receipt");
                    SendStatus(CustomerReceipt, "Customer Receipt", voucher(t));
                }
            }
            finish(c, t, Completed, signature ? "SIGNATURE VERIFIED" : notPresent ? "NOT PRESENT" : "PIN VERIFIED", step);
        }

        private void cancelled(Connection c, Txn t, Continue step)
        {
            if (step == null)
            {
                finish(c, t, TimeoutWaitingForCard, "Timeout Waiting For Input", null);
                return;
            }
            SendStatus(CancellingTransaction, "Cancelling Transaction");
            finish(c, t, CancelledTxn, "Transaction Cancelled", step);
        }

        private void finish(Connection c, Txn t, int result, string message, Continue lastStep)
        {
            SendStatus(FinalResultReceived, "Final Result Received");
            // The result goes back on the connection the record came on, or on the one the last
            // answer came on when the first one has gone.
            Connection to = c.IsOpen || lastStep == null || lastStep.From == null ? c : lastStep.From;
            reply(to, record(result, message, t), true);
            SendStatus(Ready, "Ready");
        }

        private string record(int result, string message, Txn t = null, string terminate = "1")
        {
            string[] f = Enumerable.Repeat("", 40).ToArray();
            f[0] = result.ToString(CultureInfo.InvariantCulture);
            f[1] = terminate;
            f[9] = DateTime.Now.ToString("yyyyMMddHHmmss");
            f[10] = MerchantId;
            f[11] = TerminalId;
            f[17] = message;
            if (t != null)
            {
                bool charged = result == Completed || result == Authorised;
                f[2] = t.RegisterOnly ? "0.00" : t.Amount.ToString("0.00", CultureInfo.InvariantCulture);
                f[3] = t.Cashback.ToString("0.00", CultureInfo.InvariantCulture);
                f[4] = "0.00";
                f[5] = CardNumber;
                f[6] = CardExpiry;
                f[12] = CardScheme;
                f[14] = t.Sequence.ToString("D4");
                f[15] = charged ? t.AuthCode : "";
                f[18] = t.NotPresent ? "KEYED" : "ICC";
                f[19] = "826";
                if (t.Type == 2) f[20] = f[2];
                if (t.RegisterOnly)
                {
                    f[26] = charged ? "A" : "D";
                    f[27] = charged ? "TKN" + t.Sequence.ToString("D8") : "";
                }
                if (t.NotPresent) { f[28] = "2"; f[29] = "2"; f[30] = "2"; }
                f[37] = t.Sequence.ToString("D10");
                f[39] = CardScheme == "VISA" ? "1" : "2";
            }
            return string.Join(",", f);
        }

        /// <summary>
        /// The code is computed here from the sequence, reference and amount text, where the real
        /// service receives it with the issuer's authorisation; it is always A followed by five
        /// digits.
        /// </summary>
        private static string authCode(Txn t)
        {
            int sum = t.Sequence * 7919;
            foreach (char ch in t.Reference + t.AmountText) sum = sum * 31 + ch;
            return "A" + (Math.Abs(sum) % 100000).ToString("D5");
        }

        private string voucher(Txn t)
        {
            // No commas inside, as the parameters are the fifth comma-separated field.
            return "<VoucherDetails><ReceiptType>Customer</ReceiptType><Header>STAND-IN MERCHANT</Header>"
                + "<PTID>" + TerminalId + "</PTID><TID>" + TerminalId + "</TID><MID>" + MerchantId + "</MID>"
                + "<TxnDateTime>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "</TxnDateTime><CardScheme>" + CardScheme + "</CardScheme>"
                + "<PAN>" + CardNumber + "</PAN><TxnType>" + (t.Type == 2 ? "REFUND" : "SALE") + "</TxnType><CaptureMethod>ICC</CaptureMethod>"
                + "<AccountOnFile>false</AccountOnFile><CreditDebitMessage>PLEASE DEBIT MY ACCOUNT</CreditDebitMessage>"
                + "<CurrencyAbbreviation>GBP</CurrencyAbbreviation><Amount>" + t.Amount.ToString("0.00", CultureInfo.InvariantCulture) + "</Amount>"
                + "<CVM>" + (Prompts.Contains("signature") ? "SIGNATURE VERIFIED" : "PIN VERIFIED") + "</CVM><KeepText1>PLEASE KEEP</KeepText1>"
                + "<KeepText2>THIS RECEIPT</KeepText2><AuthCode>" + t.AuthCode + "</AuthCode><Reference>" + t.Reference + "</Reference>"
                + "<AID>A0000000031010</AID><AppSeq>01</AppSeq><Footer>THANK YOU</Footer></VoucherDetails>";
        }

        private void reply(Connection c, string line, bool final)
        {
            // The next command is taken as soon as the final record is out; the service then
            // closes the transaction connection.
            if (final) end(_operation);
            c.Write(line);
            RecordSent?.Invoke(line);
            if (final) c.EndSending();
        }

        private void end(int operation)
        {
            lock (_lock)
            {
                if (_operation != operation) return;
                _operation = 0;
                _continues = null;
            }
        }

        private void post(Continue answer)
        {
            BlockingCollection<Continue> waiting = _continues;
            if (waiting != null) waiting.Add(answer);
        }

        private Continue waitFor(int timeoutMs, params int[] ids)
        {
            BlockingCollection<Continue> waiting = _continues;
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            Continue answer;
            while (waiting.TryTake(out answer, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                if (answer.Id == -1000) return null;
                if (ids.Contains(answer.Id)) return answer;
            }
            return null;
        }

        private Continue poll(int id)
        {
            Continue answer;
            while (_continues.TryTake(out answer))
                if (answer.Id == id) return answer;
            return null;
        }

        private class Txn
        {
            public int Type, Sequence;
            public decimal Amount, Cashback;
            public string AmountText, Reference, Account, AuthCode;
            public bool RegisterOnly, NotPresent;
        }

        private class Continue
        {
            public Continue(int id, string data, Connection from) { Id = id; Data = data; From = from; }
            public int Id { get; private set; }
            public string Data { get; private set; }
            public Connection From { get; private set; }
        }

        private class Connection
        {
            private readonly TcpClient _client;
            public Connection(TcpClient client)
            {
                _client = client;
                Stream = client.GetStream();
            }
            public NetworkStream Stream { get; private set; }
            public bool IsOpen { get; private set; } = true;

            public void Write(string line)
            {
                byte[] data = Encoding.ASCII.GetBytes(line + "\r\n");
                lock (this)
                {
                    try { if (IsOpen) Stream.Write(data, 0, data.Length); }
                    catch (Exception) { IsOpen = false; }
                }
            }

            public void EndSending()
            {
                lock (this)
                {
                    try { _client.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
                    IsOpen = false;
                }
            }

            public void Close()
            {
                lock (this)
                {
                    IsOpen = false;
                    _client.Close();
                }
            }
        }
    }
}
