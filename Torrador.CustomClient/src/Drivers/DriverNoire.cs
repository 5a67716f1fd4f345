/*
 * Drives a networked payment terminal through one shared NoireClient. DeviceInitialize must run
 * first, because it builds that client, checks that the device answers and starts a three-second
 * polling timer. On each timer tick the terminal is queried, and a failed response code or any set
 * status flag becomes a user notification. RequestPayment builds a card payment request, sends it
 * through the same client, reports the outcome by raising the processed, refused or error event,
 * and then checks the returned status flags. Logging and the diagnostics dialog also go through
 * the client, so they too depend on initialization having run.
 */
using Torrador.CustomClient.UI;
using Torrador.Win.DeviceHandling.Devices;
using System;
using System.Windows.Forms;
namespace Torrador.CustomClient.Drivers
{
    public class DriverNoire : Noire, IDriver, IHasExtraConfig, ISupportsNotifyMessage
    {
        #region Fields
        /// <summary>
        /// formatTransactionRef cuts any merchant reference of this length or more down to its last
        /// six characters.
        /// </summary>
        private const int MAX_TRANS_REF_LENGTH = 6;

        /// <summary>
        /// Created in DeviceInitialize and then shared by polling, payments, logging and the
        /// diagnostics form; it stays null until that call.
        /// </summary>
        private NoireClient _httpClient;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread and each synchronous status query
        /// holds that thread until it returns.
        /// </summary>
        private Timer _timer;
        #endregion
        /// <summary>
        /// Raised through raiseNotifyMessage for polling failures and terminal status flags; with
        /// no subscriber the message is simply dropped.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region Events
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        #endregion

        // Operation Variables
        private int _tranId = 1;
        #region Information
        public DriverNoire()
        {
        }

        public override string ToFriendlyName()
        {
            return "Noire";
        }

        public override string GetDeviceDetails()
        {
            // Terminal address and id joined by " - "; GetDeviceDescription returns the same text.
            return string.Format("{0} - {1}", TerminalIpAddress, TerminalId);
        }

        public override string GetDeviceDescription()
        {
            return string.Format("{0} - {1}", TerminalIpAddress, TerminalId);
        }
        #endregion

        #region Lifecycle
        public void DeviceInitialize()
        {
            // If building the client or the alive check throws, the timer is never started and the
            // error is rethrown as DriverInitialisationFailure with the terminal address.
            try
            {
                // This ensures the ip address and port are formatted correctly
                Timeout = Timeout;

                _httpClient = new NoireClient(this);

                // Check it's alive
                _httpClient.IsAlive();

                // Polling begins only after the alive check has returned without throwing; from
                // then on a tick queries the terminal every 3000 ms.
                _timer = new Timer();
                _timer.Interval = 3000;
                _timer.Tick += new EventHandler(_timer_Tick);
                _timer.Enabled = true;
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(string.Format("Failed to connect to Noire Payment Device. Ip Address: {0}. Message: {1}. Please check the device is turned ON.", TerminalIpAddress, ex.Message));
            }
        }

        /// <summary>
        /// The timer is disabled at the start of the tick and enabled again when the query ends, so
        /// status queries do not overlap.
        /// </summary>
        void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Enabled = false;

            try
            {
                NoireClientQueryResponse resp = _httpClient.Query();

                // Any code other than the exact string "000" counts as a failed query.
                if (!resp.IsSuccess)
                {
                    // ResponseCodeInteger throws on an empty or non-numeric code, so in that case
                    // the catch below reports the failure instead of the generic message.
                    int respCode = resp.ResponseCodeInteger;

                    raiseNotifyMessage("ERROR: Unexpected Response Code from Query.");
                }

                // Status flags are examined even when the response code failed.
                if (resp.HasAppStatusCode)
                    handleAppStatusCode(resp.AppStatusCode);
            }
            catch (Exception ex)
            {
                raiseNotifyMessage(string.Format("ERROR: Unable to query Noire device. {0}", ex.Message));
            }
            finally
            {
                // This runs after both success and failure, so polling resumes even after the
                // query throws.
                _timer.Enabled = true;
            }
        }

        public void DeviceTerminate()
        {
        }
        #endregion

        #region Operations
        public override void Login(string userId, string password, string options)
        {
            // Not Implemented
        }

        public override void Logout()
        {
            // Not Implemented
        }

        public override void CancelPayment()
        {
            // Not Implemented
        }

        public override void RequestPayment(String merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, Boolean refund)
        {
            // Delegates to the full overload with every optional flag off, an empty account id and
            // RegisterAccountOnFileRequest.Register.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, RegisterAccountOnFileRequest.Register);
        }

        public override void RequestPayment(String merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, Boolean refund, Boolean offline, Boolean forceOnline, Boolean cardholderNotPresent, Boolean authoriseOnly, Boolean continuousAuthority, Boolean recoveredTransaction, Boolean allowZeroValuePreAuth, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting, string accountId, PinpadCardType cardType)
        {
            // Delegates to the full overload with RegisterAccountOnFileRequest.Register.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.Register);
        }

        /// <summary>
        /// Of all the flags, only cardholderNotPresent and refund change the request, by choosing
        /// the transaction type. A response code of "000" raises OnPaymentProcessed and any other
        /// code raises OnPaymentRefused. Any exception raises OnPaymentError, including the one
        /// thrown by a null merchantReference. An event with no subscriber is skipped together with
        /// its log line.
        /// </summary>
        public void RequestPayment(String merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, Boolean refund, Boolean offline, Boolean forceOnline, Boolean cardholderNotPresent, Boolean authoriseOnly, Boolean continuousAuthority, Boolean recoveredTransaction, Boolean allowZeroValuePreAuth, Boolean unattendedDevice, Boolean electronicCommerce, Boolean cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            AddLog("Recieved Request Payment");

            try
            {
                NoireCardPaymentRequest request = new NoireCardPaymentRequest();
                request.TransactionType = getTransactionType(cardholderNotPresent, refund);
                // Keeps at most the last six characters of the merchant reference.
                request.RefNumber = formatTransactionRef(merchantReference);
                request.Amount = amount;
                // The request's TranId is filled from the merchant account number.
                request.TranId = merchantAccountNumber;
                request.PrintReceipt = true;

                // Blocking call; the response it returns decides which event is raised below.
                NoireCardPaymentResponse response = _httpClient.CollectPayment(request);

                if (response.IsSuccess)
                {
                    if (OnPaymentProcessed != null)
                    {
                        // The zero amounts and empty strings fill argument positions for which the
                        // terminal response supplies no value.
                        PaymentProcessedEventArgs args = new PaymentProcessedEventArgs(
                         this,
                         response.TotalAmount,
                         (decimal)0.00,
                         (decimal)0.00,
                         response.CardExpiryDate,
                         "", // Invoice
                         "", // Voucher                     
                         response.Date,
                         response.MerchantNumber,
                         response.TerminalId,
                         response.CardBrand,
                         (decimal)0.00,
                         "",
                         response.AuthCode,
                         "", // PAN
                         response.CardEntryMethod

                        );

                        OnPaymentProcessed(this, args);

                        AddLog(">> Raised Payment Processed Event");
                    }
                }
                else
                {
                    if (OnPaymentRefused != null)
                    {
                        PaymentRefusedEventArgs args = new PaymentRefusedEventArgs(
                            this,
                           (OciusTransactionResult)response.ResponseCodeInteger,
                           response.TotalAmount,
                             (decimal)0.00,
                             (decimal)0.00,
                             "",
                             "",
                             "", // Invoice
                             response.DateTime,
                             response.MerchantNumber,
                             response.TerminalId,
                             "",
                             (decimal)0.00,
                             "",
                             response.AuthCode,
                             "",
                             response.CardEntryMethod,
                             ""
                           );
                        OnPaymentRefused(this, args);

                        AddLog(">> Raised Payment Refused Event");
                    }
                }

                // Status flags are handled after the payment event whatever the outcome, but they
                // are skipped when an exception was thrown earlier in the try.
                if (response.HasAppStatusCode)
                    handleAppStatusCode(response.AppStatusCode);
            }
            catch (Exception ex)
            {
                AddLog(">> ERROR - " + ex.Message);

                if (OnPaymentError != null)
                {
                    // The exception message is passed to subscribers unchanged.
                    PaymentErrorEventArgs args = new PaymentErrorEventArgs(this, ex.Message);
                    OnPaymentError(this, args);

                    AddLog(">> Raised Payment Error Event");
                }
            }

            AddLog("Finished Request");
        }

        /// <summary>
        /// Reads the status value as a set of bits and raises a notification for each recognised
        /// bit, so one code can report several conditions. For example, 264 (256 + 8) reports both
        /// the host 1 download failure and the business day not being closed.
        /// </summary>
        private void handleAppStatusCode(NoireAppStatusCode statusCode)
        {
            string message = "";
            if (((int)statusCode & 1) == 1)
            {
                message += "ERROR: The Terminal has not been initialized. This can be done from the device Diagnostics in the custom client.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 2) == 2)
            {
                message += "WARNING: The automatic download did not start. The device is still functional.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 4) == 4)
            {
                message += "ERROR: The update on the device failed. The device needs servicing.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 8) == 8)
            {
                message += "ERROR: Failure trying to download Host 1 Parameters.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 16) == 16)
            {
                message += "ERROR: Failure trying to download Host 2 Parameters.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 32) == 32)
            {
                message += "There is already a transaction in progress.";
                raiseNotifyMessage(message);
            }

            // When both host download bits are set, a combined notification follows the two
            // separate ones, so 24 (8 + 16) gives three host-related notifications.
            if (((int)statusCode & 8) == 8 && ((int)statusCode & 16) == 16)
            {
                message += "ERROR: A failure happened when the terminal was trying to download Host 1 and Host 2 parameters.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 64) == 64)
            {
                message += "The terminal is waiting for additional input.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 256) == 256)
            {
                message += "WARNING: The Business Day not closed.";
                raiseNotifyMessage(message);
            }

            if (((int)statusCode & 512) == 512)
            {
                message += "WARNING: The Business Day is full.";
                raiseNotifyMessage(message);
            }

            // Bit 128, or any value of 1024 or more, counts as unrecognised, and the raw number is
            // appended to the notification text.
            if (((int)statusCode & 128) == 128 || (int)statusCode >= 1024)
            {
                message += ("Unexpected Response recieved. The device may need service." + ((int)statusCode).ToString());
                raiseNotifyMessage(message);
            }
        }

        /// <summary>
        /// Maps the two flags onto four transaction types: cardholderNotPresent picks the
        /// customer-not-present variants, and refund picks the refund variants.
        /// </summary>
        private NoireTransactionType getTransactionType(bool cardholderNotPresent, bool refund)
        {
            if (cardholderNotPresent)
            {
                if (!refund)
                {
                    return NoireTransactionType.CustomerNotPresentPurchase;
                }
                else
                {
                    return NoireTransactionType.CustomerNotPresentRefund;
                }
            }
            else
            {
                if (!refund)
                {
                    return NoireTransactionType.Purchase;
                }
                else
                {
                    return NoireTransactionType.Refund;
                }

            }
        }

        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            // Not Implemented
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Does nothing when no handler is attached; the source name passed to handlers is always
        /// "Noire".
        /// </summary>
        private void raiseNotifyMessage(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("Noire", message));
            }
        }

        /// <summary>
        /// Requires DeviceInitialize to have run first, because logging goes through the client
        /// created there.
        /// </summary>
        public void AddLog(string message)
        {
            _httpClient.AddLog(message);
        }

        /// <summary>
        /// Shows the diagnostics form modally over the shared client and disposes the form once it
        /// closes; the client must already exist.
        /// </summary>
        public void ExtraConfigure()
        {
            using (frmNoireExtraConfig frm = new frmNoireExtraConfig())
            {
                frm.InitializeMe(_httpClient);

                frm.ShowDialog();
            }
        }

        public string ExtraConfigLabel
        {
            get{
                return "Diagnostics";
            }
        }

        /// <summary>
        /// A reference of six or more characters is cut to its last six, so "ORDER12345" becomes
        /// "R12345". Shorter references, including empty ones, pass through unchanged, and a null
        /// reference throws here.
        /// </summary>
        private string formatTransactionRef(string merchantRef)
        {
            if (merchantRef.Length > 0 && merchantRef.Length >= MAX_TRANS_REF_LENGTH)
            {
                return merchantRef.Substring(merchantRef.Length - MAX_TRANS_REF_LENGTH);
            }
            else
            {
                return merchantRef;
            }
        }
        #endregion
    }
}
