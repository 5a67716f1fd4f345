/*
 * Drives a card pinpad reached over TCP and reports every outcome through events rather than
 * return values. DeviceInitialize builds one communicator from IpAddress with a transaction port
 * and a status port, and every later call uses it, so it must run first. Login, payment, token
 * registration and custom commands each follow the same path: ValidatePinpadRequest checks both
 * sockets and any open form, then a modal form is shown over the communicator, then the form is
 * cleaned up and its field nulled in finally. The form fields double as busy flags, which is how a
 * second request made while one is open gets rejected. After the pinpad form closes,
 * handleTransactionResponse turns its result into a cancelled, token, approved or refused event.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.IO;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Implements the pinpad driver on top of the OciusPayware base class, which supplies
    /// IpAddress, TxnPort, StatusPort and Logfile, and adds an extra configuration dialog through
    /// IHasExtraConfig.
    /// </summary>
    public class DriverOciusPayware : OciusPayware , IDriver, IHasExtraConfig
    {
        /// <summary>
        /// Created only by DeviceInitialize; every request method and ValidatePinpadRequest
        /// dereference it without a null check.
        /// </summary>
        OciusPaywareCommunicator _ocisuCommunicator = null;
        /// <summary>
        /// Each form field is non-null only while its dialog is showing, so IsAnyUserFormDisplayed
        /// reads these three fields as the driver's busy state.
        /// </summary>
        frmOciusPaywarePinpad _frmOciusPaywarePinpad = null;
        frmOciusPaywareReports _frmOciusPaywareReports = null;
        frmOciusPaywareLogin _frmOciusLogin = null;

        /// <summary>
        /// Recorded by Login once validation has passed, before the login form is shown, so they
        /// hold the latest attempt even if that login fails.
        /// </summary>
        string _userId = null;
        string _password = null;

        public string ExtraConfigLabel
        {
            get
            {
                return "Configure";
            }
        }

        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event CustomCommandCallBackHandler OnCustomCommandCallBack;
        /// <summary>
        /// Not an override like the others; DisplayMessageToUser raises it for notices that are not
        /// payment outcomes.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;
        public override event SavePaymentDataHandler OnSavePaymentData;

        public DriverOciusPayware()
        {
        }

        public override string ToFriendlyName()
        {
            return "OciusPayware";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("OciusPayware {0}:{1}", IpAddress, TxnPort);
        }

        public override string GetDeviceDescription()
        {
            return IpAddress;
        }

        /// <summary>
        /// IPAddress.Parse accepts only a literal address, so a host name or malformed text throws
        /// FormatException here and no communicator is created. Both endpoints share the address
        /// and differ only in port.
        /// </summary>
        public void DeviceInitialize()
        {
            System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IpAddress), TxnPort);
            System.Net.IPEndPoint endPointStatus = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(IpAddress), StatusPort);
            _ocisuCommunicator = new OciusPaywareCommunicator(endPoint, endPointStatus, Logfile);
        }

        /// <summary>
        /// The null check lets terminate run safely even when DeviceInitialize never did.
        /// </summary>
        public void DeviceTerminate()
        {
            if (_ocisuCommunicator != null)
            {
                _ocisuCommunicator.CloseCtrl();
            }
        }

        /// <summary>
        /// A validation failure or a failed login is reported as a payment error event, while a
        /// successful login raises no event at all.
        /// </summary>
        public override void Login(string userId, string password, string options)
        {
            string errorMessage = ValidatePinpadRequest();
            if (Utility.ContainsData(errorMessage))
            {
                RaisePaymentErrorEvent(errorMessage);
                return;
            }

            _userId = userId;
            _password = password;

            // Assigned before the try so that the finally block can always clean it up, and so
            // that IsLoginInProgress reports true for the whole time the dialog is open.
            _frmOciusLogin = new frmOciusPaywareLogin();
            try
            {
                _frmOciusLogin.TopMost = true;
                _frmOciusLogin.Initialize(_ocisuCommunicator, userId, password);
                _frmOciusLogin.ShowDialog();
                // The dialog has closed by this point, so LoginSucess and ErrorMessage reflect
                // what happened inside it.
                if (!_frmOciusLogin.LoginSucess)
                {
                    RaisePaymentErrorEvent(_frmOciusLogin.ErrorMessage);
                    return;
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message);
                return;
            }
            finally
            {
                // Runs after a success, after an early return and after a caught exception alike;
                // nulling the field is what clears the login busy flag.
                _frmOciusLogin.Cleanup();
                _frmOciusLogin.Dispose();
                _frmOciusLogin = null;
            }
        }

        public override void Logout()
        {
            // Calls the communicator directly without ValidatePinpadRequest, so it is not blocked
            // by an open form or a connected socket.
            _ocisuCommunicator.Logout();
        }

        public override void CancelPayment()
        {
        }

        /// <summary>
        /// Forwards with every extra flag false and NotSet, so a call through this overload is
        /// always an ordinary payment and never a registration.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, RegisterAccountOnFileRequest.NotSet);
        }

        /// <summary>
        /// Forwards with RegisterAccountOnFileRequest.NotSet; the cardType argument is not passed
        /// on.
        /// </summary>
        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.NotSet);
        }

        /// <summary>
        /// Of its many parameters, only amount, refund, merchantReference, cardholderNotPresent and
        /// registerAccountOnFile reach the pinpad form. Unlike Login, a failed validation here is
        /// reported as a cancellation.
        /// </summary>
        public void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            AddLog("RequestPayment");
            string errorMessage = ValidatePinpadRequest();
            if (Utility.ContainsData(errorMessage))
            {
                RaisePaymentCancelledEvent(errorMessage);
                return;
            }

            // A zero or negative amount is refused unless this is a registration. For example,
            // amount 0 with NotSet is cancelled, while amount 0 with RegisterOnly, as RequestToken
            // sends, goes on.
            if (amount <= 0.00M && registerAccountOnFile != RegisterAccountOnFileRequest.RegisterOnly)
            {
                RaisePaymentCancelledEvent("Please enter an amount greater than zero.");
                return;
            }

            _frmOciusPaywarePinpad = new frmOciusPaywarePinpad();
            try
            {
                bool registerOnly = registerAccountOnFile == RegisterAccountOnFileRequest.RegisterOnly;
                _frmOciusPaywarePinpad.TopMost = true;
                _frmOciusPaywarePinpad.Initialize(_ocisuCommunicator, amount, refund, merchantReference, cardholderNotPresent, registerOnly);
                _frmOciusPaywarePinpad.ShowDialog();
                // Runs inside the try, so an exception thrown by any event handler it invokes is
                // caught below and reported as a payment error.
                handleTransactionResponse(_frmOciusPaywarePinpad.Result, _frmOciusPaywarePinpad.ErrorMessage);
            }
            catch(Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                // Unlike Login, the reported message carries the stack trace as well.
                RaisePaymentErrorEvent(ex.Message + ex.StackTrace);
                return;
            }
            finally
            {
                _frmOciusPaywarePinpad.Cleanup();
                _frmOciusPaywarePinpad.Dispose();
                _frmOciusPaywarePinpad = null;
            }
        }

        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            // A token request is a zero-amount payment sent with RegisterOnly, which both skips
            // the amount check and makes the form run a registration; customerNotPresent is the
            // only caller value besides the references that changes the request.
            decimal amount = 0.00M; decimal cashbackAmount = 0.00M; bool refund = false; bool offline = false; bool forceOnline = false; bool cardholderNotPresent = customerNotPresent; bool authoriseOnly = false; bool continuousAuthority = false; bool recoveredTransaction = false;
            bool allowZeroValuePreAuth = false; bool unattendedDevice = false; bool electronicCommerce = false; bool cnpBetting = false;
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.RegisterOnly);
        }

        /// <summary>
        /// An empty Logfile turns logging off. Any other failure, such as a null path or an IO
        /// error, is swallowed by the empty catch so that logging cannot interrupt a payment flow.
        /// </summary>
        public void AddLog(string message)
        {
            if (Logfile == string.Empty) return;

            try
            {
                StreamWriter eSW = File.AppendText(Logfile);
                eSW.WriteLine(message);
                eSW.Close();
                eSW.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// An empty command is answered through the callback with its flag set true and never
        /// reaches the pinpad. A validation failure, however, is sent as a payment error rather
        /// than through the callback.
        /// </summary>
        public override void RequestCustomCommand(string command)
        {
            if (!Utility.ContainsData(command))
            {
                if (OnCustomCommandCallBack != null)
                {
                    OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, true, "Command is empty"));
                }
                return;
            }

            string errorMessage = ValidatePinpadRequest();
            if (Utility.ContainsData(errorMessage))
            {
                RaisePaymentErrorEvent(errorMessage);
                return;
            }

            // The callback with flag false is raised only after the reports dialog closes without
            // throwing.
            _frmOciusPaywareReports = new frmOciusPaywareReports();
            try
            {
                _frmOciusPaywareReports.TopMost = true;
                _frmOciusPaywareReports.Initialize(_ocisuCommunicator, command);
                _frmOciusPaywareReports.ShowDialog();

                if (OnCustomCommandCallBack != null)
                {
                    OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, false, "Command triggered"));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message + ex.StackTrace);
                return;
            }
            finally
            {
                _frmOciusPaywareReports.Cleanup();
                _frmOciusPaywareReports.Dispose();
                _frmOciusPaywareReports = null;
            }
        }

        /// <summary>
        /// Same flow as the single-argument overload, except that raiseCallBack gates both
        /// callbacks and that validation failures and exceptions go to DisplayMessageToUser instead
        /// of payment error events.
        /// </summary>
        public void RequestCustomCommand(string command, bool raiseCallBack)
        {
            if (!Utility.ContainsData(command))
            {
                if (raiseCallBack && OnCustomCommandCallBack != null)
                {
                    OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, true, "Command is empty"));
                }
                return;
            }

            string errorMessage = ValidatePinpadRequest();
            if (Utility.ContainsData(errorMessage))
            {
                DisplayMessageToUser(errorMessage);
                return;
            }

            _frmOciusPaywareReports = new frmOciusPaywareReports();
            try
            {
                _frmOciusPaywareReports.TopMost = true;
                _frmOciusPaywareReports.Initialize(_ocisuCommunicator, command);
                _frmOciusPaywareReports.ShowDialog();

                if (raiseCallBack && OnCustomCommandCallBack != null)
                {
                    OnCustomCommandCallBack(this, new CustomCommandCallBackEventArgs(this, false, "Command triggered"));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message + ex.StackTrace);
                DisplayMessageToUser(ex.Message + ex.StackTrace);
                return;
            }
            finally
            {
                _frmOciusPaywareReports.Cleanup();
                _frmOciusPaywareReports.Dispose();
                _frmOciusPaywareReports = null;
            }
        }

        /// <summary>
        /// Return Error message only for error conditions
        /// </summary>
        private string ValidatePinpadRequest()
        {
            // Checks in a fixed order, status socket, then transaction socket, then open forms,
            // and returns the first problem found or an empty string; callers test the result with
            // Utility.ContainsData.
            if (_ocisuCommunicator.IsStatusSocketConencted())
            {
                return "Status port already connected. Please wait. If error perists, please restart Custom Client and FOH in correct order.";
            }
            if (_ocisuCommunicator.IsTxnSocketConencted())
            {
                return "There is a transaction already in progress. Please wait. If error perists, please restart Custom Client and FOH in correct order.";
            }
            // IsAnyUserFormDisplayed notifies the user itself, so a request blocked by an open
            // form produces that notice as well as the message returned here.
            if (IsAnyUserFormDisplayed())
            {
                return "Another command in progress. Try again later.";
            }
            return "";
        }

        public void ExtraConfigure()
        {
            // The using block disposes the configuration form once its dialog closes; unlike the
            // other dialogs, it is not tracked in a field, so ValidatePinpadRequest does not see
            // it.
            using (frmOciusPaywareConfiguration frmPinpadApiConfig = new frmOciusPaywareConfiguration())
            {
                frmPinpadApiConfig.SetOciusPaywareCommunicator(_ocisuCommunicator, this);
                frmPinpadApiConfig.ShowDialog();
            }
        }

        /// <summary>
        /// Subscribers are notified only if there are any, but the message is logged either way.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("OciusPayware", message));
            }

            AddLog(message);
        }

        /// <summary>
        /// Normalises text for event arguments: anything Utility.ContainsData treats as empty
        /// becomes "", and everything else is trimmed, so " 1234 " becomes "1234".
        /// </summary>
        string Optimize(string data)
        {
            if (!Utility.ContainsData(data)) return "";
            return data.Trim();
        }

        /// <summary>
        /// The token event gets start date, merchant and amount fields as empty strings or zero;
        /// only the card, terminal, auth, verification, capture and token values come from the
        /// response.
        /// </summary>
        void RaiseCardRegisteredSuccessEvent(string cardNo, string expiryDate, string startDate, string merchantNo, DateTime tranTime, string terminalId, string cardType, string authCode, string verification, string captureMethod, string tokenId)
        {
            if (OnTokenGenerated != null)
            {
                OnTokenGenerated(this, new TokenGeneratedEventArgs(this, Optimize(cardNo), Optimize(expiryDate), "", "", tranTime, "", Optimize(terminalId), Optimize(cardType), 0.00M, "", Optimize(authCode), Optimize(verification), Optimize(captureMethod), Optimize(tokenId)));
                AddLog(">> Raised Payment Processed Event");
            }
        }

        void RaiseCardRegisteredFailureEvent(string cardNo, string expiryDate, string startDate, string merchantNo, DateTime tranTime, string terminalId, string cardType, string authCode, string verification, string captureMethod)
        {
            if (OnTokenRefused != null)
            {
                // The result is always reported as Declined, and the token field is left empty.
                OnTokenRefused(this, new TokenRefusedEventArgs(this, OciusTransactionResult.Declined, Optimize(cardNo), Optimize(expiryDate), "", "", tranTime, "", Optimize(terminalId), Optimize(cardType), 0.00M, "", Optimize(authCode), Optimize(verification), Optimize(captureMethod), ""));
                AddLog(">> Raised Payment Processed Event");
            }
        }

        void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode
            , string cardNo, string expiryDate, string startDate, string merchantNo, string verificationMethod, string captureMethod)
        {
            if(OnPaymentProcessed != null)
            {
                PaymentProcessedEventArgs eventArgs = new PaymentProcessedEventArgs(this, amount, 0.00M, 0.00M, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType), 0.00M, "", Optimize(authCode), Optimize(verificationMethod), Optimize(captureMethod));
                OnPaymentProcessed(this, eventArgs);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        /// <summary>
        /// The refusal reason joins the numeric code and trimmed message, so code 5 with " Not
        /// authorised " becomes "5: Not authorised".
        /// </summary>
        void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode
            , string cardNo, int responseCode, string errorMessage)
        {
            if(OnPaymentRefused != null)
            {
                PaymentRefusedEventArgs eventArgs = new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined, amount, 0.00M, 0.00M, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType), 0.00M, "", Optimize(authCode), "", Optimize(cardType), Convert.ToString(responseCode) + ": " + Optimize(errorMessage));
                OnPaymentRefused(this, eventArgs);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        /// <summary>
        /// Both the event and the log line depend on having a subscriber, so with no handler
        /// attached an error leaves no trace in the log here.
        /// </summary>
        void RaisePaymentErrorEvent(string message)
        {
            if(OnPaymentError != null)
            {
                PaymentErrorEventArgs eventArgs = new PaymentErrorEventArgs(this, message);
                OnPaymentError(this, eventArgs);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        /// <summary>
        /// As with the error event, the log line is written only when a handler is attached.
        /// </summary>
        void RaisePaymentCancelledEvent(string message)
        {
            if (OnPaymentCancelled != null)
            {
                PaymentCancelledEventArgs eventArgs = new PaymentCancelledEventArgs(this, message);
                OnPaymentCancelled(this, eventArgs);
                AddLog(">> Raised Payment Cancelled Event:"+message);
            }
        }

        /// <summary>
        /// Every string argument is normalised through Optimize before the event args are built.
        /// </summary>
        void RaiseSavePaymentDataEvent(DateTime tranDate, string transactionId, string orderID, bool isApproved, decimal amount, string authCode, string data, string transactionType, bool isRecovered, string merchantReference, string terminalID)
        {
            if (OnSavePaymentData != null)
            {
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, Optimize(data), tranDate, Optimize(transactionId), Optimize(orderID), isApproved, amount, Optimize(authCode), Optimize(transactionType), isRecovered, Optimize(merchantReference), Optimize(terminalID)));
            }
        }

        /// <summary>
        /// Picks one outcome in order: an error message from the form means cancelled, then a
        /// cancelled response, then a registration result, then approved or refused. The
        /// transaction date is the local time at handling, not a value taken from the response.
        /// </summary>
        void handleTransactionResponse(OciusPaywareTransactionResult response, string errorMessage)
        {
            if (Utility.ContainsData(errorMessage))
            {
                RaisePaymentCancelledEvent(errorMessage);
                return;
            }

            if (response.IsCancelled)
            {
                // A response message is appended after a colon, so "Timeout" gives
                // "Cancelled:Timeout" and an empty one gives just "Cancelled".
                RaisePaymentCancelledEvent("Cancelled" + (Utility.ContainsData(response.ErrorMessage) ? ":" + response.ErrorMessage : ""));
                return;
            }

            decimal amount = response.Amount; DateTime tranDate = DateTime.Now; string terminalId = response.TerminalId; string cardType = response.IssuerName;
            string authCode = response.AuthorizationCode; string transactionType = response.TransactionType; string cardNo = response.Pan; string verificationMethod = response.VerificationMethod;
            bool isApproved = response.SuccessfullPayment; string transactionId = response.TransactionNumber; string captureMethod = response.CaptureMethod; string RTMessage = response.ErrorMessage; string merchantReference = response.TorradorReference;
            string expirydate = response.ExpiryDate; string tokenId = response.TokenId;
            int responseCode = response.ResponseCode;
            if (response.RegisterOnly)
            {
                if (isApproved)
                {
                    RaiseCardRegisteredSuccessEvent(cardNo, expirydate, "", "", tranDate, terminalId, cardType, authCode, verificationMethod, captureMethod, tokenId);
                }else
                {
                    RaiseCardRegisteredFailureEvent(cardNo, expirydate, "", "", tranDate, terminalId, cardType, authCode, verificationMethod, captureMethod);
                }
                // Returning here means a registration never raises the save-payment-data event.
                return;
            }
            else
            {
                if (isApproved)
                {
                    RaisePaymentApprovedEvent(amount, tranDate, terminalId, cardType, authCode, cardNo, "", "", "", verificationMethod, captureMethod);
                }
                else
                {
                    RaisePaymentRefusedEvent(amount, tranDate, terminalId, cardType, authCode, cardNo, responseCode, RTMessage);
                }
            }

            // Reached only for payments, whether approved or refused. merchantReference fills both
            // the order id and the merchant reference, the data field is always empty, and
            // isRecovered is always false.
            RaiseSavePaymentDataEvent(tranDate, transactionId, merchantReference, isApproved, amount, authCode ?? "", "", transactionType, false, merchantReference, terminalId);
        }

        /// <summary>
        /// Each of these three checks reads the matching form field, which is set for exactly the
        /// span between form creation and the finally block.
        /// </summary>
        bool IsTransactionInProgress()
        {
            return _frmOciusPaywarePinpad != null;
        }

        bool IsLoginInProgress()
        {
            return _frmOciusLogin != null;
        }

        bool IsCustomCommandInProgress()
        {
            return _frmOciusPaywareReports != null;
        }

        /// <summary>
        /// Reports the first busy form it finds, in the order pinpad, login, reports, sending the
        /// user a notice for it before returning true.
        /// </summary>
        bool IsAnyUserFormDisplayed()
        {
            if (IsTransactionInProgress())
            {
                DisplayMessageToUser("Transaction in progress - Try again later.");
                return true;
            }
            if (IsLoginInProgress())
            {
                DisplayMessageToUser("Existing login in progress. Try again later.");
                return true;
            }
            if (IsCustomCommandInProgress())
            {
                DisplayMessageToUser("Another command in progress. Try again later.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes straight to the communicator with no validation, so DeviceInitialize must have
        /// run first.
        /// </summary>
        public void ConnectStatus()
        {
            _ocisuCommunicator.StatusSocketConnect();
        }
    }
}
