// STAND-IN for the Moneris Nst pinpad SDK (Nst.Terminal), a vendor library for a serial pinpad that can't be had
// here. Only the members the Moneris driver calls. Each request is written as one line to the pinpad on SpedCommPort
// ("PURCHASE <orderId> <transactionNo> <amount>", ...); the pinpad answers with one line of receipt fields
// ("Name=Value|..."), and the receipt handed to the callback is built from what was asked and that answer.
using System;
using System.IO.Ports;
using System.Threading;

namespace Nst
{
    public enum Language { English, French }

    public delegate void ReadyCallback();
    public delegate void ReceiptCallback(TerminalReceipt receipt);

    public class Terminal
    {
        private static int _lastTransactionNo = (int)(DateTime.Now.Ticks % 100000);
        private readonly Language _language;
        private readonly ReadyCallback _onReady;
        private readonly object _lock = new object();
        private readonly SynchronizationContext _context;
        private SerialPort _port;

        public event EventHandler SpedPowerUpEvent;

        public string SpedCommPort { get; set; }
        public string Host { get; set; }
        public int CommandTimeout { get; set; }
        public int PromptTimeout { get; set; }
        public string StoreId { get; set; }
        public string ApiToken { get; set; }

        public Terminal(Language language, ReadyCallback onReady)
        {
            _language = language;
            _onReady = onReady;
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        /// <summary>Opens the pinpad port, announces the store and reports the pad ready.</summary>
        public void Initialize()
        {
            lock (_lock)
            {
                Close();
                SpedPowerUpEvent?.Invoke(this, EventArgs.Empty);
                _port = new SerialPort(SpedCommPort, 9600);
                if (CommandTimeout > 0)
                    _port.WriteTimeout = _port.ReadTimeout = CommandTimeout * 1000;
                try
                {
                    _port.Open();
                }
                catch (Exception ex)
                {
                    _port = null;
                    throw new TerminalException(TerminalException.ErrorCodes.CommFailure, ex.Message);
                }
                try
                {
                    _port.WriteLine("INIT " + StoreId + " " + Host);
                    _port.ReadLine();
                }
                catch (Exception ex)
                {
                    Close();
                    throw new TerminalException(TerminalException.ErrorCodes.CommFailure, ex.Message);
                }
            }
            _onReady?.Invoke();
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_port != null)
                    _port.Close();
                _port = null;
            }
        }

        public void Purchase(string orderId, string amount, string customerIndicator, string p4, object p5, string p6, string p7, string p8, ReceiptCallback cb)
        {
            Run(TransCode.Purchase, "00", orderId, NextTransactionNo(), amount, cb);
        }

        public void IndRefund(string orderId, string amount, string customerIndicator, string p4, object p5, string p6, string p7, string p8, ReceiptCallback cb)
        {
            Run(TransCode.Refund, "04", orderId, NextTransactionNo(), amount, cb);
        }

        public void PurchaseCorrection(string orderId, string transactionNumber, string amount, string customerIndicator, string p5, object p6, string p7, string p8, ReceiptCallback cb)
        {
            Run(TransCode.PurchaseCorrection, "11", orderId, transactionNumber, amount, cb);
        }

        public void CreditPreauthCompletion(string orderId, string transactionNo, string amount, string cc, object p5, string p6, string p7, string p8, ReceiptCallback cb)
        {
            Run(TransCode.PreauthCompletion, "02", orderId, transactionNo, amount, cb);
        }

        public void KeyExchange(ReceiptCallback cb)
        {
            Run(TransCode.KeyExchange, "", "", "", "", cb);
        }

        private static string NextTransactionNo()
        {
            return Interlocked.Increment(ref _lastTransactionNo).ToString("D6");
        }

        /// <summary>
        /// Sends the request line on a worker thread, like the SDK, and answers through the callback: the
        /// receipt with the pad's answer, or a CommFailure receipt when the pad could not be reached or did not answer.
        /// The callback runs on the thread that created the terminal (the UI thread, which the tray's windows need).
        /// </summary>
        private void Run(TransCode code, string transType, string orderId, string transactionNo, string amount, ReceiptCallback cb)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                DateTime now = DateTime.Now;
                var receipt = new TerminalReceipt
                {
                    TransCode = code,
                    TransType = transType,
                    OrderId = orderId,
                    TransactionNo = transactionNo,
                    Amount = amount,
                    StoreId = StoreId,
                    TerminalId = SpedCommPort,
                    Lang = _language.ToString(),
                    TransDate = now.ToString("yyyy-MM-dd"),
                    TransTime = now.ToString("HH:mm:ss"),
                };
                try
                {
                    lock (_lock)
                    {
                        if (_port == null)
                            throw new InvalidOperationException("pinpad not initialized");
                        _port.WriteLine((code.ToString().ToUpperInvariant() + " " + orderId + " " + transactionNo + " " + amount).TrimEnd());
                        foreach (string field in _port.ReadLine().Trim().Split('|'))
                        {
                            string[] pair = field.Split(new[] { '=' }, 2);
                            var property = typeof(TerminalReceipt).GetProperty(pair[0]);
                            if (property != null && pair.Length == 2)
                                property.SetValue(receipt, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, pair[1]) : pair[1]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    receipt.ErrorCode = TerminalException.ErrorCodes.CommFailure;
                    receipt.ErrorMessage = ex.Message;
                }
                _context.Post(delegate { cb(receipt); }, null);
            });
        }
    }
}
