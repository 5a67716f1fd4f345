/*
 * Adapts a card-payment terminal plugin to the host's device driver interface. DeviceInitialize
 * checks the receipt settings inherited from the base class, builds the plugin instance and
 * subscribes to its events. After that, Login, Logout, RequestPayment and CancelPayment forward to
 * the plugin, and the plugin's callbacks are logged and raised again as this driver's own events,
 * with the driver as sender. The plugin reference is the shared state: DeviceInitialize must run
 * first, or the other calls report that the terminal is not initialized or do nothing. The
 * argument, voucher and result classes hold data only.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using System.IO;
using System.Xml.Serialization;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Carries one error text, set at construction; the property stays writable, so a handler can
    /// replace it.
    /// </summary>
    public class OciusPaywareStatusSocketErrorEventArgs : EventArgs
    {
        public OciusPaywareStatusSocketErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; set; }

    }

    public class OciusPaywareTxnSocketErrorEventArgs : EventArgs
    {
        public OciusPaywareTxnSocketErrorEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; set; }

    }

    /// <summary>
    /// The constructor sets the three strings to empty, so a subscriber can read them without null
    /// checks; StatusCode, TRecord and IsCancellationRequested keep their type defaults until set.
    /// </summary>
    public class OciusPaywareStatusMessageArgs : EventArgs
    {
        public OciusPaywareStatusMessageArgs()
        {
            this.StatusDescription = string.Empty;
            this.Parameters = string.Empty;
            this.ScreenMessage = string.Empty;
        }

        public StatusCodes StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public string Parameters { get; set; }

        public string ScreenMessage { get; set; }

        public TRecordResponse TRecord { get; set; }

        public bool IsCancellationRequested { get; set; }
    }

    /// <summary>
    /// With XmlSerializer, the root element is VoucherDetails and each public property maps to a
    /// child element of the same name. Every field is a string, so values stay as text and are not
    /// checked or converted when read.
    /// </summary>
    [Serializable]
    [XmlRoot("VoucherDetails")]
    public class OciusPaywareVoucherDetails
    {
        public string TraingingMode { get; set; }
        public string ReceiptType { get; set; }
        public string Header { get; set; }
        public string PTID { get; set; }
        public string TID { get; set; }
        public string MID { get; set; }
        public string MkTransactionID { get; set; }
        public string TxnDateTime { get; set; }
        public string CardScheme { get; set; }
        public string PAN { get; set; }
        public string TxnType { get; set; }
        public string CaptureMethod { get; set; }
        public string CustomerPresent { get; set; }
        public string ECommerce { get; set; }
        public string ContAuth { get; set; }
        public string AccountOnFile { get; set; }
        public string PinEntered { get; set; }
        public string CreditDebitMessage { get; set; }
        public string CurrencySymbol { get; set; }
        public string CurrencyAbbreviation { get; set; }
        public string Amount { get; set; }
        public string Cashback { get; set; }
        public string Total { get; set; }
        public string CVM { get; set; }
        public string KeepText1 { get; set; }
        public string KeepText2 { get; set; }
        public string EFTSN { get; set; }
        public string AuthCode { get; set; }
        public string Reference { get; set; }
        public string AID { get; set; }
        public string AC { get; set; }
        public string AppEff { get; set; }
        public string AppSeq { get; set; }
        public string AppExp { get; set; }
        public string Cardholder { get; set; }
        public string CardAVN { get; set; }
        public string Footer { get; set; }
        public string GratuityBoxRequired { get; set; }
        public string ExtendedReceipt { get; set; }
        public string DisableCurrencySymbol { get; set; }
        public string AuthOnly { get; set; }
        public string CardSchemePrintText { get; set; }
        public string PrintAttempts { get; set; }
        public string ContactlessMSD { get; set; }
        public string TokenID { get; set; }
        public string TokenRegistrationResult { get; set; }
        public string TokenRegistrationOnly { get; set; }
        public string ARC { get; set; }
        public string ExpiryDate { get; set; }
        public string Duplicates { get; set; }
        public string Gratuity { get; set; }
        public string OfflineSpendAmount { get; set; }
        public string CryptoTxnType { get; set; }
        public string CID { get; set; }
        public string CVMR { get; set; }
        public string TSI { get; set; }
        public string TVR { get; set; }
        public string IACDef { get; set; }
        public string IACDen { get; set; }
        public string IACOnl { get; set; }
        public string AIP { get; set; }
        public string TACDen { get; set; }
        public string TACDef { get; set; }
        public string TACOnl { get; set; }
        public string TDOL { get; set; }
        public string DDOL { get; set; }
        public string MCC { get; set; }
        public string CAPK { get; set; }
        public string IAD { get; set; }
        public string ATC { get; set; }
        public string UN { get; set; }
        public string TCtry { get; set; }
        public string Amto { get; set; }
        public string TransactionCurrencyCode { get; set; }
        public string CharitableDonation { get; set; }
        public string CharitableDonationReceipt { get; set; }
    }

    /// <summary>
    /// Only settable properties with no logic; every value stays at its type default until a caller
    /// assigns it.
    /// </summary>
    public class OciusPaywareTransactionResult
    {
        public bool IsCancelled { get; set; }
        public bool SuccessfullPayment { get; set; }
        public string ErrorMessage { get; set; }
        public decimal Amount { get; set; }
        public string TorradorReference { get; set; }
        public int ResponseCode { get; set; }
        public bool Refund { get; set; }
        public bool CardHolderNotPresent { get; set; }
        public bool RegisterOnly { get; set; }
        public string TerminalId { get; set; }
        public string TokenId { get; set; }
        public string Pan { get; set; }
        public string ExpiryDate { get; set; }
        public string TransactionType { get; set; }
        public string TransactionNumber { get; set; }
        public string IssuerName { get; set; }
        public string AuthorizationCode { get; set; }
        public string VerificationMethod { get; set; }
        public string CaptureMethod { get; set; }
    }

    /// <summary>
    /// Implements the host's payment driver contract over the plugin held in _ociusWindowless. The
    /// base class supplies the configuration properties (receipt folder, receipt name, printer, log
    /// file, address, port) and the event contracts overridden below.
    /// </summary>
    public class DriverOciusWindowless : OciusWindowless, IDriver, ISupportsNotifyMessage
    {
        private const string Msg_Printer_Missing = "Receipt could not be printer because no printer is available.";
        private const string Msg_Printer_Missing_Startup = "No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.";

        #region Members

        /// <summary>
        /// Null until DeviceInitialize reaches the builder call. It is assigned before Initialize
        /// runs, so if Initialize throws, this field still holds the instance and the later null
        /// checks pass.
        /// </summary>
        private Torrador.Win.DeviceHandling.Plugins.OciusWindowless.IOciusWindowless _ociusWindowless;

        #endregion

        #region Events

        /// <summary>
        /// These events are raised only from the private plugin handlers and helpers below; each
        /// raise is skipped when no one is subscribed.
        /// </summary>
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event PaymentProgressHandler OnPaymentProgress;
        /// <summary>
        /// Raised only from DisplayMessageToUser, with "Ocius" as the source label.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;

        #endregion

        #region Base Overrides

        /// <summary>
        /// Receipt folder, receipt name and printer must all be set before the plugin is built,
        /// because payments need a printed receipt; any gap stops initialisation with
        /// DriverInitialisationFailure.
        /// </summary>
        public void DeviceInitialize()
        {
            if (!Utility.ContainsData(this.ReceiptFolder) || !Directory.Exists(this.ReceiptFolder))
            {
                throw new DriverInitialisationFailure(string.Format("{0} receipt folder does not exist", this.ReceiptFolder));
            }

            if (!Utility.ContainsData(this.ReceiptName))
            {
                throw new DriverInitialisationFailure("Receipt name is missing");
            }

            if (!Utility.ContainsData(this.PrinterName))
            {
                throw new DriverInitialisationFailure("Printer name is missing");
            }

            // Any exception from the builder, Initialize or the subscriptions is wrapped with only
            // its message text, so the inner exception and its stack trace are not kept.
            try
            {
                this._ociusWindowless = Torrador.Win.DeviceHandling.Plugins.OciusWindowless.OciusWindowlessBuilder.GetOciusWindowless();

                this._ociusWindowless.Initialize(this.Logfile, this.IpAddress, this.IpPort, this.PrinterName, this.ReceiptFolder, this.ReceiptName);
                // The subscriptions come after Initialize, so any event the plugin raises during
                // Initialize is not forwarded. Each handler converts the plugin's argument type
                // into the matching Devices argument type.
                this._ociusWindowless.OnPaymentCancelled += new Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentCancelledHandler(_ociusWindowless_OnPaymentCancelled);
                this._ociusWindowless.OnPaymentError += new Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentErrorHandler(_ociusWindowless_OnPaymentError);
                this._ociusWindowless.OnPaymentRefused += new Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentRefusedHandler(_ociusWindowless_OnPaymentRefused);
                this._ociusWindowless.OnPaymentSuccessfull += new Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentSuccessfullHandler(_ociusWindowless_OnPaymentSuccessfull);
                this._ociusWindowless.OnPaymentProgress += new Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentProgressHandler(_ociusWindowless_OnPaymentProgress);
            }
            catch (Exception e)
            {
                throw new DriverInitialisationFailure("Error initializing ocius. " + e.Message);
            }
        }

        /// <summary>
        /// The log line is written even when no one is subscribed; only the plugin's message text
        /// is passed on.
        /// </summary>
        void _ociusWindowless_OnPaymentProgress(Win.DeviceHandling.Plugins.OciusWindowless.PaymentProgressEventArgs args)
        {
            this.AddLog("OnPaymentProgress");

            if (this.OnPaymentProgress != null)
            {
                this.OnPaymentProgress(this, new Win.DeviceHandling.Devices.PaymentProgressEventArgs(this, false, args.Message));
            }
        }

        /// <summary>
        /// Copies the fields the plugin supplies into the host's processed event. The remaining
        /// positions get decimal.Zero or an empty string, so subscribers always see zero or empty
        /// there, whatever the terminal did.
        /// </summary>
        void _ociusWindowless_OnPaymentSuccessfull(Win.DeviceHandling.Plugins.OciusWindowless.PaymentSuccessfullEventArgs args)
        {
            this.AddLog("OnPaymentSuccessfull");

            if (this.OnPaymentProcessed != null)
            {
                
                this.OnPaymentProcessed(this, new Win.DeviceHandling.Devices.PaymentProcessedEventArgs(
                    this,
                    args.Amount,
                    decimal.Zero,
                    decimal.Zero,
                    args.ExpiryDate,
                    args.IssueNo,
                    args.CardStartDate,
                    args.TranDate,
                    "",
                    args.TerminalId,
                    args.CardScheme,
                    decimal.Zero,
                    "",
                    args.AuthCode,
                    args.CustomerVerificationMethod,
                    args.CaptureMethod
                    ));
            }
        }

        /// <summary>
        /// Every refusal is reported with the fixed Declined result; the terminal's reason reaches
        /// subscribers only through RefusedMessage, the last argument.
        /// </summary>
        void _ociusWindowless_OnPaymentRefused(Win.DeviceHandling.Plugins.OciusWindowless.PaymentRefusedEventArgs args)
        {
            this.AddLog("OnPaymentRefused");
            if (this.OnPaymentRefused != null)
            {
                this.OnPaymentRefused(this, new Win.DeviceHandling.Devices.PaymentRefusedEventArgs(
                    this,
                    OciusTransactionResult.Declined,
                    args.Amount,
                    decimal.Zero,
                    decimal.Zero,
                    args.ExpiryDate,
                    args.IssueNo,
                    args.CardStartDate,
                    args.TranDate,
                    "",
                    args.TerminalId,
                    args.CardScheme,
                    decimal.Zero,
                    "",
                    args.AuthCode,
                    args.CustomerVerificationMethod,
                    args.CaptureMethod,
                    args.RefusedMessage
                    ));
            }
        }

        /// <summary>
        /// Errors go both to the payment listener and to the user notice, so a host subscribed to
        /// both sees the same text twice.
        /// </summary>
        void _ociusWindowless_OnPaymentError(Win.DeviceHandling.Plugins.OciusWindowless.PaymentErrorEventArgs args)
        {
            // Order: handler name logged, then the error event, then the notice.
            // DisplayMessageToUser logs the error text again, so the log gets two lines per error.
            this.AddLog("OnPaymentError");
            this.RaisePaymentErrorEvent(args.Error);
            this.DisplayMessageToUser(args.Error);
        }

        /// <summary>
        /// Unlike errors, a cancellation is not shown to the user through a notice; it is only
        /// logged and raised.
        /// </summary>
        void _ociusWindowless_OnPaymentCancelled(Win.DeviceHandling.Plugins.OciusWindowless.PaymentCancelledEventArgs args)
        {
            this.AddLog("OnPaymentCancelled");
            this.RaisePaymentCancelledEvent(args.Message);
        }

        /// <summary>
        /// Closes the plugin but does not clear the field, so later calls still reach the closed
        /// instance instead of taking their not-initialized branches. Nothing is logged here.
        /// </summary>
        public void DeviceTerminate()
        {
            if (this._ociusWindowless != null)
            {
                this._ociusWindowless.Close();
            }
        }

        /// <summary>
        /// Login failures are shown to the user but not raised as payment errors, so a failed
        /// sign-in does not end a payment flow.
        /// </summary>
        public override void Login(string userId, string password, string options)
        {
            this.AddLog("Login");
            try
            {
                // When the plugin is missing, this branch raises a payment error as well as the
                // notice; only exceptions thrown by the plugin's Login are limited to a notice.
                if (this._ociusWindowless != null)
                {
                    this._ociusWindowless.Login(userId, password, options);
                }
                else
                {
                    string message = "Ocius not initialized. Check custom client settings";
                    this.RaisePaymentErrorEvent(message);
                    this.DisplayMessageToUser(message);
                }
            }
            catch (Exception e)
            {
                // No space is added after the period: an exception message "Timeout" is shown as
                // "Login Failed.Timeout".
                this.DisplayMessageToUser("Login Failed." + e.Message);
            }
        }

        public override void Logout()
        {
            this.AddLog("Logout");
            // When the plugin is missing, the call returns with no error event or notice, unlike
            // Login and CancelPayment.
            if (this._ociusWindowless != null)
            {
                this._ociusWindowless.Logout();
            }
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // All optional flags are off and no account-on-file registration is asked for, so this
            // is a plain sale or refund.
            this.RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, RegisterAccountOnFileRequest.NotSet);
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            // The card type argument is not forwarded; account-on-file registration is always
            // NotApplicable on this path.
            this.RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.NotSet);
        }

        /// <summary>
        /// The other two overloads end here, so validation and forwarding are the same for all
        /// three entry points.
        /// </summary>
        public void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            this.AddLog("RequestPayment");
            // Validation raises its own error event and notice, so returning here leaves the
            // caller with exactly one failure report.
            if (!this.ValidatePinpadRequest())
            {
                return;
            }

            try
            {
                //Upstream doesn't support offline, installment, cnpbetting, cardtype, cashback
                this._ociusWindowless.CollectPayment(merchantAccountNumber, merchantReference, amount, refund);
            }
            catch (Exception e)
            {
                // The same text goes to the error event and to the notice, and the notice also
                // logs it.
                this.RaisePaymentErrorEvent("Error requesting payment: " + e.Message);
                this.DisplayMessageToUser("Error requesting payment: " + e.Message);
            }
        }

        /// <summary>
        /// Cancel only asks the plugin; the outcome arrives later through the cancelled, refused or
        /// error events.
        /// </summary>
        public override void CancelPayment()
        {
            this.AddLog("CancelPayment");

            // Outcomes arrive later on the plugin's thread of events, so callers must not treat a
            // return from this method as a completed cancellation.
            if (this._ociusWindowless != null)
            {
                this._ociusWindowless.CancelPayment();
            }
            else
            {
                // Same not-initialized text as Login, raised both as an error and as a notice.
                this.RaisePaymentErrorEvent("Ocius not initialized. Check custom client settings");
                this.DisplayMessageToUser("Ocius not initialized. Check custom client settings");
            }
        }

        #endregion



        #region Helpers

        /// <summary>
        /// Logging is best effort: an empty path turns it off and any write failure is ignored so
        /// it never breaks a payment.
        /// </summary>
        public void AddLog(string message)
        {
            // The test is for an empty string only; a null path falls through and the exception is
            // swallowed below.
            if (this.Logfile == string.Empty)
            {
                return;
            }

            try
            {
                // Each line is the date and then the time in the current culture's short and long
                // formats, joined with no separator, followed by " >> " and the message.
                DateTime dtNow = System.DateTime.Now;
                // AppendText creates the file when it is missing; the file is opened and closed on
                // every call, so no handle is held between entries.
                StreamWriter writer = System.IO.File.AppendText(this.Logfile);
                writer.WriteLine(dtNow.ToShortDateString() + dtNow.ToLongTimeString() + " >> " + message);
                writer.Close();
                writer.Dispose();
            }
            catch
            {
            }
        }

        private bool ValidatePinpadRequest()
        {
            // Repeats DeviceInitialize's settings checks at request time and adds the plugin
            // check. Each later failure overwrites msg, so only the last failing check is
            // reported. For example, with no printer name and no plugin, the user sees only the
            // not-initialized text.
            string msg = "";
            if (!Utility.ContainsData(this.ReceiptFolder) || !Directory.Exists(this.ReceiptFolder))
            {
                msg = string.Format("{0} receipt folder does not exist", this.ReceiptFolder);
            }

            if (!Utility.ContainsData(this.ReceiptName))
            {
                msg = "ReceiptName not configured";
            }

            if (!Utility.ContainsData(this.PrinterName))
            {
                msg = "PrinterName not configured";
            }

            if (this._ociusWindowless == null)
            {
                msg = "Ocius Not initialized - check your settings in custom client.";
            }

            // Any non-empty message blocks the request: the caller gets a payment error event and
            // a user notice, and nothing is sent to the terminal.
            if (Utility.ContainsData(msg))
            {
                this.RaisePaymentErrorEvent(msg);
                this.DisplayMessageToUser(msg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The notice is logged even with no subscriber, so messages are kept when no window is
        /// listening.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            // The notice is skipped when nothing listens, but the text is still written to the log
            // file below.
            if (this.OnNotifyMessage != null)
            {
                this.OnNotifyMessage(this, new NotifyUserMessageEventArgs("Ocius", message));
            }
            this.AddLog(message);
        }

        /// <summary>
        /// Nothing is logged here; callers that also call DisplayMessageToUser get the text logged
        /// there.
        /// </summary>
        private void RaisePaymentErrorEvent(string message)
        {
            if (this.OnPaymentError != null)
            {
                this.OnPaymentError(this, new PaymentErrorEventArgs(this, message));
            }
        }

        /// <summary>
        /// With no subscriber the cancellation is dropped; only the handler's "OnPaymentCancelled"
        /// line shows it in the log.
        /// </summary>
        private void RaisePaymentCancelledEvent(string message)
        {
            if (this.OnPaymentCancelled != null)
            {
                this.OnPaymentCancelled(this, new PaymentCancelledEventArgs(this, message));
            }
        }

        #endregion
    }
}
