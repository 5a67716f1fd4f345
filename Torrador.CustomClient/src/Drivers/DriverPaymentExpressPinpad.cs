/*
 * Drives a pinpad card terminal as a payment device: each request opens a modal
 * frmPaymentExpressPinpad dialog, and once it closes, handleTransactionResponse turns the dialog's
 * Error and TransactionStatus into cancellation, approval, refusal or token events. Results that
 * get past its early checks also raise a save-payment-data event. Receipts come either from the
 * dialog's OnReceiptReady event or from a completed status, and are wrapped to the reported width
 * before going to the parent ReceiptPrinter. Login stores the deserialized login info, whose
 * station id the request paths read, then tries to resume a transaction left pending. In this
 * build ValidatePinpadRequest always raises a cancellation and returns false, so RequestPayment,
 * RequestToken and StartPendingTransaction stop at that check.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using DirectShowLib;
using System.Threading;
using Torrador.Win.DeviceHandling.Devices;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.AccessControl;
using Torrador.Win.DeviceHandling;


namespace Torrador.CustomClient.Drivers
{
    public class DriverPaymentExpressPinpad : PaymentExpressPinpad, IDriver, ISupportsNotifyMessage
    {
        /// <summary>
        /// Shown through DisplayMessageToUser when a receipt arrives but _printer was never set;
        /// the print is then skipped.
        /// </summary>
        private const string Msg_Printer_Missing = "Receipt could not be printer because no printer is available.";
        /// <summary>
        /// Thrown by SetupReceiptPrinter when the parent device id resolves to no device at all.
        /// </summary>
        private const string Msg_Printer_Missing_Startup = "No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.";
        /// <summary>
        /// Set only by SetupReceiptPrinter; while it is null, PrintReceipt and PrintReceipts show a
        /// message instead of printing.
        /// </summary>
        private ReceiptPrinter _printer;
        /// <summary>
        /// Filled by Login from its options string. Its Station is used as the terminal id in
        /// approval, refusal and token events, so Login must run before a request reaches
        /// handleTransactionResponse.
        /// </summary>
        private PaymentExpressLoginInfo _loginInfo;
        /// <summary>
        /// Holds the modal dialog for the duration of one request only. handleTransactionResponse
        /// reads Error from this field, so it must still be set when that method runs, and the
        /// finally blocks clear it afterwards.
        /// </summary>
        private frmPaymentExpressPinpad _frmPaymentExpress;
        /// <summary>
        /// Starts true and is cleared by SetupLocalStore when the store folder or cache file cannot
        /// be created or written.
        /// </summary>
        private bool _hasAccessToCacheFile = true;

        public event NotifyUserMessageHandler OnNotifyMessage;

        /// <summary>
        /// Shows the pinpad dialog for a purchase or refund and reports the outcome through the
        /// payment events. The dialog gets the absolute amount, while handleTransactionResponse and
        /// the saved data get the signed one: an amount of -12.50 shows 12.50 on the pinpad but is
        /// reported as -12.50. A WebException or any other exception, including the one thrown for
        /// a null status, becomes a cancellation carrying its message.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            AddLog("RequestPayment");
            if (!ValidatePinpadRequest())
                return;

            decimal operationalAmount = amount < 0 ? amount * (-1) : amount;
            string transactionType = refund ? "Refund" : "Purchase";
            try
            {
                _frmPaymentExpress = new frmPaymentExpressPinpad();
                // Receipts produced while the dialog is open are printed through PrintReceipt as
                // they arrive, during ShowDialog.
                _frmPaymentExpress.OnReceiptReady += new PaymentExpressReceiptReadyHandler(_frmPaymentExpress_OnReceiptReady);
                _frmPaymentExpress.TopMost = true;
                _frmPaymentExpress.Initialize(this, _printer, _loginInfo, operationalAmount, transactionType, merchantAccountNumber, merchantReference, false, false);
                // Blocks until the dialog closes; only then are Error and TransactionStatus read.
                _frmPaymentExpress.ShowDialog();
                handleTransactionResponse(merchantAccountNumber, _frmPaymentExpress.Error, _frmPaymentExpress.TransactionStatus, amount, false, transactionType, false, merchantReference, _loginInfo.Station);
            }
            catch (WebException wx)
            {
                AddLog(wx.Message);
                RaisePaymentCancelledEvent(wx.Message);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
                RaisePaymentCancelledEvent(ex.Message);
            }
            finally
            {
                _frmPaymentExpress.Dispose();
                _frmPaymentExpress = null;
            }
        }

        /// <summary>
        /// Runs a fixed 0.01 Auth transaction with forToken true. An approval therefore raises
        /// OnTokenGenerated, carrying the result's DBID as the token id, instead of
        /// OnPaymentProcessed.
        /// </summary>
        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            AddLog("RequestToken");
            if (!ValidatePinpadRequest())
                return;

            decimal operationalAmount = 0.01M;
            string transactionType = "Auth";
            try
            {
                _frmPaymentExpress = new frmPaymentExpressPinpad();
                _frmPaymentExpress.OnReceiptReady += new PaymentExpressReceiptReadyHandler(_frmPaymentExpress_OnReceiptReady);
                _frmPaymentExpress.TopMost = true;
                _frmPaymentExpress.Initialize(this, _printer, _loginInfo, operationalAmount, transactionType, merchantAccountNumber, merchantReference, true, false);
                _frmPaymentExpress.ShowDialog();
                handleTransactionResponse(merchantAccountNumber, _frmPaymentExpress.Error, _frmPaymentExpress.TransactionStatus, operationalAmount, true, transactionType, false, merchantReference, _loginInfo.Station);
            }
            catch (WebException wx)
            {
                AddLog(wx.Message);
                RaisePaymentCancelledEvent(wx.Message);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
                RaisePaymentCancelledEvent(ex.Message);
            }
            finally
            {
                _frmPaymentExpress.Dispose();
                _frmPaymentExpress = null;
            }
        }

        /// <summary>
        /// Forwards receipts pushed by the dialog, using the width the dialog reports for line
        /// wrapping.
        /// </summary>
        void _frmPaymentExpress_OnReceiptReady(object sender, PaymentExpressReceiptReadyEventArgs e)
        {
            PrintReceipt(e.Width, e.Receipt);
        }

        /// <summary>
        /// Always throws DriverInitialisationFailure with the wrong-build message.
        /// </summary>
        public void DeviceInitialize()
        {
            throw new DriverInitialisationFailure("Wrong custom client build installed. Please install NET45 version");
        }

        public void DeviceTerminate()
        {
        }

        public override string ToFriendlyName()
        {
            return "Payment Express Pinpad";
        }

        /// <summary>
        /// Details and description both return the gateway URL from the base class.
        /// </summary>
        public override string GetDeviceDetails()
        {
            return string.Format("{0}", this.GatewayUrl);
        }

        public override string GetDeviceDescription()
        {
            return this.GatewayUrl;
        }

        /// <summary>
        /// Deserializes options into _loginInfo, then tries to finish any pending transaction. Any
        /// failure, including an options string that cannot be deserialized, is shown to the user
        /// instead of being thrown.
        /// </summary>
        public override void Login(string login, string password, string options)
        {
            try
            {
                AddLog(login);
                _loginInfo = Utility.Deserialize<PaymentExpressLoginInfo>(options);
                AddLog("Login");
                StartPendingTransaction();
            }
            catch (Exception ex)
            {
                DisplayMessageToUser(ex.Message);
            }
        }

        /// <summary>
        /// Reprints a receipt from stored transaction content. If the content cannot be parsed, the
        /// user is told and nothing prints; a parsed status with no receipt text also prints
        /// nothing.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            AddLog(content);
            PaymentExpressServiceClientStatusRes result;
            try
            {
                result = PaymentExpressServiceClientStatusRes.GetFromString(content); ;
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error reading transaction object:" + ex.Message);
                return;
            }

            if (result != null)
            {
                if (Utility.ContainsData(result.Rcpt))
                {
                    PrintReceipt(result.RcptW, result.Rcpt);
                }
            }
        }

        /// <summary>
        /// Notifies subscribers under the source name PaymentExpressPinpad when any are attached,
        /// and logs the message in every case.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("PaymentExpressPinpad", message));
            }
            AddLog(message);
        }

        /// <summary>
        /// Appends to the log file named by the base class's Logfile.
        /// </summary>
        public void AddLog(string message)
        {
            Utility.AddToLogFile(this.Logfile, message);
        }

        /// <summary>
        /// Raises OnPaymentProcessed only when a handler is attached; the log line is written only
        /// in that case too.
        /// </summary>
        private void RaisePaymentApprovedEvent(decimal amount, System.DateTime tranDate, string terminalId, string cardType, string authCode, string cardNo, string expiryDate, string startDate, string merchantNo, string verificationMethod, string captureMethod)
        {
            if (OnPaymentProcessed != null)
            {
                var evt = new PaymentProcessedEventArgs(this, amount, 0, 0, "", "", "", tranDate, "", terminalId, cardType, 0, "", authCode, "", captureMethod);
                OnPaymentProcessed(this, evt);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        /// <summary>
        /// Reports a decline with the result Declined and a reason built as responseCode + ": " +
        /// errorMessage. For example, code A and message B C give "A: B C", and an empty code still
        /// leaves the leading ": ".
        /// </summary>
        private void RaisePaymentRefusedEvent(decimal amount, System.DateTime tranDate, string terminalId, string cardType, string authCode, string cardNo, string responseCode, string errorMessage)
        {
            if (OnPaymentRefused != null)
            {
                var evt = new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined, amount, 0, 0, "", "", "", tranDate, "", terminalId, cardType, 0, "", authCode, "", cardType, responseCode + ": " + errorMessage);
                OnPaymentRefused(this, evt);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        private void RaisePaymentErrorEvent(string message)
        {
            if (OnPaymentError != null)
            {
                var evt = new PaymentErrorEventArgs(this, message);
                OnPaymentError(this, evt);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if (OnPaymentCancelled != null)
            {
                var evt = new PaymentCancelledEventArgs(this, message);
                OnPaymentCancelled(this, evt);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        /// <summary>
        /// Unlike the other raisers, this one logs nothing. The transaction id comes from the
        /// merchant account number for new requests and from the stored transaction id for resumed
        /// ones.
        /// </summary>
        private void RaiseSavePaymentDataEvent(System.DateTime tranDate, string transactionId, bool isApproved, decimal amount, string authCode,  string data, string tranType, bool isPending, string merchantRef, string terminalId)
        {
            if (OnSavePaymentData != null)
            {
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, data, tranDate, transactionId, "", isApproved, amount, authCode, tranType, isPending, merchantRef, terminalId));
            }
        }

        /// <summary>
        /// Token declines use the same code-colon-message reason format as payment refusals.
        /// </summary>
        private void RaiseTokenRefusedEvent(System.DateTime tranDate, string terminalId, string cardType, string cardNo, string responseCode, string captureMethod, string errorMessage)
        {
            if (OnTokenRefused != null)
            {
                var evt = new TokenRefusedEventArgs(this, OciusTransactionResult.Declined, "", "", "", "", tranDate, "", terminalId, cardType, 0, "", "", "", captureMethod, responseCode + ": " + errorMessage);
                OnTokenRefused(this, evt);
                AddLog(">> Raised Token Refused Event");
            }
        }

        /// <summary>
        /// Called from handleTransactionResponse with the result's DBID as tokenId and the value
        /// from GetMID as the merchant number.
        /// </summary>
        private void RaiseTokenGeneratedEvent(string cardNumber, string tokenId, string expiryDate, System.DateTime tranDate, string captureMethod, string schemeName, string authorisationCode, string terminalId, string merchantNumber)
        {
            if (OnTokenGenerated != null)
            {
                OnTokenGenerated(this, new TokenGeneratedEventArgs(this, cardNumber, expiryDate, "", "", tranDate, merchantNumber, terminalId, schemeName, 0, "", authorisationCode, "", captureMethod, tokenId));
                AddLog(">> Raised Token Generated Event");
            }
        }

        /// <summary>
        /// Resolves the parent device id through DeviceCollection and keeps the device only if it
        /// is a ReceiptPrinter. A missing or non-printer parent throws DriverInitialisationFailure
        /// and leaves _printer unchanged.
        /// </summary>
        private void SetupReceiptPrinter()
        {
            int ParentId = this.ParentDeviceId;
            Device printerDevice = this.DeviceCollection.GetDeviceById(ParentId);
            if (printerDevice == null)
            {
                throw new DriverInitialisationFailure(Msg_Printer_Missing_Startup);
            }

            ReceiptPrinter printer = printerDevice as ReceiptPrinter;
            if (printer == null)
            {
                throw new DriverInitialisationFailure("Invalid Parent device. Must be a printer. Card Payments will be disabled.");
            }
            this._printer = printer;
        }

        /// <summary>
        /// Prints raw receipt text without width wrapping. A missing printer shows a message, and
        /// empty text prints nothing.
        /// </summary>
        private void PrintReceipts(string receipt)
        {
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }

            if (Utility.ContainsData(receipt))
            {
                PrintText(receipt);
            }
        }

        private void PrintText(string text)
        {
            // Adds two line breaks before the text and eight after it.
            text = Environment.NewLine + Environment.NewLine + text + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine;
            this._printer.PrintText(text);
        }

        /// <summary>
        /// Always raises a cancellation with the wrong-build message and returns false; every
        /// caller returns immediately on false.
        /// </summary>
        private bool ValidatePinpadRequest()
        {
            RaisePaymentCancelledEvent("Wrong custom client build installed. Please install NET45 version");
            return false;
        }

        /// <summary>
        /// Turns the dialog's outcome into events in a fixed order. An error cancels and returns. A
        /// null status throws, which the caller turns into a cancellation. A status with no
        /// Complete flag but with a Result returns early, cancelling only when Result.Complete is 1
        /// and a non-empty RC differs from "00", with RT as the message. Any other status has its
        /// result fields read with empty or current-time defaults and raises approval or refusal
        /// only for StatusId 6. It then prints its receipt and always ends with the
        /// save-payment-data event.
        /// </summary>
        private void handleTransactionResponse(string tranId, PaymentExpressException error, PaymentExpressServiceClientStatusRes status, decimal amount, bool forToken, string tranType, bool isPending, string reference, string terminalId)
        {
            if (error != null)
            {
                // Both branches cancel with the same message; only the non-cancel branch also logs
                // it first.
                if (error.PerformCancel)
                {
                    this.RaisePaymentCancelledEvent(_frmPaymentExpress.Error.Message);
                }
                else
                {
                    AddLog(_frmPaymentExpress.Error.Message);
                    this.RaisePaymentCancelledEvent(_frmPaymentExpress.Error.Message);
                }
                return;
            }

            if (status == null)
                throw new Exception("Unknown error occurred");

            if (status.Complete == null && status.Result != null)
            {
                if (status.Result.Complete != null && status.Result.Complete == 1 && Utility.ContainsData(status.Result.RC) && status.Result.RC != "00")
                {
                    this.RaisePaymentCancelledEvent(status.Result.RT);
                }
                return;
            }

            bool isApproved = false;
            // ContainsData is checked before GetTransDateTime, which returns null only for empty
            // input, so .Value is never taken on null. Unparseable text falls back to the current
            // time.
            DateTime transDateTime = status.Result == null || !Utility.ContainsData(status.Result.DT) ? DateTime.Now : GetTransDateTime(status.Result.DT).Value;
            string cardType = status.Result == null || !Utility.ContainsData(status.Result.CT) ? "" : status.Result.CT;
            string authCode = status.Result == null || !Utility.ContainsData(status.Result.AC) ? "" : status.Result.AC;
            string cardNumber = status.Result == null || !Utility.ContainsData(status.Result.CN) ? "" : status.Result.CN;
            string responseCode = status.Result == null || !Utility.ContainsData(status.Result.RC) ? "" : status.Result.RC;

            // 6 is the id listed as Transaction Completed in PaymentExpressStatus. Other ids skip
            // approval, refusal and receipt printing, but are still saved below with isApproved
            // false.
            if (status.StatusId == 6)
            {
                // Only an AP equal to 1 counts as approved; null or any other value is a refusal.
                if (status.Result != null && status.Result.AP != null && status.Result.AP == 1)
                {
                    isApproved = true;
                    if (forToken)
                        this.RaiseTokenGeneratedEvent(cardNumber, status.Result.DBID, "", transDateTime, "", cardType, authCode, this._loginInfo.Station, status.Result.GetMID());
                    else
                        this.RaisePaymentApprovedEvent(amount, transDateTime, this._loginInfo.Station, cardType, authCode, cardNumber, "", "", "", "", "");
                }
                else
                {
                    // The refusal reason is the two display lines joined by a space.
                    string reason = status.DL1 + " " + status.DL2;
                    if (forToken)
                        this.RaiseTokenRefusedEvent(transDateTime, this._loginInfo.Station, cardType, cardNumber, responseCode, "", reason);
                    else
                        this.RaisePaymentRefusedEvent(amount, transDateTime, this._loginInfo.Station, cardType, authCode, cardNumber, responseCode, reason);
                }
                
                if (Utility.ContainsData(status.Rcpt))
                {
                    this.PrintReceipt(status.RcptW, status.Rcpt);
                }
            }
            // Saved for every status that got this far, completed or not, with isApproved true
            // only after an AP of 1 on StatusId 6.
            this.RaiseSavePaymentDataEvent(transDateTime, tranId, isApproved, amount, authCode ?? "", status.XmlData, tranType, isPending, reference, terminalId);
        }

        /// <summary>
        /// Parses the 14-digit yyyyMMddHHmmss form with a null provider, which means the current
        /// culture. Empty input gives null, and a parse failure is logged and gives the current
        /// time rather than null.
        /// </summary>
        private DateTime? GetTransDateTime(string dateTime)
        {
            try
            {
                DateTime? transDateTime = null;
                if (Utility.ContainsData(dateTime))
                {
                    transDateTime = DateTime.ParseExact(dateTime, "yyyyMMddHHmmss", null);
                }
                return transDateTime;
            }
            catch (Exception ex)
            {
                AddLog("Error parsing datetime: " + dateTime + ex.Message);
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Wraps receipt text to the reported width before printing. The regex inserts a line break
        /// after every run of width characters; because . stops at existing line breaks, each line
        /// is counted on its own. Each run of width spaces then becomes a line break. With width 4,
        /// ABCD    EF becomes ABCD\n    \nEF and then ABCD\n\n\nEF. A null or non-positive width
        /// prints the text unchanged.
        /// </summary>
        private void PrintReceipt(int? width, string data)
        {
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }

            string newLinedData = data;
            if (width != null && width > 0)
            {
                newLinedData = System.Text.RegularExpressions.Regex.Replace(data, string.Format("(.{{{0}}})", width.Value), "$1\n");
                newLinedData = newLinedData.Replace(new String(' ', width.Value), "\n");
            }
            PrintText(newLinedData);
        }

        /// <summary>
        /// Creates the local store folder on first use and grants the Users group Modify on the
        /// files and folders created inside it. InheritOnly means the rule applies to those
        /// children, not to the folder itself. It then makes sure the cache file holds data, saving
        /// an empty value when it has none. Any failure is reported to the user and clears
        /// _hasAccessToCacheFile instead of being thrown.
        /// </summary>
        private void SetupLocalStore()
        {
            string path = PaymentExpressPinpadUtils.GetStorePath();
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    bool modified;
                    DirectoryInfo dInfo = new DirectoryInfo(path);
                    DirectorySecurity security = dInfo.GetAccessControl();
                    AccessRule accessrule = new FileSystemAccessRule(@"Users",
                          FileSystemRights.Modify,
                          InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                          PropagationFlags.InheritOnly,
                          AccessControlType.Allow);

                    security.ModifyAccessRule(AccessControlModification.Add, accessrule, out modified);
                    // The rule only takes effect once SetAccessControl writes the updated
                    // descriptor back to the folder.
                    dInfo.SetAccessControl(security);
                }

                if (!Utility.ContainsData(PaymentExpressPinpadUtils.GetCacheFileData()))
                {
                    PaymentExpressPinpadUtils.SaveCacheFileData("");
                }
            }
            catch (Exception ex)
            {
                _hasAccessToCacheFile = false;
                DisplayMessageToUser(string.Format("{0} not writable. {1}", path, ex.Message));
            }
        }

        /// <summary>
        /// Only warns when a stored pending transaction exists; it neither resumes nor clears it.
        /// </summary>
        private void ValidatePendingPinpadRequest()
        {
            if (PaymentExpressPinpadUtils.GetPendingTransaction() != null)
            {
                DisplayMessageToUser("There is a pending transaction on pinpad. Please start FOH to complete the transaction.");
            }
        }

        /// <summary>
        /// Resumes a transaction stored as pending, and does nothing when none is stored. The
        /// dialog is initialized with the stored amount, type, id, reference and token flag, plus
        /// the resume flag set to true. The result is then handled with isPending true and the
        /// stored terminal id.
        /// </summary>
        private void StartPendingTransaction()
        {
            AddLog("StartPendingRequest");
            if (!ValidatePinpadRequest())
                return;

            PaymentExpressPendingTransaction transaction = PaymentExpressPinpadUtils.GetPendingTransaction();
            if (transaction == null)
                return;

            DisplayMessageToUser("Finishing Pending transaciton.");
            try
            {
                _frmPaymentExpress = new frmPaymentExpressPinpad();
                _frmPaymentExpress.OnReceiptReady += new PaymentExpressReceiptReadyHandler(_frmPaymentExpress_OnReceiptReady);
                _frmPaymentExpress.TopMost = true;
                _frmPaymentExpress.Initialize(this, _printer, _loginInfo, transaction.Amount, transaction.TransactionType, transaction.TransactionId, transaction.MerchantReference, transaction.ForToken, true);
                _frmPaymentExpress.ShowDialog();
                handleTransactionResponse(transaction.TransactionId, _frmPaymentExpress.Error, _frmPaymentExpress.TransactionStatus, transaction.Amount, transaction.ForToken, transaction.TransactionType, true, transaction.MerchantReference, transaction.TerminalId);
            }
            catch (WebException wx)
            {
                AddLog(wx.Message);
                RaisePaymentCancelledEvent(wx.Message);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
                RaisePaymentCancelledEvent(ex.Message);
            }
            finally
            {
                // The null check covers an exception thrown before the dialog was created.
                if (_frmPaymentExpress != null)
                {
                    _frmPaymentExpress.Dispose();
                    _frmPaymentExpress = null;
                }
            }
        }

        /// <summary>
        /// Overrides of the base class events; each Raise helper checks its event for null before
        /// invoking it.
        /// </summary>
        public override event Torrador.Win.DeviceHandling.Devices.PaymentProcessedHandler OnPaymentProcessed;
        public override event Torrador.Win.DeviceHandling.Devices.PaymentRefusedHandler OnPaymentRefused;
        public override event Torrador.Win.DeviceHandling.Devices.PaymentErrorHandler OnPaymentError;
        public override event Torrador.Win.DeviceHandling.Devices.PaymentCancelledHandler OnPaymentCancelled;
        public override event Torrador.Win.DeviceHandling.Devices.SavePaymentDataHandler OnSavePaymentData;
        public override event Torrador.Win.DeviceHandling.Devices.TokenGeneratedHandler OnTokenGenerated;
        public override event Torrador.Win.DeviceHandling.Devices.TokenRefusedHandler OnTokenRefused;
    }
}
