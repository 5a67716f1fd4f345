/*
 * Drives a cloud-connected card pinpad through a MonerisCloudClient and turns its results into the
 * device framework's payment, token, void and save-data events, printing receipts on a parent
 * receipt printer. DeviceInitialize must run first: it builds _client, subscribes to its result
 * event and binds _printer, and Login, RequestPayment and ExtraConfigure all read _client. Login
 * stores three receipt header lines and the store credentials, which RequestPayment checks before
 * it dispatches a purchase or an independent refund. RequestToken reuses that path with a fixed
 * amount and sets _currentTransactionIsForToken for the next result. Each routed result is logged,
 * offered to OnSavePaymentData, printed on a background worker and then turned into cancelled,
 * approved, refused, token or void events. GetReceiptString builds the receipt text, using the
 * English or French resource tables that Localized picks.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Plugins;
using Torrador.CustomClient.Drivers.MonerisCloud;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Connection settings such as GatewayUrl, TerminalId, Logfile, PollingInterval,
    /// RequestTimeout, ParentDeviceId and DeviceCollection are not declared here, so they come from
    /// the MonerisCloud base device. DeviceInitialize and SetupReceiptPrinter read them.
    /// </summary>
    public class DriverMonerisCloud : Torrador.Win.DeviceHandling.Devices.MonerisCloud, IDriver, IHasExtraConfig, ISupportsNotifyMessage
    {
        /// <summary>
        /// This message and the two after it are the texts of cancelled events raised by
        /// Client_TransactionFinished_Error when the pinpad reports a cancel key press or a
        /// timeout.
        /// </summary>
        private const string Msg_PinPad_Transaction_Finished_PaymentCancelled = "Payment Cancelled.";
        private const string Msg_PinPad_Transaction_Finished_Timeout = "Payment has timed out. Try again!";
        /// <summary>
        /// Format string whose {0} receives the TxnName of a completed receipt that matched none of
        /// the purchase, refund or correction branches.
        /// </summary>
        private const string Msg_PinPad_Transaction_Finished_InvalidTranCode = "Invalid Transaction Code '{0}' received which is not supported by custom client.";
        /// <summary>
        /// Used both as the cancelled-event text and as a user notice just before
        /// _client.Initialization() is started.
        /// </summary>
        private const string Msg_PinPad_Transaction_Finished_RequiresKeyExchange = "Pinpad requires initialization. It will start now and will take couple of minutes. Do not use Pinpad mean while.";

        /// <summary>
        /// This log line and the next one bracket the dispatch in RequestPayment. The second one is
        /// written only if the client call returned without throwing.
        /// </summary>
        private const string Log_PinPad_Transaction_Request_Recieved = "Pinpad transaction request received";
        private const string Log_PinPad_Transaction_Request_Dispatched = "Pinpad transaction request dispatched";

        /// <summary>
        /// Shown when _client.StoreId or _client.ApiToken is empty. Those two values are set only
        /// at the end of a Login whose receipt header was accepted.
        /// </summary>
        private const string Msg_PinPad_Transaction_Request_NoLogin = "Pinpad auto login has not happened yet. Please make sure login details are configured in database and restart FOH.";
        private const string Msg_PinPad_Transaction_Request_NoPrinter = "No receipt printer found. Cannot perform card payments.";
        private const string Msg_PinPad_PrintPaymentData_Request_NoPrinter = "No receipt printer found.";

        /// <summary>
        /// Prefix for a header that is absent or has fewer than three parts; Login appends the
        /// exception message to it.
        /// </summary>
        private const string Msg_PinPad_Login_Request_ReceiptHeader_Missing = "Error parsing Pinpad receipt header info. Pinpad will not work. ";
        /// <summary>
        /// Shown when all three header parts exist but at least one is empty or whitespace only.
        /// </summary>
        private const string Msg_PinPad_Login_Request_ReceiptHeader_Corrupt = "Some of the information required to print of the Pinpad receipt is missing. Pinpad will not work. ";

        private const string Msg_Printer_Missing = "Receipt could not be printer because no printer is available.";
        /// <summary>
        /// Message of the DriverInitialisationFailure thrown by SetupReceiptPrinter when the parent
        /// device id resolves to no device.
        /// </summary>
        private const string Msg_Printer_Missing_Startup = "No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.";

        /// <summary>
        /// Created only by DeviceInitialize. Until then it is null, so Login and ExtraConfigure
        /// would throw on it, and RequestPayment would turn the resulting exception into a
        /// cancelled event.
        /// </summary>
        MonerisCloudClient _client;
        /// <summary>
        /// Set by SetupReceiptPrinter. RequestPayment and RequestPrintPaymentData refuse to work
        /// while it is null, and the receipt worker reports a missing printer.
        /// </summary>
        ReceiptPrinter _printer;
        /// <summary>
        /// These three header lines head every printed receipt. Login assigns them even when its
        /// later emptiness check rejects the header.
        /// </summary>
        string _merchantName = "";
        string _merchantAddressLine1 = "";
        string _merchantAddressLine2 = "";
        /// <summary>
        /// Set by RequestToken and read and cleared at the start of PinPad_TransactionFinished. As
        /// a single flag it can describe only the one transaction in progress.
        /// </summary>
        bool _currentTransactionIsForToken;

        #region Constructor + Events

        /* Events */
#pragma warning disable 0067
        public event NotifyUserMessageHandler OnNotifyMessage;
#pragma warning disable 0067

        /// <summary>
        /// The device-framework events that PinPad_TransactionFinished and the Raise methods below
        /// fire. Most are raised only when they have a subscriber.
        /// </summary>
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event SavePaymentDataHandler OnSavePaymentData;
        public override event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public override event PaymentVoidProcessedHandler OnPaymentVoidProcessed;

        /// <summary>
        /// Amount charged by RequestToken. It goes to the client as "0.10" after the invariant "F"
        /// formatting in RequestPayment.
        /// </summary>
        private const decimal PurchaseAmount_ForToken = 0.10M;

		public DriverMonerisCloud()
        {
        }

        #endregion

        #region Abstract Method Overrides

        /// <summary>
		/// This method will return a friendly name for this device type
		/// </summary>
		public override string ToFriendlyName()
        {
            return "MonerisCloud";
        }


        /// <summary>
		/// This method will return a string containing the devices details
		/// </summary>
		public override string GetDeviceDetails()
        {
            // string.Format turns a null TerminalId into an empty string, so this never returns
            // null. GetDeviceDescription below returns the same text.
            return string.Format("{0}", TerminalId);
        }

        /// <summary>
		/// This method will return a string containing the description of the device.
		/// For example this would be the port and baud rate.
		/// </summary>
		public override string GetDeviceDescription()
        {
            return string.Format("{0}", TerminalId);
        }

        /// <summary>
		/// This method will initialize the device.
		/// </summary>
		public void DeviceInitialize()
        {
            // Each call replaces the client and copies the current base-device settings into it.
            // Settings changed afterwards reach the pinpad only after another DeviceInitialize.
            _client = new MonerisCloudClient();
            _client.GatewayUrl = GatewayUrl;
            _client.TerminalId = TerminalId;
            _client.LogFile = Logfile;
            _client.PollingInterval = PollingInterval;
            _client.RequestTimeout = RequestTimeout;
            // Results of every request made through the client come back through this handler,
            // including those of Purchase, IndRefund and PurchaseCorrection.
            _client.OnMonerisCloudResult += Client_OnMonerisCloudResult;

            // The client is assigned before this call. If the printer lookup throws, Login can
            // still store credentials, but RequestPayment will cancel every payment because
            // _printer stays null.
            SetupReceiptPrinter();
        }

        public void DeviceTerminate()
        {
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Only results whose originating request was a purchase, a purchase correction or a refund
        /// are processed. Results of any other request type raise no event here.
        /// </summary>
        private void Client_OnMonerisCloudResult(object sender, MonerisCloudResultEventArgs e)
        {
            if (e.Result.Request.TxnType == MonerisCloudTransactionType.Purchase || e.Result.Request.TxnType == MonerisCloudTransactionType.PurchaseCorrection || e.Result.Request.TxnType == MonerisCloudTransactionType.Refund)
            {
                PinPad_TransactionFinished(e.Result);
            }
        }

        /// <summary>
        /// Handles one finished transaction. It logs, saves and prints first, then chooses the
        /// outcome: an errored result goes to Client_TransactionFinished_Error, an incomplete one
        /// becomes a cancelled event, and a completed one is routed by the receipt's TxnName.
        /// </summary>
        private void PinPad_TransactionFinished(MonerisCloudResult result)
        {
            // The flag is copied and cleared before anything else, so every return path below
            // leaves it reset for the next transaction.
            var isTokenTransaction = _currentTransactionIsForToken;
            _currentTransactionIsForToken = false;

            // Logging, saving and printing run before the result is classified. An errored or
            // cancelled result is therefore still logged, saved when it carries a transaction
            // receipt, and passed to the printer worker, which prints nothing when the receipt is
            // null.
            AddLog(result.SerializeObject());
            // RaiseSavePaymentDataEvent can blank TransId and ReceiptId for response code "991".
            // Because it runs before the reads below, orderId and transactionId then come out
            // empty, but only when OnSavePaymentData has a subscriber.
            RaiseSavePaymentDataEvent(result);
            PrintReceipt(result);

            // error
            if (result.HasErrored())
            {
                Client_TransactionFinished_Error(result);
                return;
            }

            // not error
            if (!result.HasCompleted())
            {
                // The result neither errored nor completed, so the caller is released with a
                // generic cancelled event.
                RaisePaymentCancelledEvent("Transaction did not complete. Please Check the display on the Pinpad for error details.");
                return;
            }

            // Transaction Completed
            var isApprovedTran = result.IsTransactionApproved();
            // A receipt without a date and time is dated now.
            var transDate = result.GetTransDateTime() ?? DateTime.Now;
            // A completed result without a receipt falls back to an empty receipt object, so the
            // Optimize calls below yield "" instead of throwing.
            var transactionReceipt = result.TransactionReceipt ?? new MonerisCloudResponseTransactionReceipt();
            // The amount text is parsed with the invariant culture, so "12.50" becomes 12.50 under
            // any locale, and empty text gives 0. Text that is not a number makes
            // Convert.ToDecimal throw a FormatException, which is not caught in this method.
            var amount = !string.IsNullOrEmpty(transactionReceipt.Amount) ? Convert.ToDecimal(transactionReceipt.Amount, System.Globalization.CultureInfo.InvariantCulture) : 0;
            var orderId = Optimize(transactionReceipt.ReceiptId);
            var captureMethod = TransformCaptureMethod(transactionReceipt.SwipeIndicator);
            var transactionId = Optimize(transactionReceipt.TransId);
            var cardName = Optimize(transactionReceipt.CardType);
            var authCode = Optimize(transactionReceipt.AuthCode);
            // GetError supplies the text placed after the response code in refused events and in a
            // declined void.
            var resultMessage = result.GetError();
            var responseCode = Optimize(transactionReceipt.ResponseCode);
            var cardNo = Optimize(transactionReceipt.Pan);
            // True only when AccountType is exactly the string "4". A null AccountType is compared
            // as "".
            var isCrediCard = (transactionReceipt.AccountType ?? "") == "4";

            // Payment + Token
            if (transactionReceipt.TxnName == MonerisCloudTransactionType.Purchase && isTokenTransaction)
            {
                if (isApprovedTran)
                {
                    // An approved token purchase raises two events: the normal payment approval
                    // and a partial token event that carries the order id, transaction id, card
                    // type and credit flag.
                    RaisePaymentApprovedEvent(amount, transDate, _client.TerminalId, cardName, authCode, cardNo, "", "", orderId, "", captureMethod);
                    RaiseTokenGeneratedPartially(orderId, transactionId, cardName, isCrediCard);
                }
                else
                {
                    // A declined token purchase likewise raises both a payment refusal and a token
                    // refusal. Both carry the response code and the GetError text.
                    RaisePaymentRefusedEvent(amount, transDate, _client.TerminalId, cardName, authCode, cardNo, responseCode, resultMessage);
                    RaiseTokenRefusedEvent(transDate, _client.TerminalId, cardName, "", responseCode, captureMethod, resultMessage);
                }
                return;
            }

            // Payment
            if (transactionReceipt.TxnName == MonerisCloudTransactionType.Purchase || transactionReceipt.TxnName == MonerisCloudTransactionType.Refund)
            {
                if (isApprovedTran)
                    RaisePaymentApprovedEvent(amount, transDate, _client.TerminalId, cardName, authCode, cardNo, "", "", orderId, "", captureMethod);
                else
                    RaisePaymentRefusedEvent(amount, transDate, _client.TerminalId, cardName, authCode, cardNo, responseCode, resultMessage);

                return;
            }

            // Payment Void
            if (transactionReceipt.TxnName == MonerisCloudTransactionType.PurchaseCorrection)
            {
                // The void event carries an empty message when approved and the GetError text when
                // declined, together with the receipt and transaction ids.
                var voidMessage = (isApprovedTran ? "" : resultMessage);
                OnPaymentVoidProcessed(this, new PaymentVoidProcessedEventArgs(this, orderId, transactionId, isApprovedTran, voidMessage));
                return;
            }

            // Reached only for a completed receipt whose TxnName matched none of the branches
            // above. The user is notified, but no payment event is raised.
            DisplayMessageToUser(string.Format(Msg_PinPad_Transaction_Finished_InvalidTranCode, transactionReceipt.TxnName));
        }

        /// <summary>
        /// The error checks run in a fixed order: cancel key, then timeout, then initialization
        /// needed, then a generic message. The first match wins, and each path raises exactly one
        /// cancelled event.
        /// </summary>
        private void Client_TransactionFinished_Error(MonerisCloudResult result)
        {
            if (result.CancelKeyPressed())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_PaymentCancelled);
                return;
            }

            if (result.HasTimedout())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_Timeout);
                return;
            }

            if (result.RequiresInitialization())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_RequiresKeyExchange);
                DisplayMessageToUser(Msg_PinPad_Transaction_Finished_RequiresKeyExchange);
                // The cancelled event and the notice go out before initialization starts, so the
                // waiting payment is released before the pinpad becomes busy.
                _client.Initialization();
                return;
            }

            // Every other error becomes a cancelled event whose text TransformErrorMessage picks:
            // a busy-pinpad note or the result's GetError text.
            RaisePaymentCancelledEvent(TransformErrorMessage(result));
        }

        #endregion

        #region Device Commands

        /// <summary>
        /// The options carry the receipt header as three '¬'-separated parts, for example "Cafe¬1
        /// Main St¬Town", which fill _merchantName, _merchantAddressLine1 and
        /// _merchantAddressLine2. Parts after the third are ignored. The credentials are stored
        /// only when all three parts hold non-whitespace text.
        /// </summary>
        public override void Login(string storeId, string appKey, string options)
        {
            try
            {
                if (!ContainsData(options))
                {
                    throw new Exception("Receipt Header not found");
                }

                var receiptHeaders = options.Split('¬');
                if (receiptHeaders.Length < 3)
                {
                    // Too few parts throws with the raw options as the message, so the user notice
                    // shows the header text that was received.
                    throw new Exception(options);
                }

                _merchantName = Convert.ToString(receiptHeaders.GetValue(0));
                _merchantAddressLine1 = Convert.ToString(receiptHeaders.GetValue(1));
                _merchantAddressLine2 = Convert.ToString(receiptHeaders.GetValue(2));
            }
            catch (Exception ex)
            {
                DisplayMessageToUser(Msg_PinPad_Login_Request_ReceiptHeader_Missing + ex.Message);
                return;
            }

            // Whitespace-only parts pass the split check but are rejected here. The header fields
            // keep those values, but the credentials are not stored.
            if (!ContainsData(_merchantName) || !ContainsData(_merchantAddressLine1) || !ContainsData(_merchantAddressLine2))
            {
                DisplayMessageToUser(Msg_PinPad_Login_Request_ReceiptHeader_Corrupt);
                return;
            }

            // These two values act as the logged-in marker that RequestPayment and ExtraConfigure
            // test.
            _client.StoreId = storeId;
            _client.ApiToken = appKey;
        }

        public override void Logout()
        {
        }

        public override void CancelPayment()
        {
        }

        #endregion

        /// <summary>
        /// Forwards with every option false, an empty account id and
        /// RegisterAccountOnFileRequest.NotSet, so all overloads end in the last RequestPayment
        /// below.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, RegisterAccountOnFileRequest.NotSet);
        }

        /// <summary>
        /// The overload taking a card type drops that value and forwards
        /// RegisterAccountOnFileRequest.NotSet.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.NotSet);
        }

        /// <summary>
        /// Checks login and the printer, then sends a Purchase or an IndRefund to the client. The
        /// outcome does not come back from this call; it arrives later through
        /// Client_OnMonerisCloudResult.
        /// </summary>
        public void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            try
            {
                AddLog(Log_PinPad_Transaction_Request_Recieved);

                // The checks run in order, login first and printer second. Each failure raises a
                // cancelled event and shows the same text to the user, and nothing is sent to the
                // pinpad.
                if (string.IsNullOrEmpty(_client.StoreId) || string.IsNullOrEmpty(_client.ApiToken))
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_NoLogin);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoLogin);
                    return;
                }

                if (_printer == null)
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_NoPrinter);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoPrinter);
                    return;
                }

                // The merchant reference becomes the order id. It is echoed back as ReceiptId and
                // then reported as orderId in the approval and void events.
                string orderId = merchantReference;
                // "F" with the invariant culture gives two decimals and a decimal point. For
                // example, 12.5 becomes "12.50" under any culture.
                string purchaseAmount = amount.ToString("F", System.Globalization.CultureInfo.InvariantCulture);
                // The indicator is "M" only for cardholder-not-present requests; otherwise null is
                // passed.
                string ecommIndicator = cardholderNotPresent ? "M" : null;

                // refund == false sends a purchase; true sends an independent refund for the same
                // order id and amount.
                if (refund == false)
                {
                    _client.Purchase(orderId, purchaseAmount, ecommIndicator);
                }
                else
                {
                    _client.IndRefund(orderId, purchaseAmount, ecommIndicator);
                }

                AddLog(Log_PinPad_Transaction_Request_Dispatched);
            }
            catch (Exception ex)
            {
                // Any exception thrown by the client calls, including one caused by a null
                // _client, becomes a cancelled event carrying the exception message. Nothing is
                // rethrown to the caller.
                RaisePaymentCancelledEvent(ex.Message);
            }
        }

        /// <summary>
        /// Obtains a token by running a 0.10 purchase through RequestPayment.
        /// PinPad_TransactionFinished recognises the result through _currentTransactionIsForToken
        /// and raises the token events alongside the payment events.
        /// </summary>
        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            try
            {
                // The flag must be set before dispatch so that the result handler sees it set when
                // the purchase result arrives.
                _currentTransactionIsForToken = true;
                RequestPayment(merchantAccountNumber, merchantReference, PurchaseAmount_ForToken, 0.00M, false, false, false, customerNotPresent, false, false, false, false, false, false, false, "", PinpadCardType.Any);
            }
            catch (Exception ex)
            {
                // Only exceptions that escape RequestPayment reach this point. They clear the flag
                // and surface as a payment error, not a cancellation.
                _currentTransactionIsForToken = false;
                RaisePaymentErrorEvent(ex.Message);
            }
        }

        /// <summary>
        /// Reprints a customer copy from XML in the shape that RaiseSavePaymentDataEvent
        /// serializes, that is, a whole MonerisCloudResult. The copy is marked as a duplicate, and
        /// every failure is reported to the user without raising payment events.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_PinPad_PrintPaymentData_Request_NoPrinter);
                return;
            }

            MonerisCloudResult previousResult = null;

            // deserialize + validate
            try
            {
                if (!ContainsData(content))
                {
                    throw new Exception("content is empty.");
                }

                var serializer = new XmlSerializer(typeof(MonerisCloudResult));
                // With DTDs prohibited and no resolver, the reader rejects any DOCTYPE and fetches
                // no external resource while the content is deserialized.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(new StringReader(content), readerSettings))
                {
                    previousResult = (MonerisCloudResult)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error print the previous PinPad Receipt. Error: " + ex.Message);
                return;
            }

            // A true clerk flag skips the tap no-CVM suppression in GetReceiptString and selects
            // the CopyDuplicate footer in place of CopyCustomer.
            var receiptString = GetReceiptString(previousResult, customerCopy: true, merchantCopy: false, clerkRequestedToPrintReceipt: true, lang: "");
            // An empty string here means the stored result had no transaction receipt.
            if (!ContainsData(receiptString))
            {
                DisplayMessageToUser("Nothing to print.");
                return;
            }

            // print
            _printer.PrintText(receiptString);

        }

        /// <summary>
        /// Sends a PurchaseCorrection for the given order and transaction number. Its result comes
        /// back through Client_OnMonerisCloudResult and is reported by OnPaymentVoidProcessed.
        /// </summary>
        public override void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
        {
            try
            {
                string purchaseAmount = amount.ToString("F", System.Globalization.CultureInfo.InvariantCulture);
                string ecommIndicator = cardholderNotPresent ? "M" : null;

                // Amounts are formatted the same way as in RequestPayment. Exceptions become a
                // payment error event, whereas RequestPayment turns them into a cancellation.
                _client.PurchaseCorrection(orderId, purchaseAmount, ecommIndicator, transactionNumber);

            }
            catch (Exception ex)
            {
                RaisePaymentErrorEvent(ex.Message);
            }
        }

        #region Messages

        /// <summary>
        /// Notifies the user through OnNotifyMessage when it has a subscriber, tagging the message
        /// with the source "MonerisCloud", and passes the message to AddLog in every case.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("MonerisCloud", message));
            }
            AddLog(message);
        }

        private void AddLog(string message)
        {
            // An empty Logfile turns logging off. Any exception while writing, such as a null or
            // invalid path, is swallowed, so logging never interrupts a payment.
            if (Logfile == string.Empty) { return; }

            try
            {
                var f = File.AppendText(Logfile);
                // Each entry gets a local timestamp formatted with the current culture's default
                // DateTime format.
                f.WriteLine(DateTime.Now.ToString() + ": " + message);
                f.Close();
                f.Dispose();
            }
            catch
            {
            }
        }

        #endregion

        #region IHasExtraConfig Members

        /// <summary>
        /// Opens the command dialog on the shared client, but only after Login has stored
        /// credentials. The dialog is modal and is disposed when it closes.
        /// </summary>
        public void ExtraConfigure()
        {
            if (!ContainsData(_client.StoreId) || !ContainsData(_client.ApiToken))
            {
                DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoLogin);
                return;
            }

            using (var frm = new frmMonerisCloudConfiguration())
            {
                frm.Client = _client;
                frm.ShowDialog();
            }
        }

        public string ExtraConfigLabel
        {
            get { return "Commands"; }
        }

        #endregion

        #region Receipt

        /// <summary>
        /// The receipt is built and printed on a BackgroundWorker so the result handler can go on
        /// and raise its events without waiting for the printer.
        /// </summary>
        private void PrintReceipt(MonerisCloudResult result)
        {
            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += ReceiptPrinter_DoWork;
            bgWorker.RunWorkerAsync(result);
        }

        /// <summary>
        /// Runs on a worker thread, so a missing-printer notice raises OnNotifyMessage on that
        /// thread as well.
        /// </summary>
        private void ReceiptPrinter_DoWork(object sender, DoWorkEventArgs e)
        {
            var result = (MonerisCloudResult)e.Argument;
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }

            // The customer copy is built and printed before the merchant copy. Either one is
            // skipped when GetReceiptString returns empty, for example when the customer copy is
            // suppressed.
            var receiptString_Customer = GetReceiptString(result, customerCopy: true, merchantCopy: false, clerkRequestedToPrintReceipt: false, lang: "");
            var receiptString_Merchant = GetReceiptString(result, customerCopy: false, merchantCopy: true, clerkRequestedToPrintReceipt: false, lang: "");
            if (ContainsData(receiptString_Customer))
            {
                _printer.PrintText(receiptString_Customer);
            }
            if (ContainsData(receiptString_Merchant))
            {
                _printer.PrintText(receiptString_Merchant);
            }
        }

        /// <summary>
        /// Builds one receipt as plain text. customerCopy and merchantCopy pick the copy,
        /// clerkRequestedToPrintReceipt marks reprints, and a non-empty lang forces the language.
        /// Nullable flags are compared with == true or == false, so a null flag matches neither
        /// test.
        /// </summary>
        string GetReceiptString(MonerisCloudResult result, bool? customerCopy, bool? merchantCopy, bool? clerkRequestedToPrintReceipt, string lang)
        {
            var receipt = "";
            bool isApprovedTran = result.IsTransactionApproved();

            MonerisCloudResponseTransactionReceipt transactionReceipt = result.TransactionReceipt;
            // A result without a transaction receipt gives an empty string, which every caller
            // treats as nothing to print.
            if (transactionReceipt == null) { return string.Empty; }

            var card = Optimize(transactionReceipt.CardType);
            // A customer copy is suppressed when the swipe indicator is "T" or "H", the TransType
            // is "00" or "01", CvmIndicator is "N" and clerkRequestedToPrintReceipt is exactly
            // false. Reprints pass true, and a null flag does not suppress.
            if (customerCopy == true)
            {
                if (transactionReceipt.SwipeIndicator == "T" || transactionReceipt.SwipeIndicator == "H")
                {
                    if (transactionReceipt.TransType == "00" || transactionReceipt.TransType == "01")
                    {
                        if (transactionReceipt.CvmIndicator == "N" && clerkRequestedToPrintReceipt == false)
                        {
                            return string.Empty;
                        }
                    }
                }
            }

            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;

            // Only card type "P" gets the localized title line before the header.
            if (card == "P")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Title", lang);
            }

            // The header lines come from Login and are empty strings if Login never succeeded.
            receipt += Environment.NewLine + _merchantName;
            receipt += Environment.NewLine + _merchantAddressLine1;
            receipt += Environment.NewLine + _merchantAddressLine2;

            receipt += Environment.NewLine;
            receipt += Environment.NewLine;

            // The "Type" label is followed by a name picked from TransType. Any TransType outside
            // "00", "01", "02", "04" and "11" leaves the label with nothing after it.
            receipt += Localized(transactionReceipt, (merchantCopy == true), "Type", lang);

            if (transactionReceipt.TransType == "00")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Purchase", lang);
            }
            else if (transactionReceipt.TransType == "01")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "PreAuthorization", lang);
            }
            else if (transactionReceipt.TransType == "02")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Capture", lang);
            }
            else if (transactionReceipt.TransType == "04")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Refund", lang);
            }
            else if (transactionReceipt.TransType == "11")
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Void", lang);
            }

            receipt += Environment.NewLine;

            // The account line holds the card name: a localized account type for card type "P", a
            // fixed scheme name for the listed codes, and nothing for any other code.
            var cardLine = Localized(transactionReceipt, (merchantCopy == true), "Account", lang); ;

            if (card == "P")
            {
                if (transactionReceipt.SwipeIndicator == "H")
                {
                    cardLine += Localized(transactionReceipt, (merchantCopy == true), "InteracFlashDefault",lang);
                }
                else if (transactionReceipt.AccountType == "1")
                {
                    cardLine += Localized(transactionReceipt, (merchantCopy == true), "InteracChequing", lang);
                }
                else if (transactionReceipt.AccountType == "2")
                {
                    cardLine += Localized(transactionReceipt, (merchantCopy == true), "InteracSavings", lang);
                }
            }
            else if (card == "V")
            {
                cardLine += "VISA";
            }
            else if (card == "M")
            {
                cardLine += "MASTERCARD";
            }
            else if (card == "AX")
            {
                cardLine += "American Express";
            }
            else if (card == "SE")
            {
                cardLine += "Sears";
            }
            else if (card == "DC")
            {
                cardLine += "Diners";
            }
            else if (card == "NO")
            {
                cardLine += "DISCOVER";
            }
            else if (card == "C1") {
                cardLine += "JCB";
            }

            // Three spaces separate the card name from the amount. The length measured here marks
            // where the amount begins.
            cardLine += "   ";
            var cardLineMetadata = cardLine.Length;
            cardLine += string.Format(Localized(transactionReceipt, (merchantCopy == true), "CurrencySymbolFormat", lang), transactionReceipt.Amount);
            var cardLineEnd = cardLine.Length;


            // Builds a rule of spaces up to the amount's start and then dashes as long as the
            // formatted amount. For example, a 16-character prefix and a 6-character amount give
            // 16 spaces and 6 dashes. It is printed above and below the card line so that only the
            // amount is boxed.
            var cardLineMetadataString = new string(' ', cardLineMetadata) + new string('-', cardLineEnd - cardLineMetadata);
            receipt += cardLineMetadataString;
            receipt += Environment.NewLine + cardLine;
            receipt += Environment.NewLine + cardLineMetadataString;
            // The application label line is added only for card type "P" with a non-empty
            // AppLabel.
            if (card == "P" && ContainsData(transactionReceipt.AppLabel))
            {
                receipt += Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CardType", lang) + transactionReceipt.AppLabel;
            }

            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            // The PAN is printed exactly as the receipt returns it.
            receipt += Localized(transactionReceipt, (merchantCopy == true), "CardNumber", lang) + transactionReceipt.Pan;

            receipt += Environment.NewLine;
            // A missing transaction time falls back to now, printed with a two-digit year and a
            // 24-hour clock.
            var transactionDate = transactionReceipt.GetTransDateTime() ?? DateTime.Now;
            receipt += Localized(transactionReceipt, (merchantCopy == true), "DateTime", lang) + transactionDate.ToString("yy/MM/dd HH:mm:ss");

            receipt += Environment.NewLine;
            receipt += Localized(transactionReceipt, (merchantCopy == true), "RefNumber", lang);
            // The reference number is suffixed with the swipe indicator, except that "Q" prints a
            // "C" suffix.
            if (transactionReceipt.SwipeIndicator == "Q")
            {
                receipt += transactionReceipt.ReferenceNumber + "C";
            }
            else
            {
                receipt += transactionReceipt.ReferenceNumber + transactionReceipt.SwipeIndicator;
            }

            // The authorization code line appears only for approved transactions.
            if (isApprovedTran)
                receipt += Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "AuthCode", lang) + transactionReceipt.AuthCode;

            receipt += Environment.NewLine;
            // Only one name line is printed: AppPreferredName if present, otherwise AppLabel,
            // otherwise CardName.
            if (ContainsData(transactionReceipt.AppPreferredName))
            {
                receipt += Environment.NewLine + transactionReceipt.AppPreferredName;
            }
            else if (ContainsData(transactionReceipt.AppLabel))
            {
                receipt += Environment.NewLine + transactionReceipt.AppLabel;
            }
            else if (ContainsData(transactionReceipt.CardName))
            {
                receipt += Environment.NewLine + transactionReceipt.CardName;
            }

            if (ContainsData(transactionReceipt.Aid))
            {
                receipt += Environment.NewLine + transactionReceipt.Aid;
            }

            // TvrArqc is printed unless it equals the ten-zero string, and TSI is then appended on
            // the same line as whatever came before it.
            if (ContainsData(transactionReceipt.TvrArqc) && transactionReceipt.TvrArqc != "0000000000")
            {
                receipt += Environment.NewLine + transactionReceipt.TvrArqc;
            }

            if (ContainsData(transactionReceipt.Tsi))
            {
                receipt += " " + transactionReceipt.Tsi;
            }

            // Both TC ACC lines need an approved result and are printed only when TvrTcacc differs
            // from TvrArqc.
            if (ContainsData(transactionReceipt.TvrTcacc) & isApprovedTran)
            {
                if (transactionReceipt.TvrTcacc != transactionReceipt.TvrArqc)
                {
                    receipt += Environment.NewLine + "TC ACC TVR " + transactionReceipt.TvrTcacc;
                }
            }

            if (ContainsData(transactionReceipt.Tcacc) & isApprovedTran)
            {
                if (transactionReceipt.TvrTcacc != transactionReceipt.TvrArqc)
                {
                    receipt += Environment.NewLine + "TC ACC " + transactionReceipt.Tcacc;
                }
            }

            // Response codes "990" and "991", or the EMV card-removed error code, add a localized
            // explanation after a blank line.
            if (transactionReceipt.ResponseCode == "990")
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "Declined990", lang);
            }
            else if (transactionReceipt.ResponseCode == "991" ||
                transactionReceipt.ErrorCodeEnum == MonerisCloudResponseTransactionErrorCode.EmvCardRemoved)
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CardRemoved991", lang);
            }

            // int.TryParse leaves 0 when the response code is null or not numeric. That is why the
            // approval tests below also require ContainsData on the raw code.
            var responseCode = 0;
            int.TryParse(transactionReceipt.ResponseCode, out responseCode);

            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;

            // The FF/DT line goes only on merchant copies and only when FormFactor is present and
            // not "00".
            if (ContainsData(transactionReceipt.FormFactor) && transactionReceipt.FormFactor != "00" & merchantCopy == true)
            {
                receipt += "FF/DT " + transactionReceipt.FormFactor + Environment.NewLine + Environment.NewLine;
            }

            // Codes "990" and "991" are blanked here so they are not printed after the slash,
            // because they already have their own message above.
            var responseToEvaluate = (transactionReceipt.ResponseCode ?? "");
            if (responseToEvaluate == "991" || responseToEvaluate == "990")
            {
                responseToEvaluate = "";
            }

            // The status line is chosen in order: cancel key, then timeout, then the ISO/response
            // summary followed by an approval text.
            if (result.CancelKeyPressed())
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Cancelled", lang);
            }
            else if (result.HasTimedout())
            {
                receipt += Localized(transactionReceipt, (merchantCopy == true), "Timeout", lang);
            }
            else
            {
                // ISO text "null" is treated as missing. The line is ISO + IsoResponseCode + "/" +
                // response + two spaces, with null parts concatenated as empty, so ISO "01", no
                // IsoResponseCode and response "027" print "01/027  ".
                if (!(transactionReceipt.ISO == null || transactionReceipt.ISO == "null") ||
                    transactionReceipt.IsoResponseCode != null ||
                    responseToEvaluate != "")
                {
                    receipt += transactionReceipt.ISO + transactionReceipt.IsoResponseCode + "/" + responseToEvaluate + "  ";
                }
                // Outside card type "P", codes 0 to 49 read as approved and 990 or 991 as not
                // completed, and everything else reads as not approved. For "P", an ISO in
                // Iso_NotApproved reads as not approved, and any other non-approved code reads as
                // not completed.
                if (card != "P")
                {
                    if (ContainsData(transactionReceipt.ResponseCode) && responseCode >= 0 && responseCode <= 49)
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "ApprovedThankYou", lang);
                    }
                    else if (ContainsData(transactionReceipt.ResponseCode) && (responseCode == 990 || responseCode == 991))
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "NotCompleted", lang);
                    }
                    else
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "NotApproved", lang);
                    }
                }
                else
                {
                    if (ContainsData(transactionReceipt.ResponseCode) && responseCode >= 0 && responseCode <= 49)
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "ApprovedThankYou", lang);
                    }
                    else if (TerminalExtensions.Iso_NotApproved.Contains(transactionReceipt.ISO))
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "NotApproved", lang);
                    }
                    else
                    {
                        receipt += Localized(transactionReceipt, (merchantCopy == true), "NotCompleted", lang);
                    }
                }
            }

            // The swipe indicator adds a chip note: "Q" only on merchant copies, and "F" or "G" on
            // both copies. The tap indicators "T" and "H" may add the no-signature note instead.
            if (transactionReceipt.SwipeIndicator == "Q")
            {
                if (merchantCopy == true)
                {
                    receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "ChipMalfunction", lang);
                }
            }
            else if (transactionReceipt.SwipeIndicator == "F")
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "ChipSwiped", lang);
            }
            else if (transactionReceipt.SwipeIndicator == "G")
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "ChipKeyed", lang);
            }
            else if (transactionReceipt.SwipeIndicator == "T")
            {
                // Tap "T" shows no-signature for an approved purchase or pre-authorization outside
                // card type "P" when CvmIndicator is empty or "N". Tap "H" below requires
                // CvmIndicator to be exactly "N".
                if ((isApprovedTran && card != "P" &&

                    (transactionReceipt.TransType == "00" || transactionReceipt.TransType == "01"))
                    && (!ContainsData(transactionReceipt.CvmIndicator) || transactionReceipt.CvmIndicator == "N"))
                {
                    receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "NoSignatureRequired", lang);
                }
            }
            else if (transactionReceipt.SwipeIndicator == "H")
            {
                if (isApprovedTran && card != "P")
                {
                    if (transactionReceipt.TransType == "00" || transactionReceipt.TransType == "01")
                    {
                        if (transactionReceipt.CvmIndicator == "N")
                        {
                            receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "NoSignatureRequired", lang);
                        }
                    }
                }
            }

            // The PIN-verified note is printed only on approved merchant copies with CvmIndicator
            // "P" or "B".
            if ((transactionReceipt.CvmIndicator == "P" || transactionReceipt.CvmIndicator == "B") & isApprovedTran & merchantCopy == true)
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "VerifiedByPin", lang);
            }

            // The signature block applies only to approved transactions outside card type "P".
            // Purchases and pre-authorizations put it on the merchant copy unless the result is a
            // "T" tap with an empty or "N" CVM. Refunds and voids use the scheme: "V" on the
            // merchant copy, "NO" on the customer copy, none for "M", and any other card on the
            // merchant copy.
            if (isApprovedTran && card != "P")
            {
                if (transactionReceipt.CvmIndicator == "S" || transactionReceipt.CvmIndicator == "B" || !ContainsData(transactionReceipt.CvmIndicator)
                    || transactionReceipt.SwipeIndicator == "F" || transactionReceipt.SwipeIndicator == "G" || transactionReceipt.SwipeIndicator == "S" || transactionReceipt.SwipeIndicator == "M" || transactionReceipt.TransType == "04" || transactionReceipt.TransType == "11")
                {
                    if (transactionReceipt.TransType == "00" || transactionReceipt.TransType == "01")
                    {
                        if (!(transactionReceipt.SwipeIndicator == "T") || (ContainsData(transactionReceipt.CvmIndicator) && !(transactionReceipt.CvmIndicator == "N")))
                        {
                            if (merchantCopy == true)
                            {
                                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "Signature", lang) + Environment.NewLine + "_____________________________________";
                                receipt += Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CardHolderMessage", lang);
                            }
                        }
                    }
                    else if (transactionReceipt.TransType == "04" || transactionReceipt.TransType == "11")
                    {
                        if (card == "V")
                        {
                            if (merchantCopy == true)
                            {
                                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                        else if (card == "NO")
                        {
                            if (customerCopy == true)
                            {
                                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                        else if (card != "M")
                        {
                            if (merchantCopy == true)
                            {
                                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                    }
                }
            }

            // Customer copies outside card type "P" end with the two retention lines.
            if (customerCopy == true)
            {
                if (card != "P")
                {
                    receipt += Environment.NewLine;
                    receipt += Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "RetentionMessageLine1", lang);
                    receipt += Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "RetentionMessageLine2", lang);
                }
            }

            // The footer names the copy. The merchant copy wins when both flags are true, and a
            // customer copy reads as a duplicate when the clerk requested it.
            if (merchantCopy == true)
            {
                receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CopyMerchant", lang);
            }
            else if (customerCopy == true)
            {
                if (clerkRequestedToPrintReceipt == true)
                {
                    receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CopyDuplicate", lang);
                }
                else
                {
                    receipt += Environment.NewLine + Environment.NewLine + Localized(transactionReceipt, (merchantCopy == true), "CopyCustomer", lang);
                }
            }

            // Eight trailing line breaks pad the end of the printed receipt.
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;
            receipt += Environment.NewLine;

            return receipt;
        }
        #endregion

        #region - Private -  verifications

        /// <summary>
        /// Picks the resource table for a key. A non-empty overrideLang is upper-cased and wins.
        /// Otherwise a customer copy with LanguageCode 4 or 5 uses French. Merchant copies and
        /// unknown languages always read MonerisCloudCAN, so "french" reaches MonerisCloudFR only
        /// for customer copies.
        /// </summary>
        private string Localized(MonerisCloudResponseTransactionReceipt receipt, bool merchantCopy, string key, string overrideLang)
        {
            var receiptLang = "ENGLISH";
            if (ContainsData(overrideLang))
            {
                receiptLang = overrideLang.ToUpper();
            }
            else if (!merchantCopy)
            {
                switch (receipt.LanguageCode)
                {
                    case 4:
                    case 5:
                        receiptLang = "FRENCH";
                        break;
                }
            }

            if (merchantCopy || receiptLang == "ENGLISH")
                return MonerisCloudCAN.ResourceManager.GetString(key);
            else if (receiptLang == "FRENCH")
                return MonerisCloudFR.ResourceManager.GetString(key);
            else
                return MonerisCloudCAN.ResourceManager.GetString(key);
        }

        /// <summary>
        /// Returns false for null, empty or whitespace-only text.
        /// </summary>
        private bool ContainsData(string data)
        {
            return !string.IsNullOrEmpty(data) && data.Trim().Length > 0;
        }

        /// <summary>
        /// Returns trimmed text, or "" for null or whitespace-only input, so the event arguments
        /// built from it are never null.
        /// </summary>
        private string Optimize(string data)
        {
            if (!ContainsData(data)) { return ""; }
            return data.Trim();
        }
        #endregion

        #region - Events Fire -

        /// <summary>
        /// This method and the cancelled one below log only when a subscriber exists. With no
        /// handler attached, neither the event nor the log entry happens.
        /// </summary>
        private void RaisePaymentErrorEvent(string message)
        {
            if (OnPaymentError != null)
            {
                var e = new PaymentErrorEventArgs(this, message);
                OnPaymentError(this, e);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if (OnPaymentCancelled != null)
            {
                var e = new PaymentCancelledEventArgs(this, message);
                OnPaymentCancelled(this, e);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        private void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode, string cardNo, string expiryDate, string startDate, string merchantNo, string verificationMethod, string captureMethod)
        {
            if (OnPaymentProcessed != null)
            {
                // The event carries the amount, date, terminal id, card type, auth code and
                // capture method; every other field goes in as zero or empty.
                var e = new PaymentProcessedEventArgs(this, amount, 0.00m, 0.00m, "", "", "", tranDate, "", terminalId, cardType, 0.00m, "", authCode, "", captureMethod);
                OnPaymentProcessed(this, e);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        private void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode, string cardNo, string responseCode, string errorMessage)
        {
            if (OnPaymentRefused != null)
            {
                // The refusal is always reported as Declined, with the message built as "code:
                // text", for example "123: Declined".
                var e = new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined,

                    amount, 0.00m, 0.00m, "", "", "", tranDate, "", terminalId, cardType, 0.00m, "", authCode, "", cardType
                    , (responseCode + ": " + errorMessage));
                OnPaymentRefused(this, e);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        private void RaiseTokenRefusedEvent(DateTime tranDate, string terminalId, string cardType, string cardNo, string responseCode, string captureMethod, string errorMessage)
        {
            if (OnTokenRefused != null)
            {
                // A DateTime.MinValue date is replaced by now before the token refusal is raised.
                var e = new TokenRefusedEventArgs(this, OciusTransactionResult.Declined,
                "", "", "", "", tranDate == DateTime.MinValue ? DateTime.Now : tranDate, "", terminalId, cardType, 0.00m, "", "", "", captureMethod, (responseCode + ": " + errorMessage));
                OnTokenRefused(this, e);
                AddLog(">> Raised Token Refused Event");
            }
        }

        private void RaiseTokenGeneratedPartially(string orderId, string tranNo, string cardSchemeName, bool isCreditCard)
        {
            // Raised without a log entry, and only when a handler is attached.
            if (OnTokenGeneratedPartially != null)
            {
                OnTokenGeneratedPartially(this, new TokenGeneratedPartiallyEventArgs(this, orderId, tranNo, cardSchemeName, isCreditCard));
            }
        }

        /// <summary>
        /// Runs only with a subscriber and a TransactionReceipt response. The whole result is
        /// serialized to XML first, so the stored XML keeps the original ids even when a "991"
        /// response later blanks TransId and ReceiptId on the shared receipt object.
        /// </summary>
        private void RaiseSavePaymentDataEvent(MonerisCloudResult result)
        {
            if (OnSavePaymentData != null && result.ResponseType == MonerisCloudResponseType.TransactionReceipt)
            {
                var transactionReceipt = result.TransactionReceipt;

                // serialize result object
                var resultXml = "";
                var serializer = new XmlSerializer(result.GetType());
                using (var sww = new StringWriter())
                {
                    serializer.Serialize(sww, result);
                    resultXml = sww.ToString();
                }

                // extract receipt info
                var transactionDate = transactionReceipt.GetTransDateTime() ?? DateTime.Now;
                decimal? amount = null;
                if (!string.IsNullOrEmpty(transactionReceipt.Amount))
                {
                    // Unlike in PinPad_TransactionFinished, an empty amount is passed as null
                    // here, not as 0.
                    amount = Convert.ToDecimal(transactionReceipt.Amount, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (transactionReceipt.ResponseCode == "991")
                {
                    transactionReceipt.TransId = string.Empty;
                    transactionReceipt.ReceiptId = string.Empty;
                }

                // store transResult
                OnSavePaymentData(this, new SavePaymentDataEventArgs(
                    this,
                    resultXml,
                    transactionDate,
                    transactionReceipt.TransId ?? "",
                    transactionReceipt.ReceiptId ?? "",
                    result.IsTransactionApproved(),
                    amount,
                    transactionReceipt.AuthCode ?? "",
                    transactionReceipt.TransType,
                    false,
                    transactionReceipt.ReceiptId ?? "",
                    _client.TerminalId));
            }
        }
        #endregion

        #region - Validation Methods -

        /// <summary>
        /// Resolves ParentDeviceId in DeviceCollection and requires a ReceiptPrinter. A missing
        /// device or a device of another type throws DriverInitialisationFailure and leaves
        /// _printer unchanged.
        /// </summary>
        private void SetupReceiptPrinter()
        {
            var printerDeviceId = this.ParentDeviceId;
            var currentPrinter = this.DeviceCollection.GetDeviceById(printerDeviceId);
            if (currentPrinter == null)
            {
                throw new DriverInitialisationFailure(Msg_Printer_Missing_Startup);
            }

            var aPrinterDevice = currentPrinter as ReceiptPrinter;
            if (aPrinterDevice == null)
            {
                throw new DriverInitialisationFailure("Invalid Parent device. Must be a printer. Card Payments will be disabled.");
            }

            _printer = aPrinterDevice;
        }

        /// <summary>
        /// Maps the receipt's swipe indicator to the capture-method names used in payment events.
        /// Unlisted codes pass through unchanged, and null stays null.
        /// </summary>
        string TransformCaptureMethod(string method)
        {
            var mappedMethod = "";
            switch (method)
            {
                case "S":
                case "F":
                    mappedMethod = "Swipe";
                    break;
                case "M":
                case "G":
                    mappedMethod = "Keyed";
                    break;
                case "C": //"Chip":
                    mappedMethod = "ICC";
                    break;
                case "T": //"Tap"
                    mappedMethod = "ContactlessMagswipe";
                    break;
                case "H": //"Tap"
                    mappedMethod = "ContactlessEMV";
                    break;
                default:
                    mappedMethod = method;
                    break;
            }
            return mappedMethod;
        }

        /// <summary>
        /// A validation receipt that reports the pinpad as busy in another transaction gets an
        /// explanatory suffix. Any other error uses the result's GetError text.
        /// </summary>
        string TransformErrorMessage(MonerisCloudResult result)
        {
            // pinpad busy
            if (result.ResponseType == MonerisCloudResponseType.ValidationReceipt && result.ValidationReceipt.ResponseCode == MonerisCloudResponseValidationCode.PinpadInAnotherTransaction)
            {
                return result.ValidationReceipt.Message + " Pinpad is still processing last request.";
            }

            return result.GetError();
        }
        #endregion
    }
}
