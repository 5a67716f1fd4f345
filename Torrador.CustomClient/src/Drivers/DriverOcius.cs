/*
 * Runs pinpad requests through OciusPaywareCommunicator, allowing only one request open at a time.
 * Each public request passes through Start, which under _lock records the request kind and amount
 * and arms a one-shot timeout. Whichever comes first, a terminal message, a socket error or the
 * timer, calls Finish. Finish clears the request, stops the timer and returns the kind that was
 * open, and that kind decides the outcome. Login and logout outcomes become user notifications,
 * while payment and token outcomes become payment or token events. Communicator and timer
 * callbacks are posted to the SynchronizationContext captured in DeviceInitialize, which must run
 * before any request or Start refuses it.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Ocius pinpad driven without a user interface over its integration socket at
    /// IpAddress:IpPort. Transaction records, login and logout go through the shipped
    /// OciusPaywareCommunicator (transaction socket only, no status socket); each request must
    /// finish within Timeout seconds or it is dropped and reported as an error.
    /// </summary>
    public class DriverOcius : Ocius, IDriver, ISupportsNotifyMessage
    {
        /// <summary>
        /// None means idle; any other value says which answer is awaited and so which events its
        /// result maps to.
        /// </summary>
        private enum Request { None, Payment, Token, Login, Logout }

        private OciusPaywareCommunicator _communicator;
        private Timer _timeoutTimer;
        /// <summary>
        /// Guards _request, _amount and the timer changes made by Start and Finish.
        /// </summary>
        private readonly object _lock = new object();
        private Request _request = Request.None;
        /// <summary>
        /// The open payment's amount, used as the processed or refused total when the record
        /// carries none that parses.
        /// </summary>
        private decimal _amount;
        /// <summary>
        /// Null when DeviceInitialize runs on a thread without a context; handlers then run
        /// directly on the socket or timer thread.
        /// </summary>
        private SynchronizationContext _context;

        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        public void DeviceInitialize()
        {
            IPAddress address;
            if (!IPAddress.TryParse(this.IpAddress, out address))
            {
                throw new DriverInitialisationFailure(string.Format("Ocius - '{0}' is not a valid IP address", this.IpAddress));
            }
            IPEndPoint endPoint = new IPEndPoint(address, this.IpPort);
            _communicator = new OciusPaywareCommunicator(endPoint, endPoint, this.Logfile);
            // Answers come on socket and timer threads; they are handled on the thread that
            // started the driver, which owns the program's link and tray icon.
            _context = SynchronizationContext.Current;
            _communicator.OnTxnMessageRecieved += (s, e) => OnDriverThread(() => _communicator_OnTxnMessageRecieved(s, e));
            _communicator.OnTxnSocketError += (s, e) => OnDriverThread(() => _communicator_OnTxnSocketError(s, e));
            // Created disarmed, with an infinite due time and no period; Start arms it once per
            // request and Finish disarms it.
            _timeoutTimer = new Timer(state => OnDriverThread(() => _timeoutTimer_Elapsed(state)), null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        public void DeviceTerminate()
        {
            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
            }
            if (_communicator != null)
            {
                _communicator.TxnSocketDisconnect();
            }
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Ocius {0}:{1}", this.IpAddress, this.IpPort);
        }

        public override string GetDeviceDescription()
        {
            return this.IpAddress;
        }

        #endregion

        #region ISupportsPayment Members

        public override void Login(string userId, string password, string options)
        {
            AddLog("Login");
            // Start has already reported a refusal when it returns false, so nothing is sent to
            // the terminal.
            if (Start(Request.Login, 0))
            {
                _communicator.Login(userId, password, options);
            }
        }

        public override void Logout()
        {
            AddLog("Logout");
            if (Start(Request.Logout, 0))
            {
                _communicator.Logout();
            }
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // Forwards with every extra flag false, an empty account id and any card type.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, PinpadCardType.Any);
        }

        /// <summary>
        /// Only the card-holder-not-present flag and the account id are passed on; the terminal
        /// decides everything else.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            AddLog(string.Format("RequestPayment {0} {1} refund={2}", merchantReference, amount, refund));
            // Zero or negative amounts, refunds included, are reported as a cancellation rather
            // than an error, and no request is opened.
            if (amount <= 0.00M)
            {
                RaisePaymentCancelledEvent("Please enter an amount greater than zero.");
                return;
            }
            if (Start(Request.Payment, amount))
            {
                // The last argument is false here and true in RequestToken.
                _communicator.SendTxnRecord(amount, merchantReference, accountId, refund, cardholderNotPresent, false);
            }
        }

        /// <summary>
        /// A token is a zero-value, register-only transaction; its outcome comes back through the
        /// token events.
        /// </summary>
        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            AddLog("RequestToken " + merchantReference);
            if (Start(Request.Token, 0))
            {
                _communicator.SendTxnRecord(0.00M, merchantReference, accountId, false, customerNotPresent, true);
            }
        }

        /// <summary>
        /// Asks the terminal to cancel; the outcome arrives as the cancelled (or final) response.
        /// </summary>
        public override void CancelPayment()
        {
            AddLog("CancelPayment");
            // Finish is not called here, so the request stays open and the timer keeps running
            // until the terminal answers or the timeout fires.
            if (_communicator != null && _request != Request.None)
            {
                _communicator.ContinueTxn(OciusContinueActionIDs.CancelTransaction, "");
            }
        }

        #endregion

        #region Communicator Events

        private void _communicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            AddLog("Txn message: " + e.StatusCode.ToString() + " " + e.StatusDescription);
            TRecordResponse r = e.TRecord;
            switch (e.StatusCode)
            {
                case StatusCodes.ConfirmAuthCode:
                    // Nobody is at a screen to look at the checks, so the authorisation is
                    // confirmed and the terminal sends the final result.
                    _communicator.ContinueTxn(OciusContinueActionIDs.ConfirmAuthCode, "");
                    // Returns without Finish, so the same request stays open for the final result.
                    return;
                case StatusCodes.LoginSuccess:
                case StatusCodes.LogoutSuccess:
                case StatusCodes.PedUserAlreadyLoggedIn:
                    // Finish runs whatever request was open; a notification follows only when it
                    // was a login or logout, and for other kinds no event is raised.
                    Request done = Finish();
                    if (done == Request.Login || done == Request.Logout)
                    {
                        DisplayMessageToUser(e.StatusDescription);
                    }
                    return;
                case StatusCodes.SuccesfullPayment:
                    // A token request ends with OnTokenGenerated; a payment, or no open request at
                    // all, ends with OnPaymentProcessed.
                    if (Finish() == Request.Token)
                    {
                        if (OnTokenGenerated != null)
                            OnTokenGenerated(this, new TokenGeneratedEventArgs(this, r.PAN, r.ExpiryDate, r.IssueNo, r.StartDate, TranDate(r), r.MerchantNumber, r.TerminalID, r.SchemeName, ToDecimal(r.FloorLimit, 0), r.EFTSeqNumber, r.AuthCode, r.CustomerVerificationMethod, r.CaptureMethod, r.TokenID));
                    }
                    else if (OnPaymentProcessed != null)
                    {
                        // A missing or unparsable total falls back to the requested amount, and
                        // cashback and gratuity fall back to zero.
                        OnPaymentProcessed(this, new PaymentProcessedEventArgs(this, ToDecimal(r.TotalTxnValueProcessed, _amount), ToDecimal(r.CashbackValue, 0), ToDecimal(r.GratuityValue, 0), r.ExpiryDate, r.IssueNo, r.StartDate, TranDate(r), r.MerchantNumber, r.TerminalID, r.SchemeName, ToDecimal(r.FloorLimit, 0), r.EFTSeqNumber, r.AuthCode, r.CustomerVerificationMethod, r.CaptureMethod));
                    }
                    return;
                case StatusCodes.UnsuccesfullPayment:
                    // Unlisted negative results come without a record, only a description. The
                    // terminal's negative codes are the OciusTransactionResult values.
                    OciusTransactionResult result = r != null && (int)r.Result < 0 ? (OciusTransactionResult)(int)r.Result : OciusTransactionResult.Declined;
                    // When CustomerVerificationMethod holds data, it is used as the reason;
                    // otherwise the status description is used.
                    string reason = r != null && Utility.ContainsData(r.CustomerVerificationMethod) ? r.CustomerVerificationMethod.Trim() : e.StatusDescription;
                    if (r == null)
                        r = new TRecordResponse();
                    Request refused = Finish();
                    if (refused == Request.Login || refused == Request.Logout)
                        DisplayMessageToUser(reason);
                    else if (refused == Request.Token)
                    {
                        if (OnTokenRefused != null)
                            OnTokenRefused(this, new TokenRefusedEventArgs(this, result, r.PAN, r.ExpiryDate, r.IssueNo, r.StartDate, TranDate(r), r.MerchantNumber, r.TerminalID, r.SchemeName, ToDecimal(r.FloorLimit, 0), r.EFTSeqNumber, r.AuthCode, r.CustomerVerificationMethod, r.CaptureMethod, reason));
                    }
                    else if (OnPaymentRefused != null)
                    {
                        OnPaymentRefused(this, new PaymentRefusedEventArgs(this, result, ToDecimal(r.TotalTxnValueProcessed, _amount), ToDecimal(r.CashbackValue, 0), ToDecimal(r.GratuityValue, 0), r.ExpiryDate, r.IssueNo, r.StartDate, TranDate(r), r.MerchantNumber, r.TerminalID, r.SchemeName, ToDecimal(r.FloorLimit, 0), r.EFTSeqNumber, r.AuthCode, r.CustomerVerificationMethod, r.CaptureMethod, reason));
                    }
                    return;
                case StatusCodes.TransactionCancelled:
                case StatusCodes.TimeoutWaitingForCard:
                    // Reported as a payment cancellation whatever kind of request was open, even
                    // when none was.
                    Finish();
                    RaisePaymentCancelledEvent(e.StatusDescription);
                    return;
                default:
                    // Not logged in, EFT not configured, service not allowed, card scheme not
                    // recognised and the like end the request.
                    Request failed = Finish();
                    if (failed == Request.Login || failed == Request.Logout)
                        DisplayMessageToUser(e.StatusDescription);
                    else
                        RaisePaymentErrorEvent(e.StatusDescription);
                    return;
            }
        }

        private void _communicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
        {
            Request failed = Finish();
            string message = "Ocius communication error: " + e.Message;
            // Payments and tokens also get an error event, while the user is notified in every
            // case.
            if (failed == Request.Payment || failed == Request.Token)
                RaisePaymentErrorEvent(message);
            DisplayMessageToUser(message);
        }

        private void _timeoutTimer_Elapsed(object state)
        {
            Request failed = Finish();
            // If an answer already ran Finish before this posted tick was handled, the tick does
            // nothing.
            if (failed == Request.None)
                return;
            // Closing the transaction connection drops the unanswered request.
            _communicator.TxnSocketDisconnect();
            // Timeout is in seconds, matching the conversion to milliseconds in Start.
            string message = string.Format("Ocius did not answer within {0} seconds", this.Timeout);
            if (failed == Request.Payment || failed == Request.Token)
                RaisePaymentErrorEvent(message);
            DisplayMessageToUser(message);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// One request at a time: a second one while another is open is refused with an error.
        /// </summary>
        private bool Start(Request request, decimal amount)
        {
            string message = null;
            lock (_lock)
            {
                // Any refusal is only recorded under the lock and reported after it is released,
                // so event handlers never run while it is held.
                if (_communicator == null)
                    message = "Ocius not initialized. Check custom client settings";
                else if (_request != Request.None)
                    message = "There is a transaction already in progress. Please wait.";
                else
                {
                    // The connection of the previous request is closed here rather than when its
                    // answer arrives, because the communicator keeps reading on it after raising
                    // the answer.
                    _communicator.TxnSocketDisconnect();
                    _request = request;
                    _amount = amount;
                    // One-shot timer: for example, a Timeout of 60 arms it for 60000 ms with no
                    // repeat.
                    _timeoutTimer.Change(this.Timeout * 1000, System.Threading.Timeout.Infinite);
                }
            }
            if (message == null)
                return true;
            if (request == Request.Login || request == Request.Logout)
                DisplayMessageToUser(message);
            else
                RaisePaymentErrorEvent(message);
            return false;
        }

        /// <summary>
        /// Ends the open request and returns what it was.
        /// </summary>
        private Request Finish()
        {
            Request request;
            lock (_lock)
            {
                request = _request;
                _request = Request.None;
                // Disarming here means a request that has ended is not timed out later.
                _timeoutTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            }
            return request;
        }

        private void OnDriverThread(Action handler)
        {
            if (_context == null)
                handler();
            else
                _context.Post(_ => handler(), null);
        }

        private static DateTime TranDate(TRecordResponse r)
        {
            // MinValue means the record carried no date, so the current local time is used.
            return r.TxnDateTime == DateTime.MinValue ? DateTime.Now : r.TxnDateTime;
        }

        private static decimal ToDecimal(string value, decimal fallback)
        {
            decimal result;
            // Parsed with the invariant culture, so "12.50" reads as 12.50 on any machine; null,
            // empty or other text gives the fallback.
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("Ocius", message));
            }
            // Logged after notifying, so every user message also appears in the log file.
            AddLog(message);
        }

        private void RaisePaymentErrorEvent(string message)
        {
            AddLog(">> Payment Error: " + message);
            if (OnPaymentError != null)
            {
                OnPaymentError(this, new PaymentErrorEventArgs(this, message));
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            AddLog(">> Payment Cancelled: " + message);
            if (OnPaymentCancelled != null)
            {
                OnPaymentCancelled(this, new PaymentCancelledEventArgs(this, message));
            }
        }

        public void AddLog(string message)
        {
            try
            {
                // Failures to write the log are swallowed so logging never interrupts a request or
                // its events.
                Utility.AddToLogFile(this.Logfile, DateTime.Now.ToString() + " >> " + message);
            }
            catch
            {
            }
        }

        #endregion
    }
}
