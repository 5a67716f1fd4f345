/*
 * Drives a pinpad through a gateway client whose calls block until the card has been dealt with.
 * Login parses the credentials from JSON options and keeps them. RequestPayment and RequestToken
 * check that the driver is initialised, logged in and idle, then pass the blocking call to Run.
 * Run executes it on a BackgroundWorker, raises a busy flag, and hands the answer to a handler
 * that raises processed, refused, cancelled, token or save events and prints receipts. _client,
 * _loginInfo and _busy are shared between the request methods and the worker completions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Torrador.CustomClient.Drivers.GlobalPayments;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Global Payments pinpad reached through the XLink gateway at GatewayUrl. The login options
    /// from the back office carry the debit and credit credentials; each request runs on a
    /// BackgroundWorker (the gateway answers only once the card has been dealt with) and receipts
    /// are printed on the parent receipt printer.
    /// </summary>
    public class DriverGlobalPaymentsPinpad : GlobalPaymentsPinpad, IDriver, ISupportsNotifyMessage
    {
        private const string Msg_Printer_Missing = "Receipt could not be printed because no printer is available.";
        private const string Msg_Not_Logged_In = "Pinpad not yet logged in from FOH. Please wait. If error persists, please restart Custom Client and FOH in correct order.";

        /// <summary>
        /// Stays null until DeviceInitialize; ValidatePinpadRequest refuses requests while it is
        /// null.
        /// </summary>
        private GlobalPaymentsServiceClient _client;
        /// <summary>
        /// Credentials from the last successful Login. Logout clears them, and null means requests
        /// are refused as not logged in.
        /// </summary>
        private GlobalPaymentsLoginInfo _loginInfo;
        private ReceiptPrinter _printer;
        /// <summary>
        /// 1 while a gateway call runs, 0 otherwise. Run sets it and the worker completion clears
        /// it.
        /// </summary>
        private int _busy;

        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event SavePaymentDataHandler OnSavePaymentData;
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        public void DeviceInitialize()
        {
            _client = new GlobalPaymentsServiceClient(this.GatewayUrl, this.Logfile, this.Timeout);
            _printer = this.DeviceCollection == null ? null : this.DeviceCollection.GetDeviceById(this.ParentDeviceId) as ReceiptPrinter;
            // A missing printer is only logged here; each receipt that later cannot be printed is
            // reported to the user.
            if (_printer == null)
            {
                AddLog("No receipt printer is configured as parent of the pinpad; receipts will not be printed.");
            }
        }

        public void DeviceTerminate()
        {
        }

        public override string GetDeviceDetails()
        {
            return string.Format("{0}", this.GatewayUrl);
        }

        public override string GetDeviceDescription()
        {
            return this.GatewayUrl;
        }

        #endregion

        #region ISupportsPayment Members

        /// <summary>
        /// The options are the JSON form of GlobalPaymentsLoginInfo; a bad value is shown to the
        /// user and the earlier login is kept.
        /// </summary>
        public override void Login(string userId, string password, string options)
        {
            AddLog("Login " + userId);
            try
            {
                // When deserialization throws, the assignment does not happen, so the earlier
                // _loginInfo stays in use.
                _loginInfo = Utility.Deserialize<GlobalPaymentsLoginInfo>(options);
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Login failed. " + ex.Message);
            }
        }

        public override void Logout()
        {
            AddLog("Logout");
            _loginInfo = null;
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // No optional flags, an empty account id and any card type.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, PinpadCardType.Any);
        }

        /// <summary>
        /// Debit cards use the debit credentials; credit and unspecified cards the credit ones.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            AddLog(string.Format("RequestPayment {0} {1} refund={2}", merchantReference, amount, refund));
            if (!ValidatePinpadRequest())
                return;

            // Only Debit selects the debit credentials; Credit and Any both use the credit ones.
            bool debit = cardType == PinpadCardType.Debit;
            // A debit refund gives "DEBITRETURN" and a credit sale gives "CREDITSALE".
            string transactionType = (debit ? "DEBIT" : "CREDIT") + (refund ? "RETURN" : "SALE");
            // The sign goes into the transaction type, so −12.5 is sent as "12.50" (two decimals,
            // invariant culture).
            decimal operationalAmount = Math.Abs(amount);
            // The credentials are copied to a local so the worker keeps them even if Logout sets
            // _loginInfo to null mid-request.
            GlobalPaymentsLoginInfo login = _loginInfo;
            // The handler gets the original signed amount and the transaction type, which are
            // reported and saved.
            Run(() => _client.CollectPayment(merchantReference, operationalAmount.ToString("0.00", CultureInfo.InvariantCulture), transactionType,
                    debit ? login.DebitWebId : login.CreditWebId, debit ? login.DebitWebTerminalId : login.CreditWebTerminalId, debit ? login.DebitWebAuthKey : login.CreditWebAuthKey,
                    login.RecieptStoreName, login.RecieptAddress, login.RecieptPhone),
                res => HandlePaymentResponse(res, merchantReference, amount, transactionType));
        }

        /// <summary>
        /// Creates a card alias (token) with the credit credentials.
        /// </summary>
        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            AddLog("RequestToken " + merchantReference);
            if (!ValidatePinpadRequest())
                return;

            // Same snapshot of the credentials as in RequestPayment; tokens always use the credit
            // set.
            GlobalPaymentsLoginInfo login = _loginInfo;
            Run(() => _client.RequestToken(login.CreditWebId, login.CreditWebTerminalId, login.CreditWebAuthKey), delegate (GlobalPaymentsServiceClientRes res)
            {
                string cvm = res.CardholderVerification ?? "";
                // A token needs both an approved result and a non-empty Alias. An approved answer
                // without an alias is reported as a refusal.
                if (IsApproved(res) && Utility.ContainsData(res.Alias))
                {
                    if (OnTokenGenerated != null)
                        OnTokenGenerated(this, new TokenGeneratedEventArgs(this, res.MaskedAccount ?? "", res.ExpirationDate ?? "", "", "", TranDate(res), "", res.TerminalId ?? "", res.CardBrand ?? "", 0, "", res.ApprovalCode ?? "", cvm, res.EntryMode ?? "", res.Alias));
                    AddLog(">> Raised Token Generated Event");
                }
                else if (IsCancelled(res))
                {
                    RaisePaymentCancelledEvent(res.ResultMessage ?? "Cancelled");
                }
                else if (OnTokenRefused != null)
                {
                    // The refusal text is "Result: ResultMessage", with missing parts left empty.
                    OnTokenRefused(this, new TokenRefusedEventArgs(this, OciusTransactionResult.Declined, res.MaskedAccount ?? "", res.ExpirationDate ?? "", "", "", TranDate(res), "", res.TerminalId ?? "", res.CardBrand ?? "", 0, "", "", cvm, res.EntryMode ?? "", (res.Result ?? "") + ": " + (res.ResultMessage ?? "")));
                    AddLog(">> Raised Token Refused Event");
                }
            });
        }

        /// <summary>
        /// The gateway gives no way to abort a request, so the user is told to cancel on the pinpad.
        /// </summary>
        public override void CancelPayment()
        {
            DisplayMessageToUser("Press Cancel on the pinpad to cancel the transaction.");
        }

        /// <summary>
        /// Reprints the customer receipt of a response saved earlier through OnSavePaymentData.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            AddLog("RequestPrintPaymentData");
            GlobalPaymentsServiceClientRes res;
            try
            {
                res = Utility.Deserialize<GlobalPaymentsServiceClientRes>(content);
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error reading transaction object:" + ex.Message);
                return;
            }
            // Only the customer receipt is reprinted.
            PrintReceipt(res.CustomerReceipt);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks run in order: initialised, logged in, idle. The first one that fails raises the
        /// cancelled event with its message. The busy flag is only read here; Run is what sets it.
        /// </summary>
        private bool ValidatePinpadRequest()
        {
            string message = null;
            if (_client == null)
                message = "Global Payments pinpad not initialized. Check custom client settings";
            else if (_loginInfo == null)
                message = Msg_Not_Logged_In;
            else if (Thread.VolatileRead(ref _busy) != 0)
                message = "There is a transaction already in progress. Please wait.";
            if (message == null)
                return true;
            RaisePaymentCancelledEvent(message);
            return false;
        }

        /// <summary>
        /// Runs one gateway request on a BackgroundWorker and handles its answer back on the thread
        /// that made the request (the UI thread, which the tray's windows need); a failure of the call
        /// is reported as a payment error.
        /// </summary>
        private void Run(Func<GlobalPaymentsServiceClientRes> request, Action<GlobalPaymentsServiceClientRes> handle)
        {
            Interlocked.Exchange(ref _busy, 1);
            BackgroundWorker worker = new BackgroundWorker();
            // Runs on a thread-pool thread. An exception from the gateway call is captured into
            // the completion's Error rather than thrown here.
            worker.DoWork += delegate (object sender, DoWorkEventArgs e) { e.Result = request(); };
            // BackgroundWorker raises this through the SynchronizationContext that was current
            // when RunWorkerAsync was called.
            worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs e)
            {
                // The flag is cleared before the handler runs, so events it raises can start the
                // next request.
                Interlocked.Exchange(ref _busy, 0);
                try
                {
                    if (e.Error != null)
                        throw e.Error;
                    handle((GlobalPaymentsServiceClientRes)e.Result);
                }
                catch (Exception ex)
                {
                    AddLog(ex.Message + ex.StackTrace);
                    RaisePaymentErrorEvent("Error communicating with the Global Payments gateway: " + ex.Message);
                }
            };
            worker.RunWorkerAsync();
        }

        private void HandlePaymentResponse(GlobalPaymentsServiceClientRes res, string merchantReference, decimal amount, string transactionType)
        {
            DateTime tranDate = TranDate(res);
            string authCode = res.ApprovalCode ?? "";
            string terminalId = res.TerminalId ?? "";
            string cardType = res.CardBrand ?? "";
            bool approved = IsApproved(res);

            // Cancellation is checked before approval and returns early: no receipts are printed
            // and no data is saved.
            if (IsCancelled(res))
            {
                RaisePaymentCancelledEvent(res.ResultMessage ?? "Cancelled");
                return;
            }
            if (approved)
            {
                if (OnPaymentProcessed != null)
                {
                    OnPaymentProcessed(this, new PaymentProcessedEventArgs(this, amount, 0, 0, res.ExpirationDate ?? "", "", "", tranDate, "", terminalId, cardType, 0, "", authCode, res.CardholderVerification ?? "", res.EntryMode ?? ""));
                    AddLog(">> Raised Payment Processed Event");
                }
            }
            else if (OnPaymentRefused != null)
            {
                OnPaymentRefused(this, new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined, amount, 0, 0, res.ExpirationDate ?? "", "", "", tranDate, "", terminalId, cardType, 0, "", authCode, res.CardholderVerification ?? "", res.EntryMode ?? "", (res.Result ?? "") + ": " + (res.ResultMessage ?? "")));
                AddLog(">> Raised Payment Refused Event");
            }

            // Merchant copy first, then customer copy. Receipts print for refusals too; empty
            // receipts are skipped.
            PrintReceipt(res.MerchantReceipt);
            PrintReceipt(res.CustomerReceipt);

            if (OnSavePaymentData != null)
            {
                // The raw JsonData is saved, and RequestPrintPaymentData deserializes it later for
                // a reprint.
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, res.JsonData, tranDate, res.TransactionId ?? "", merchantReference, approved, amount, authCode, transactionType, false, merchantReference, terminalId));
            }
        }

        private static bool IsApproved(GlobalPaymentsServiceClientRes res)
        {
            // Case-insensitive. A null Result is neither approved nor cancelled, so it is handled
            // as a refusal.
            return string.Equals(res.Result, "APPROVED", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsCancelled(GlobalPaymentsServiceClientRes res)
        {
            return string.Equals(res.Result, "CANCELLED", StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime TranDate(GlobalPaymentsServiceClientRes res)
        {
            DateTime date;
            // Expects exactly fourteen digits, year through second. A null or unparseable value
            // gives the local time now.
            return DateTime.TryParseExact(res.TransactionDateTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : DateTime.Now;
        }

        private void PrintReceipt(string receipt)
        {
            if (!Utility.ContainsData(receipt))
                return;
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }
            // One blank line before the receipt and five after it.
            _printer.PrintText(Environment.NewLine + receipt + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine);
        }

        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("GlobalPaymentsPinpad", message));
            }
            AddLog(message);
        }

        private void RaisePaymentErrorEvent(string message)
        {
            // Unlike DisplayMessageToUser, nothing is logged when there are no subscribers.
            if (OnPaymentError != null)
            {
                OnPaymentError(this, new PaymentErrorEventArgs(this, message));
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            // Nothing is logged when there are no subscribers, including refusals raised from
            // ValidatePinpadRequest.
            if (OnPaymentCancelled != null)
            {
                OnPaymentCancelled(this, new PaymentCancelledEventArgs(this, message));
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        public void AddLog(string message)
        {
            Utility.AddToLogFile(this.Logfile, message);
        }

        #endregion
    }
}
