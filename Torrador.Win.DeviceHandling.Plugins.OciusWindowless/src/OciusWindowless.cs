/*
 * Drives a card payment terminal through the Ocius control and turns its asynchronous status
 * messages into five .NET events. Initialize must run first: it creates the control and hooks the
 * static MessageReceived event, and every public call except Close and AddLog then uses that
 * control. Login stores the credentials that Logout later reuses. CollectPayment and CancelPayment
 * only send requests, and each outcome comes back later through Ocius_MessageReceived, which picks
 * one event by status code. Most steps also write a line through AddLog, which swallows its own
 * errors.
 */
using System;
using Torrador.Win.DeviceHandling.Plugins;
using System.IO;
using System.Globalization;
using DALTATO.OciusCtrl;

namespace Torrador.Win.DeviceHandling.Plugins.OciusWindowless
{
    public class OciusWindowless : IOciusWindowless
    {
        /// <summary>
        /// Created by Initialize and null until then; Close is the one member that checks it before
        /// use.
        /// </summary>
        private Ocius _ociusCtrl;
        /// <summary>
        /// Kept from Login so Logout can send the same credentials; both are null if Logout runs
        /// before any Login.
        /// </summary>
        private string _userId;
        private string _password;
        private string _options;
        private string _logFile;
        private string _ip;
        private int _port;

        /// <summary>
        /// Raised only from Ocius_MessageReceived, and only when a handler is attached; with no
        /// subscriber the matching status is logged and dropped.
        /// </summary>
        public event PaymentSuccessfullHandler OnPaymentSuccessfull;
        public event PaymentErrorHandler OnPaymentError;
        public event PaymentRefusedHandler OnPaymentRefused;
        public event PaymentCancelledHandler OnPaymentCancelled;
        public event PaymentProgressHandler OnPaymentProgress;

        /// <summary>
        /// Only sends the request and returns at once; success, refusal, cancellation and errors
        /// arrive later as events. The refund flag selects the refund transaction type, otherwise
        /// purchase.
        /// </summary>
        public void CollectPayment(string merchantAccountNumber, string referenceId, decimal amount, bool refund)
        {
            AddLog(">> >> RequestPayment");
            // The amount is sent as text. Decimal "G" keeps the value's scale and uses the invariant
            // culture, so 12.50m is sent as "12.50".
            _ociusCtrl.SendTxnRecord(amount.ToString("G", CultureInfo.InvariantCulture), referenceId, merchantAccountNumber, refund ? Ocius.TxnTypes.refund : Ocius.TxnTypes.purchase);
        }

        public void Initialize(string logFile, string ip, int port, string printerName, string receiptFolder, string receiptName)
        {
            AddLog(">> >> Initialize");
            _ip = ip;
            _port = port;
            _logFile = logFile;

            // The event is static, so the handler is attached to the Ocius type rather than to the
            // instance created below. Each further Initialize call adds another subscription, and
            // every message would then be handled once per call.
            Ocius.MessageReceived += new Ocius.MessageReceivedHandler(Ocius_MessageReceived);

            // The terminal address and port come from the caller; the remaining constructor
            // arguments are fixed here.
            _ociusCtrl = new Ocius(Ocius.DeviceTypes.Vx820,
                printerName,
                receiptFolder,
                receiptName,
                _ip,
                "", "",
                _port, 25001, true, true);
        }

        public bool Login(string username, string password, string options)
        {
            AddLog(">> >> Login");
            _userId = username;
            _password = password;
            _options = options;
            // Login(true, ...) logs in and returns the control's result unchanged; Logout sends
            // the same call with false.
            return _ociusCtrl.Login(true, _userId, _password);
        }

        public bool Logout()
        {
            return _ociusCtrl.Login(false, _userId, _password);
        }

        public void CancelPayment()
        {
            AddLog(">> >> CancelPayment");
            // Asks the terminal to cancel the transaction in progress; this method returns nothing
            // and reports no result itself.
            _ociusCtrl.ContinueTxn(Ocius.ContinueActionIDs.CancelTransaction, "");
        }
  
        public void Close()
        {
            AddLog(">> >> Close");
            // The null check lets Close be called before Initialize without throwing.
            if (_ociusCtrl != null) {
                _ociusCtrl.CloseCtrl();
            }
        }

        private void Ocius_MessageReceived(Ocius.StatusMessageArgs msg)
        {
            AddLog(">> >> Ocius_MessageReceived");
            AddLog(">> >> >> StatusCode:" + msg.StatusDescription);
            AddLog(">> >> >> StatusCode:" + msg.StatusCode.ToString());
            AddLog(">> >> >> ScreenMessage:" + msg.ScreenMessage);
            // The response is built for every message, progress ones included, but only the
            // success and refusal branches read it.
            Ocius.TRecordResponse result = Ocius.BuildTxnResponse(msg.Parameters);
            // Checks run in this order and the first match wins. FinalResultReceived, and any
            // other unmatched code with a blank screen message, raise no event.
            if (msg.StatusCode == Ocius.StatusCodes.SuccesfullPayment) {
                AddLog(">> >> >> Successful");
                if (OnPaymentSuccessfull != null) {
                    // Text fields fall back to empty strings so subscribers never see null in
                    // them; Amount goes through GetTransactionOutputField_Decimal, so an empty or
                    // missing total becomes 0.
                    OnPaymentSuccessfull(new PaymentSuccessfullEventArgs() {
                        Amount = GetTransactionOutputField_Decimal(result.TotalTxnValueProcessed),
                        ExpiryDate = result.ExpiryDate ?? "",
                        IssueNo = result.IssueNo ?? "",
                        AuthCode = result.AuthCode ?? "",
                        CaptureMethod = result.CaptureMethod ?? "",
                        CardStartDate = result.StartDate ?? "",
                        CustomerVerificationMethod = result.CustomerVerificationMethod ?? "",
                        Status = (int)result.Result,
                        TerminalId = result.TerminalID ?? "",
                        TranDate = result.TxnDateTime,
                        TranId = result.TransactionID ?? "",
                        CardScheme = result.CardSchemeNo ?? ""
                    });
                }
            } else if (msg.StatusCode == Ocius.StatusCodes.UnsuccesfullPayment) {
                AddLog(">> >> >> UnSuccessful");
                if (OnPaymentRefused != null) {
                    // Same mapping as the success case plus RefusedMessage, which is passed
                    // without the empty-string fallback and can be null.
                    OnPaymentRefused(new PaymentRefusedEventArgs() {
                        Amount = GetTransactionOutputField_Decimal(result.TotalTxnValueProcessed),
                        ExpiryDate = result.ExpiryDate ?? "",
                        IssueNo = result.IssueNo ?? "",
                        AuthCode =  result.AuthCode ?? "",
                        CaptureMethod = result.CaptureMethod ?? "",
                        CardStartDate = result.StartDate ?? "",
                        CustomerVerificationMethod = result.CustomerVerificationMethod ?? "",
                        Status = (int)result.Result,
                        TerminalId = result.TerminalID ?? "",
                        TranDate = result.TxnDateTime,
                        TranId = result.TransactionID ?? "",
                        CardScheme = result.CardSchemeNo ?? "",
                        RefusedMessage = msg.StatusDescription
                    });
                }
            } else if (msg.StatusCode == Ocius.StatusCodes.TransactionCancelled) {
                AddLog(">> >> >> Transaction Cancelled");
                if (OnPaymentCancelled != null) {
                    OnPaymentCancelled(new PaymentCancelledEventArgs() {
                        Message = msg.StatusDescription ?? ""
                    });
                }
            } else if (msg.StatusCode == Ocius.StatusCodes.GeneralError) {
                AddLog(">> >> >> GeneralError");
                if (OnPaymentError != null) {
                    OnPaymentError(new PaymentErrorEventArgs() {
                        Error = msg.StatusDescription ?? ""
                    });
                }
            } else if (msg.StatusCode != Ocius.StatusCodes.FinalResultReceived && !String.IsNullOrWhiteSpace(msg.ScreenMessage)) {
                // Forwards the terminal's screen text as a progress update for any code not
                // handled above.
                AddLog(">> >> >> ProgressMessage");
                ProgressMessage(msg.ScreenMessage);
            }
        }

        private void ProgressMessage(string message)
        {
            // A null message becomes an empty string before it reaches subscribers.
            if (OnPaymentProgress != null) {
                OnPaymentProgress(new PaymentProgressEventArgs() {
                    Message = message ?? ""
                });
            }
        }

        /// <summary>
        /// Builds one long string from the response fields. Each label follows the previous value
        /// with no separator, null values add nothing, and only VGISReference starts a new line.
        /// </summary>
        private string StringFromResponse(Ocius.TRecordResponse response)
        {
            return "" +
                "AccountonFileRegResult:" + response.AccountonFileRegResult +
                "AuthCode:" + response.AuthCode +
                "AuthServerName:" + response.AuthServerName +
                "AVSHouseNumberResult:" + response.AVSHouseNumberResult +
                "AVSPostCodeResult:" + response.AVSPostCodeResult +
                "BarclaycardFreedomDiscValue:" + response.BarclaycardFreedomDiscValue +
                "BarclaycardFreedomRedemptionValue:" + response.BarclaycardFreedomRedemptionValue +
                "CaptureMethod:" + response.CaptureMethod +
                "CardNumberHash:" + response.CardNumberHash +
                "CardSchemeNo:" + response.CardSchemeNo +
                "CashbackValue:" + response.CashbackValue +
                "CharityDonationValue:" + response.CharityDonationValue +
                "CharityMerchantNo:" + response.CharityMerchantNo +
                "CSCResult:" + response.CSCResult +
                "CustomerVerificationMethod:" + response.CustomerVerificationMethod +
                "EFTSeqNumber:" + response.EFTSeqNumber +
                "ExpiryDate:" + response.ExpiryDate +
                "FloorLimit:" + response.FloorLimit +
                "GratuityValue:" + response.GratuityValue +
                "IssueNo:" + response.IssueNo +
                "MerchantNumber:" + response.MerchantNumber +
                "OriginalCashbackValue:" + response.OriginalCashbackValue +
                "OriginalCharityDonationValue:" + response.OriginalCharityDonationValue +
                "OriginalGratuityValue:" + response.OriginalGratuityValue +
                "OriginalTxnCurrencyCode:" + response.OriginalTxnCurrencyCode +
                "OriginalTxnValue:" + response.OriginalTxnValue +
                "PAN:" + response.PAN +
                "ReferralTelNo:" + response.ReferralTelNo +
                "Result:" + response.Result.ToString() +
                "SchemeName:" + response.SchemeName +
                "StartDate:" + response.StartDate +
                "TerminalID:" + response.TerminalID +
                "TerminateLoop:" + response.TerminateLoop +
                "TokenID:" + response.TokenID +
                "TotalTxnValueProcessed:" + response.TotalTxnValueProcessed +
                "Trac1DisData:" + response.Trac1DisData +
                "TransactionID:" + response.TransactionID +
                "TxnCurrencyCode:" + response.TxnCurrencyCode +
                "TxnDateTime:" + response.TxnDateTime.ToString() + Environment.NewLine +
                "VGISReference:" + response.VGISReference;
        }

        private decimal GetTransactionOutputField_Decimal(string field)
        {
            // Only an empty string maps to 0. Non-numeric text makes Convert.ToDecimal throw
            // inside the message callback, where nothing catches it. The terminal writes a decimal
            // point whatever the machine's culture.
            if (field == String.Empty)
                return 0.0M;

            // Convert.ToDecimal returns 0 for a null string, so a missing field also gives 0;
            // whitespace-only text throws FormatException.
            return Convert.ToDecimal(field, CultureInfo.InvariantCulture);
        }

        public void AddLog(string message)
        {
            // Only the empty string turns logging off. A null path, as before Initialize sets it,
            // reaches File.AppendText and throws, and the catch below swallows that.
            if (_logFile == String.Empty)
                return;

            // Each call opens the file, appends one line and closes it, so nothing stays open
            // between messages. Any exception inside the try is swallowed, so logging never stops
            // a payment call or callback.
            try {
                DateTime dt = DateTime.Now;
                StreamWriter sw = File.AppendText(_logFile);
                // Date and time use the machine's current culture and local time and are joined
                // without a space.
                sw.WriteLine(dt.ToShortDateString() + dt.ToLongTimeString() + " >> " + message);
                sw.Close();
                sw.Dispose();
            } catch { }
        }
    }
}
