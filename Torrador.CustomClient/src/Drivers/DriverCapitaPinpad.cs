/*
 * Drives a card pinpad through an asynchronous web service. A payment or card-reference request
 * claims the single pending slot, arms a status-poll timer and hands the call to the service. Its
 * completion handler frees the slot, stops polling and turns the result into processed, refused,
 * cancelled, error, token or save events. Status polls use a second proxy and are posted through
 * the synchronization context captured at initialisation; each change of status is raised as
 * progress. DeviceInitialize must run before any request, and saved transaction XML can later be
 * reprinted on the parent receipt printer.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Torrador.CustomClient.CapitaPinpadServiceClient;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Capita pinpad: payments and card references go through the SmartGateway web service at
    /// SmartGatewayServiceUrl, which drives the pinpad through the smart client at
    /// SmartClientAddress:SmartClientPort (the smart client prints the receipts). While a
    /// request runs the pinpad status is polled and reported as progress. Timeout is in minutes.
    /// </summary>
    public class DriverCapitaPinpad : CapitaPinpad, IDriver, ISupportsNotifyMessage
    {
        /// <summary>
        /// Delay in milliseconds between a status answer and the next poll, and between the start
        /// of a request and the first poll. It also sets the status proxy's timeout: 1000 × 5 =
        /// 5000 ms.
        /// </summary>
        private const int STATUS_POLL_MS = 1000;

        /// <summary>
        /// State of the one open request, passed to the service as the async user state.
        /// CancelAsync is given this same object to identify which call to abandon.
        /// </summary>
        private class PendingRequest
        {
            public string MerchantReference;
            public decimal Amount;
            public bool Refund;
        }

        /// <summary>
        /// Proxy for payment and reference calls. It stays null until DeviceInitialize, and Start
        /// refuses requests while it is null.
        /// </summary>
        private SmartGatewayService _service;
        /// <summary>
        /// Second proxy, used only for status polls, with a short timeout of its own, so a poll
        /// never waits as long as a payment call.
        /// </summary>
        private SmartGatewayService _statusService;
        /// <summary>
        /// One-shot timer: it is always armed with an Infinite period, so it fires once per Change
        /// call.
        /// </summary>
        private Timer _statusTimer;
        /// <summary>
        /// Context captured on the initialising thread. When that thread has none, a plain
        /// SynchronizationContext is used, whose Post runs the callback on the thread pool.
        /// </summary>
        private SynchronizationContext _context;
        /// <summary>
        /// Non-null while a request is open. It is set and cleared with Interlocked operations, so
        /// only one request can hold it at a time.
        /// </summary>
        private PendingRequest _pending;
        /// <summary>
        /// Last status code reported as progress. Start resets it to 0, so a first poll that
        /// answers with code 0 raises no progress event.
        /// </summary>
        private int _lastStatus;
        /// <summary>
        /// Parent receipt printer, or null when there is no device collection or the parent device
        /// is not a ReceiptPrinter.
        /// </summary>
        private ReceiptPrinter _printer;

        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event SavePaymentDataHandler OnSavePaymentData;
        public override event PaymentProgressHandler OnPaymentProgress;
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        public void DeviceInitialize()
        {
            _service = new SmartGatewayService(this.SmartGatewayServiceUrl);
            // Timeout is in minutes and the proxy needs milliseconds, so a Timeout of 3 gives
            // 180000 ms.
            _service.Timeout = this.Timeout * 60000;
            _service.CardPaymentCompleted += new CardPaymentCompletedEventHandler(_service_CardPaymentCompleted);
            _service.ReferenceCardCompleted += new ReferenceCardCompletedEventHandler(_service_ReferenceCardCompleted);
            _statusService = new SmartGatewayService(this.SmartGatewayServiceUrl);
            _statusService.Timeout = STATUS_POLL_MS * 5;
            _statusService.StatusCheckCompleted += new StatusCheckCompletedEventHandler(_statusService_StatusCheckCompleted);
            // Created stopped, with both times Infinite; Start arms it for each request.
            _statusTimer = new Timer(_statusTimer_Tick, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _printer = this.DeviceCollection == null ? null : this.DeviceCollection.GetDeviceById(this.ParentDeviceId) as ReceiptPrinter;
        }

        public void DeviceTerminate()
        {
            // Polling is stopped before the proxies are disposed. Each member is null-checked
            // because DeviceInitialize may never have run.
            if (_statusTimer != null)
                _statusTimer.Dispose();
            if (_service != null)
                _service.Dispose();
            if (_statusService != null)
                _statusService.Dispose();
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Capita Pinpad {0}:{1}", this.SmartClientAddress, this.SmartClientPort);
        }

        public override string GetDeviceDescription()
        {
            return this.SmartGatewayServiceUrl;
        }

        #endregion

        #region ISupportsPayment Members

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // No optional flags, an empty account id and any card type.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, PinpadCardType.Any);
        }

        /// <summary>
        /// Only the card-holder-not-present flag and the account id are passed to the gateway.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            AddLog(string.Format("RequestPayment {0} {1} refund={2}", merchantReference, amount, refund));
            PendingRequest request = new PendingRequest() { MerchantReference = merchantReference, Amount = amount, Refund = refund };
            // When Start refuses, it has already raised the cancelled event itself, so there is
            // nothing more to do here.
            if (!Start(request))
                return;
            // The gateway gets the absolute amount and the direction goes in the refund flag:
            // −12.50 with refund=true sends 12.50. A null accountId is sent as "". The request is
            // the user state that CancelPayment later matches.
            _service.CardPaymentAsync(this.SmartClientAddress, this.SmartClientPort, merchantReference, Math.Abs(amount), refund, cardholderNotPresent, accountId ?? "", request);
        }

        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            AddLog("RequestToken " + merchantReference);
            PendingRequest request = new PendingRequest() { MerchantReference = merchantReference };
            if (!Start(request))
                return;
            // Token requests carry no amount; the same request object is the user state.
            _service.ReferenceCardAsync(this.SmartClientAddress, this.SmartClientPort, merchantReference, customerNotPresent, accountId ?? "", request);
        }

        /// <summary>
        /// Abandons the open call; its completion then reports the cancellation.
        /// </summary>
        public override void CancelPayment()
        {
            AddLog("CancelPayment");
            // _pending is read once into a local, because the completion handler can clear it at
            // any moment.
            PendingRequest request = _pending;
            if (request != null)
                _service.CancelAsync(request);
        }

        /// <summary>
        /// Reprints the customer receipt of a transaction saved earlier through OnSavePaymentData.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            AddLog("RequestPrintPaymentData");
            TransactionResult result;
            try
            {
                using (StringReader reader = new StringReader(content))
                {
                    // Reads the XML that Serialize wrote for OnSavePaymentData. Any parse failure
                    // is reported to the user rather than thrown.
                    result = (TransactionResult)new XmlSerializer(typeof(TransactionResult)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error reading transaction object:" + ex.Message);
                return;
            }
            if (!Utility.ContainsData(result.CustomerReceipt))
            {
                DisplayMessageToUser("The transaction has no receipt to print.");
                return;
            }
            if (_printer == null)
            {
                DisplayMessageToUser("Receipt could not be printed because no printer is available.");
                return;
            }
            // One blank line before the receipt and four after it.
            _printer.PrintText(Environment.NewLine + result.CustomerReceipt + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine);
        }

        #endregion

        #region Service Events

        private void _service_CardPaymentCompleted(object sender, CardPaymentCompletedEventArgs e)
        {
            // Finish runs first, so polling stops and the slot is free before any event is raised;
            // a handler may start the next request straight away.
            PendingRequest request = Finish();
            if (e.Cancelled)
            {
                RaisePaymentCancelledEvent("Cancelled");
                return;
            }
            if (e.Error != null)
            {
                RaisePaymentErrorEvent("Capita SmartGateway error: " + e.Error.Message);
                return;
            }

            TransactionResult r = e.Result;
            TxnResponseCodes code = (TxnResponseCodes)r.ResponseCode;
            AddLog(string.Format("CardPayment {0}: {1} {2}", request.MerchantReference, code, r.ResponseDescription));
            // A timeout waiting for the card counts as a cancellation, not a refusal.
            if (code == TxnResponseCodes.CancelledTxn || code == TxnResponseCodes.TimeoutWaitingForCard)
            {
                RaisePaymentCancelledEvent(Describe(r));
                return;
            }

            DateTime tranDate = TranDate(r);
            bool approved = IsApproved(code);
            if (approved)
            {
                // The amount is the signed value from the request, not one read back from the
                // gateway.
                if (OnPaymentProcessed != null)
                    OnPaymentProcessed(this, new PaymentProcessedEventArgs(this, request.Amount, 0, 0, r.ExpiryDate ?? "", "", "", tranDate, r.MerchantNumber ?? "", r.TerminalId ?? "", r.CardScheme ?? "", 0, "", r.AuthCode ?? "", r.VerificationMethod ?? "", r.CaptureMethod ?? ""));
            }
            else if (OnPaymentRefused != null)
            {
                // Negative gateway codes keep their value in the refusal; any other code becomes
                // Declined (see ToOciusResult).
                OnPaymentRefused(this, new PaymentRefusedEventArgs(this, ToOciusResult(code), request.Amount, 0, 0, r.ExpiryDate ?? "", "", "", tranDate, r.MerchantNumber ?? "", r.TerminalId ?? "", r.CardScheme ?? "", 0, "", r.AuthCode ?? "", r.VerificationMethod ?? "", r.CaptureMethod ?? "", Describe(r)));
            }

            if (OnSavePaymentData != null)
            {
                // Approved and refused results are both saved, as serialized XML that
                // RequestPrintPaymentData can read back. The type is "Refund" or "Purchase", taken
                // from the request.
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, Serialize(r), tranDate, r.TransactionId ?? "", request.MerchantReference, approved, request.Amount, r.AuthCode ?? "", request.Refund ? "Refund" : "Purchase", false, request.MerchantReference, r.TerminalId ?? ""));
            }
        }

        private void _service_ReferenceCardCompleted(object sender, ReferenceCardCompletedEventArgs e)
        {
            // The returned request is not needed here, because token results carry no amount or
            // reference.
            Finish();
            if (e.Cancelled)
            {
                RaisePaymentCancelledEvent("Cancelled");
                return;
            }
            if (e.Error != null)
            {
                RaisePaymentErrorEvent("Capita SmartGateway error: " + e.Error.Message);
                return;
            }

            TransactionResult r = e.Result;
            TxnResponseCodes code = (TxnResponseCodes)r.ResponseCode;
            if (code == TxnResponseCodes.CancelledTxn || code == TxnResponseCodes.TimeoutWaitingForCard)
            {
                RaisePaymentCancelledEvent(Describe(r));
            }
            else if (IsApproved(code) && Utility.ContainsData(r.TokenId))
            {
                // A token is raised only when the result is approved and has a TokenId. An
                // approved result without a TokenId falls through to the refusal branch.
                if (OnTokenGenerated != null)
                    OnTokenGenerated(this, new TokenGeneratedEventArgs(this, r.MaskedPan ?? "", r.ExpiryDate ?? "", "", "", TranDate(r), r.MerchantNumber ?? "", r.TerminalId ?? "", r.CardScheme ?? "", 0, "", r.AuthCode ?? "", r.VerificationMethod ?? "", r.CaptureMethod ?? "", r.TokenId));
            }
            else if (OnTokenRefused != null)
            {
                OnTokenRefused(this, new TokenRefusedEventArgs(this, ToOciusResult(code), r.MaskedPan ?? "", r.ExpiryDate ?? "", "", "", TranDate(r), r.MerchantNumber ?? "", r.TerminalId ?? "", r.CardScheme ?? "", 0, "", r.AuthCode ?? "", r.VerificationMethod ?? "", r.CaptureMethod ?? "", Describe(r)));
            }
        }

        /// <summary>
        /// Runs on a thread-pool timer thread. A tick that fires after the request has finished
        /// posts no poll.
        /// </summary>
        private void _statusTimer_Tick(object state)
        {
            // Started from the thread that initialised the driver, so the answer (and the progress
            // event it raises) comes back on that thread, like the payment's own answer.
            if (_pending != null)
                _context.Post(delegate { _statusService.StatusCheckAsync(this.SmartClientAddress, this.SmartClientPort, null); }, null);
        }

        /// <summary>
        /// Each change of pinpad status is passed on once as progress; failed polls are only
        /// logged, the payment call itself reports real failures.
        /// </summary>
        private void _statusService_StatusCheckCompleted(object sender, StatusCheckCompletedEventArgs e)
        {
            // A cancelled poll, or one that answers after the request has ended, does not re-arm
            // the timer, so polling stops with the request.
            if (e.Cancelled || _pending == null)
                return;
            // One poll at a time: the next is armed when this one has answered.
            _statusTimer.Change(STATUS_POLL_MS, System.Threading.Timeout.Infinite);
            if (e.Error != null)
            {
                AddLog("StatusCheck: " + e.Error.Message);
                return;
            }
            StatusResult status = e.Result;
            // An unchanged status raises no event, so each status is reported once per change.
            if (status.StatusCode == _lastStatus)
                return;
            _lastStatus = status.StatusCode;
            // The enum name of the code is used when the gateway sends no description.
            string message = Utility.ContainsData(status.StatusDescription) ? status.StatusDescription : ((StatusCodes)status.StatusCode).ToString();
            AddLog("Status: " + message);
            if (OnPaymentProgress != null)
                OnPaymentProgress(this, new PaymentProgressEventArgs(this, false, message));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// CompareExchange stores the request only when the slot is empty. A second request that
        /// arrives while one is open sees a non-null value and is cancelled with a message, and the
        /// open request is left untouched.
        /// </summary>
        private bool Start(PendingRequest request)
        {
            string message = null;
            if (_service == null)
                message = "Capita pinpad not initialized. Check custom client settings";
            else if (Interlocked.CompareExchange(ref _pending, request, null) != null)
                message = "There is a transaction already in progress. Please wait.";
            if (message != null)
            {
                RaisePaymentCancelledEvent(message);
                return false;
            }
            _lastStatus = 0;
            // First poll one interval after the call starts; each answer then arms the next one.
            _statusTimer.Change(STATUS_POLL_MS, System.Threading.Timeout.Infinite);
            return true;
        }

        private PendingRequest Finish()
        {
            // The timer is stopped before the slot is cleared; the request that was open is
            // returned.
            _statusTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            return Interlocked.Exchange(ref _pending, null);
        }

        /// <summary>
        /// Completed (0) is the normal end of an approved transaction; Authorised (6) is also
        /// treated as approved when the gateway returns it as the final code.
        /// </summary>
        private static bool IsApproved(TxnResponseCodes code)
        {
            return code == TxnResponseCodes.Completed || code == TxnResponseCodes.Authorised;
        }

        /// <summary>
        /// Negative codes are the terminal's error codes, which match OciusTransactionResult;
        /// any other refusal is a decline.
        /// </summary>
        private static OciusTransactionResult ToOciusResult(TxnResponseCodes code)
        {
            // A code of −5 becomes the OciusTransactionResult with value −5; a code of 0 or above
            // becomes Declined.
            return (int)code < 0 ? (OciusTransactionResult)(int)code : OciusTransactionResult.Declined;
        }

        private static string Describe(TransactionResult r)
        {
            return Utility.ContainsData(r.ResponseDescription) ? r.ResponseDescription : ((TxnResponseCodes)r.ResponseCode).ToString();
        }

        private static DateTime TranDate(TransactionResult r)
        {
            // MinValue means the gateway sent no date, so the local time now is used instead.
            return r.TransactionDateTime == DateTime.MinValue ? DateTime.Now : r.TransactionDateTime;
        }

        private static string Serialize(TransactionResult r)
        {
            using (StringWriter writer = new StringWriter())
            {
                // Uses the same XmlSerializer type as RequestPrintPaymentData, so saved data can
                // be read back.
                new XmlSerializer(typeof(TransactionResult)).Serialize(writer, r);
                return writer.ToString();
            }
        }

        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("CapitaPinpad", message));
            }
            AddLog(message);
        }

        private void RaisePaymentErrorEvent(string message)
        {
            // Logged whether or not anything subscribes to the event.
            AddLog(">> Payment Error: " + message);
            if (OnPaymentError != null)
                OnPaymentError(this, new PaymentErrorEventArgs(this, message));
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            // Also logged when there are no subscribers; Start relies on this method to report
            // refused requests.
            AddLog(">> Payment Cancelled: " + message);
            if (OnPaymentCancelled != null)
                OnPaymentCancelled(this, new PaymentCancelledEventArgs(this, message));
        }

        /// <summary>
        /// Public, so other code can write to this device's log file.
        /// </summary>
        public void AddLog(string message)
        {
            Utility.AddToLogFile(this.Logfile, message);
        }

        #endregion
    }
}
