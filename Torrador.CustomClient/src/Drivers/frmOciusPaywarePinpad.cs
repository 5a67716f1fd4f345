/*
 * Runs one pinpad card transaction (sale, refund or token registration) as a dialog that follows
 * status and transaction messages from an OciusPaywareCommunicator. Initialize must run before the
 * form is shown: it seeds Result and stores the communicator, which OnShown then subscribes to
 * before connecting the status socket. The first Ready status sends the transaction record; later
 * statuses either continue automatically, ask the operator through the Yes/No/Ok buttons, or close
 * the dialog with an error. The last status code is kept in _continueOn so the button handlers
 * know which continue action to send, and a transaction message fills Result and normally closes
 * the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Torrador.CustomClient.Drivers
{
    public partial class frmOciusPaywarePinpad : Form
    {
        #region Variables

        /// <summary>
        /// Supplied by Initialize; every handler, the button clicks and Cleanup call through it, so
        /// it must be set before the form is shown.
        /// </summary>
        public OciusPaywareCommunicator _ociusPaywareCommunicator;
        /// <summary>
        /// Set only by CloseMe; OnFormClosing cancels a user-initiated close while this is false,
        /// so only code paths can close the dialog.
        /// </summary>
        bool _closeMe;
        /// <summary>
        /// The last status code from the status stream. The button handlers map it to a continue
        /// action; while it is null (no status yet), clicks do nothing.
        /// </summary>
        StatusCodes? _continueOn;
        /// <summary>
        /// Stops the transaction record being sent again if Ready is reported more than once.
        /// </summary>
        bool _transactionRequestSent = false;
        /// <summary>
        /// The transaction record kept from a ConfirmAuthCode message that did not end the loop.
        /// GetValidationCheckMessage reads it to add AVS/CSC results to the auth-code prompt, and
        /// each new transaction message clears it.
        /// </summary>
        TRecordResponse _confirmAuthTRecord;
        #endregion

        #region Properties

        /// <summary>
        /// Outcome handed back to the caller. It holds the request values from Initialize, card
        /// details from the transaction message, and the flags and error text set by the handlers.
        /// </summary>
        public OciusPaywareTransactionResult Result { get;  set; }
        /// <summary>
        /// Set only when connecting the status socket throws in OnShown; other failures write to
        /// Result.ErrorMessage instead.
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion        

        #region Constructor
        public frmOciusPaywarePinpad()
        {
            InitializeComponent();        
        }
        #endregion

        #region Public Methods
        

        /// <summary>
        /// Resets Result for a new request and keeps the communicator for OnShown. TransactionType
        /// gives registerOnly priority over refund: registerOnly=true, refund=true gives "TOKEN";
        /// registerOnly=false, refund=true gives "REFUND"; both false gives "SALE".
        /// </summary>
        public void Initialize(OciusPaywareCommunicator ociusPaywareCommunicator, decimal amount, bool refund, string reference, bool cardholderNotPresent, bool registerOnly)
        {
            _confirmAuthTRecord = null;
            Result = new OciusPaywareTransactionResult();
            Result.Amount = amount;
            Result.TorradorReference = reference;
            Result.Refund = refund;
            Result.CardHolderNotPresent = cardholderNotPresent;
            Result.RegisterOnly = registerOnly;
            Result.ErrorMessage = "";
            Result.TransactionType = registerOnly ? "TOKEN" : refund ? "REFUND" : "SALE";
            _ociusPaywareCommunicator = ociusPaywareCommunicator;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A transaction-socket failure ends the dialog as cancelled and passes on the socket's
        /// message.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
        {
            Result.IsCancelled = true;
            Result.ErrorMessage = e.Message;
            CloseMe();
           
        }

        /// <summary>
        /// Handled the same way as a transaction-socket error: the dialog closes with cancelled set
        /// and the socket message as the error.
        /// </summary>
        private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
        {
            Result.IsCancelled = true;
            Result.ErrorMessage = e.Message;
            CloseMe();
        }

        /// <summary>
        /// Copies the card and authorisation fields from the record, if there is one, then sets the
        /// outcome flags from the status code. Every branch closes the dialog except a
        /// ConfirmAuthCode whose record has TerminateLoop "0"; that case leaves the dialog open for
        /// the operator's decision.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            // Cleared first so that only a ConfirmAuthCode message in this call can leave a record
            // for the auth-code prompt.
            _confirmAuthTRecord = null;
            if (e.TRecord != null)
            {
                Result.TerminalId = e.TRecord.TerminalID;
                Result.TokenId = e.TRecord.TokenID;
                Result.Pan = e.TRecord.PAN;
                Result.ExpiryDate = e.TRecord.ExpiryDate;
                Result.ErrorMessage = "";
                Result.ResponseCode = (int)e.TRecord.Result;
                Result.TransactionNumber = e.TRecord.TransactionID;
                Result.IssuerName = e.TRecord.SchemeName;
                Result.AuthorizationCode = e.TRecord.AuthCode;
                Result.VerificationMethod = e.TRecord.CustomerVerificationMethod;
                Result.CaptureMethod = e.TRecord.CaptureMethod;
            }

            if (e.StatusCode == StatusCodes.TransactionCancelled)
            {
                Result.IsCancelled = true;
            }
            else if (e.StatusCode == StatusCodes.SuccesfullPayment)
            {
                Result.SuccessfullPayment = true;
            }
            else if (e.StatusCode == StatusCodes.UnsuccesfullPayment)
            {
                if (e.TRecord != null)
                {
                    // For an unsuccessful payment, the error text is taken from the record's
                    // CustomerVerificationMethod field.
                    Result.ErrorMessage = e.TRecord.CustomerVerificationMethod;
                }
                Result.SuccessfullPayment = false;
            }
            else if (e.StatusCode == StatusCodes.ConfirmAuthCode)
            {
                if (e.TRecord != null)
                {
                    _confirmAuthTRecord = e.TRecord;
                    // With TerminateLoop "0" the record stays stored and the method returns before
                    // CloseMe. The status handler's ConfirmAuthCode branch then shows the
                    // Authorise/Reject prompt using this record.
                    if (e.TRecord.TerminateLoop == "0")
                    {
                        return;
                    }
                }
            }
            else
            {
                // Any status code not matched above counts as a failed payment and closes the
                // dialog with the code in the message.
                Result.ErrorMessage = "Unidentifier status:" + e.StatusCode.ToString();
                Result.SuccessfullPayment = false;
            }
            CloseMe();
            
        }

        /// <summary>
        /// Every status first goes into _continueOn and resets the display to a plain "PROCESSING"
        /// screen with all buttons and the input panel hidden, so any earlier prompt goes away. The
        /// code then chooses the next step: send the request on Ready, close on the listed error
        /// states, continue on its own for cashback, continue, reconnect and account-on-file, or
        /// start a worker that shows a prompt. Other codes only update the text.
        /// </summary>
        private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            _continueOn = e.StatusCode;

            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                // The device's screen message is preferred; the status description is used only
                // when the screen message has no data.
                lblDL2.Text = Utility.ContainsData(e.ScreenMessage)? e.ScreenMessage:e.StatusDescription;
                btnYes.Text = "";
                btnNo.Text = "";
                btnOk.Text = "";
                btnYes.Visible = false;
                btnNo.Visible = false;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;
            });

            if (e.StatusCode == StatusCodes.Ready)
            {
                if (!_transactionRequestSent)
                {
                    _transactionRequestSent = true;
                    // The request is sent only after the status socket reports Ready. An empty
                    // string is passed as the third argument.
                    _ociusPaywareCommunicator.SendTxnRecord(Result.Amount, Result.TorradorReference, "", Result.Refund, Result.CardHolderNotPresent,Result.RegisterOnly);
                }
                return;
            }
            
            if (e.StatusCode == StatusCodes.LoginRequired || e.StatusCode == StatusCodes.PEDUnavailable || e.StatusCode == StatusCodes.SubmittingOfflineTxns ||
                e.StatusCode == StatusCodes.ServerError || e.StatusCode == StatusCodes.ServiceNotAllowed)
            {
                // These states end the dialog, and Result.ErrorMessage carries the text built from
                // the status.
                Result.ErrorMessage = BuildErrorMessage(e);
                CloseMe();
                return;
            }
            if (e.StatusCode == StatusCodes.WaitingForCashback)
            {
                // Cashback is declined at once without asking the operator.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.CasbackNotRequired, "");
                return;
            }

            if (e.StatusCode == StatusCodes.ContinueRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ContinueTransaction, "");
                return;
            }

            if (e.StatusCode == StatusCodes.SigConfirmationRequired)
            {
                // Each prompt runs on a BackgroundWorker thread, so this handler returns right
                // away. The DoWork methods marshal their UI changes onto the form's thread through
                // InvokeIfRequired.
                BackgroundWorker signatureVerificationWorker = new BackgroundWorker();
                signatureVerificationWorker.DoWork += SignatureVerificationWorker_DoWork;
                signatureVerificationWorker.RunWorkerAsync(e);
                return;
            }
            if (e.StatusCode == StatusCodes.CustomerReceiptRequired)
            {
                BackgroundWorker signatureVerificationWorker = new BackgroundWorker();
                signatureVerificationWorker.DoWork += CustomerReceiptRequiredWorker_DoWork;
                signatureVerificationWorker.RunWorkerAsync(e);
                return;
            }

            if (e.StatusCode == StatusCodes.VoiceReferral)
            {
                BackgroundWorker signatureVerificationWorker = new BackgroundWorker();
                signatureVerificationWorker.DoWork += ReferralRequiredWorker_DoWork;
                signatureVerificationWorker.RunWorkerAsync(e);
                return;
            }
            if (e.StatusCode == StatusCodes.RegisterForAccountOnFile)
            {
                BackgroundWorker signatureVerificationWorker = new BackgroundWorker();
                signatureVerificationWorker.DoWork += RegisterForAccountOnFile_DoWork;
                signatureVerificationWorker.RunWorkerAsync(e);
                return;
            }

            if (e.StatusCode == StatusCodes.ConfirmAuthCode)
            {
                BackgroundWorker signatureVerificationWorker = new BackgroundWorker();
                signatureVerificationWorker.DoWork += ConfirmAuthCodeWorker_DoWork;
                signatureVerificationWorker.RunWorkerAsync(e);
                return;
            }
            if (e.StatusCode == StatusCodes.ServerConnectionFailed)
            {
                // A lost server connection is answered with a reconnect request and no operator
                // prompt.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer, "");
                return;
            }

            if (e.StatusCode == StatusCodes.OutOfPaper)
            {
                BackgroundWorker outOfPaperWorker = new BackgroundWorker();
                outOfPaperWorker.DoWork += ConfirmReplacepaperWorker_DoWork;
                outOfPaperWorker.RunWorkerAsync(e);
                return;
            }

        }

        /// <summary>
        /// Shows only the Ok button, labelled Done. BtnOk_Click sends ReprintReceipt while
        /// _continueOn is OutOfPaper.
        /// </summary>
        private void ConfirmReplacepaperWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "OUT OF PAPER";
                lblDL2.Text = "Please change the roll";
                btnNo.Text = "";
                btnYes.Text = "";
                btnOk.Text = "Done";
                btnYes.Visible = false;
                btnNo.Visible = false;
                btnOk.Visible = true;
                pnlUserInput.Visible = false;
            });
        }

        /// <summary>
        /// Authorise/Reject prompt for an auth code, with the input panel hidden because no code is
        /// typed here. The second label joins the status parameters with any AVS/CSC results from
        /// the stored record.
        /// </summary>
        private void ConfirmAuthCodeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {

                OciusPaywareStatusMessageArgs st = (OciusPaywareStatusMessageArgs)e.Argument;
                 lblDL1.Text = st.ScreenMessage;
                lblDL2.Text = st.Parameters + GetValidationCheckMessage();

                btnYes.Text = "Authorise";
                btnNo.Text = "Reject";
                btnOk.Text = "";
                pnlUserInput.Visible = false;
                lblAuthCode.Text = "Code:";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                txtInput.BackColor = Color.White;
            });
            

        }


        /// <summary>
        /// Account-on-file registration is declined without showing any prompt.
        /// </summary>
        private void RegisterForAccountOnFile_DoWork(object sender, DoWorkEventArgs e)
        {
           _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.AccountOnFileRegNotRequired, "");
          
        }
       
        /// <summary>
        /// A voice referral shows the input panel. The operator must type the authorisation code
        /// before btnYes_Click will send VoiceReferalAuthorised.
        /// </summary>
        private void ReferralRequiredWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                OciusPaywareStatusMessageArgs st = (OciusPaywareStatusMessageArgs)e.Argument;

                 lblDL1.Text = st.ScreenMessage;
                lblDL2.Text = st.Parameters;

                btnYes.Text = "Authorise";
                btnNo.Text = "Reject";
                btnOk.Text = "";
                pnlUserInput.Visible = true;
                lblAuthCode.Text = "Code:";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                txtInput.BackColor = Color.White;
            });
        }

        /// <summary>
        /// Yes/No question on whether to print the customer receipt. The buttons map to
        /// AcceptCustomerReceipt or RejectCustomerReceipt.
        /// </summary>
        private void CustomerReceiptRequiredWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "PRINT CUSTOMER RECEIPT?";

                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnOk.Text = "";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;
            });
        }

        /// <summary>
        /// Yes/No question on whether the signature was verified. The buttons map to
        /// ConfirmSignature or RejectSignature.
        /// </summary>
        private void SignatureVerificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            InvokeIfRequired(this, () =>
            {
                OciusPaywareStatusMessageArgs st = (OciusPaywareStatusMessageArgs)e.Argument;
                lblDL1.Text = st.ScreenMessage;
                lblDL2.Text = "SIGNATURE VERIFIED?";

                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnOk.Text = "";

                btnYes.Visible = true;
                btnNo.Visible = true;
                btnOk.Visible = false;
                pnlUserInput.Visible = false;

            });
            

        }



        #endregion

        #region Overrides
        /// <summary>
        /// Detaches all four communicator handlers so that later events from the communicator no
        /// longer reach this closed form.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            
            _ociusPaywareCommunicator.OnStatusMessageRecieved -= _ociusPaywareCommunicator_OnStatusMessageRecieved;
            _ociusPaywareCommunicator.OnTxnMessageRecieved -= _ociusPaywareCommunicator_OnTxnMessageRecieved;
            _ociusPaywareCommunicator.OnStatusSocketError -= _ociusPaywareCommunicator_OnStatusSocketError;
            _ociusPaywareCommunicator.OnTxnSocketError -= _ociusPaywareCommunicator_OnTxnSocketError;
        }

        /// <summary>
        /// A close started by the user (for example Alt+F4) is cancelled unless CloseMe set
        /// _closeMe. Closes from code and other close reasons go through.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The buttons start hidden. The handlers are attached before the status socket connects,
        /// so no message from the connection can arrive before a handler exists. A failure to
        /// connect closes the dialog and puts the text in ErrorMessage.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            lblDL1.Text = "PROCESSING";
            lblDL2.Text = "Please wait...";
            btnYes.Visible = false;
            btnYes.Text = "";
            btnNo.Visible = false;
            btnNo.Text = "";
            btnOk.Visible = false;
            btnOk.Text = "";
            btnYes.Click += btnYes_Click;
            btnNo.Click += btnNo_Click;
            btnOk.Click += BtnOk_Click;

            // Pending window messages are processed so the "Please wait..." screen paints before
            // the blocking connect call.
            Application.DoEvents();
            Application.DoEvents();
            Application.DoEvents();

            _ociusPaywareCommunicator.OnStatusMessageRecieved += _ociusPaywareCommunicator_OnStatusMessageRecieved;
            _ociusPaywareCommunicator.OnTxnMessageRecieved += _ociusPaywareCommunicator_OnTxnMessageRecieved;
            _ociusPaywareCommunicator.OnStatusSocketError += _ociusPaywareCommunicator_OnStatusSocketError;
            _ociusPaywareCommunicator.OnTxnSocketError += _ociusPaywareCommunicator_OnTxnSocketError;

            try
            {
                _ociusPaywareCommunicator.StatusSocketConnect();
            }
            catch (Exception ex)
            {
                ErrorMessage = "Error sending message to Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
                return;
            }
        }
        #endregion

        #region Utility

        void DisplayMessage(string message)
        {
            InvokeIfRequired(this,  ()=>
            { lblDL1.Text=message; }
            );

        }

        /// <summary>
        /// Sets _closeMe and closes on the UI thread, so it can be called from socket or worker
        /// threads without OnFormClosing blocking the close.
        /// </summary>
        void CloseMe()
        {
            InvokeIfRequired(this, () =>
           {
               _closeMe = true;
               this.Close();
           }
          );
        }

        /// <summary>
        /// Invoke is synchronous. A caller on another thread waits until the action has run on the
        /// control's thread, and on the UI thread the action runs directly.
        /// </summary>
        public void InvokeIfRequired(Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }

    

        /// <summary>
        /// Sends the positive continue action that matches the pending status. For a voice
        /// referral, an empty code turns the input box red and returns before the screen resets, so
        /// the operator can type a code and retry. Statuses without a Yes mapping only reset the
        /// screen.
        /// </summary>
        void btnYes_Click(object sender, EventArgs e)
        {
            if (_continueOn == null)
            {
                return;
            }

            if (_continueOn == StatusCodes.VoiceReferral && !Utility.ContainsData(txtInput.Text))
            {
                txtInput.BackColor = Color.Red;
                return;
            }
            

            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "Please wait...";
                btnYes.Visible = false;
                btnYes.Text = "";
                btnNo.Visible = false;
                btnNo.Text = "";
                btnOk.Visible = false;
                btnOk.Text = "";
            });

            if (_continueOn == StatusCodes.SigConfirmationRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ConfirmSignature, "");
                return;
            }
            if (_continueOn == StatusCodes.CustomerReceiptRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.AcceptCustomerReceipt, "");
                return;
            }
            if (_continueOn == StatusCodes.VoiceReferral)
            {
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = false;
                // The code typed by the operator is sent as the continue parameter, and the panel
                // is hidden again for the next status.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.VoiceReferalAuthorised, txtInput.Text);
                return;
            }

            if (_continueOn == StatusCodes.ConfirmAuthCode)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ConfirmAuthCode, "");
                return;

            }

            
        }
        /// <summary>
        /// Mirror of btnYes_Click for the rejecting actions. A voice referral rejection needs no
        /// code, so it sends an empty parameter.
        /// </summary>
        void btnNo_Click(object sender, EventArgs e)
        {
            if (_continueOn == null)
            {
                return;
            }

            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "Please wait...";
                btnYes.Visible = false;
                btnYes.Text = "";
                btnNo.Visible = false;
                btnNo.Text = "";
                btnOk.Visible = false;
                btnOk.Text = "";
            });

            

            if (_continueOn == StatusCodes.SigConfirmationRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectSignature, "");
                return;
            }

            if (_continueOn == StatusCodes.CustomerReceiptRequired)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectCustomerReceipt, "");
                return;
            }
            if (_continueOn == StatusCodes.VoiceReferral)
            {
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = false;
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.VoiceReferalRejected, "");
                return;
            }

            if (_continueOn == StatusCodes.ConfirmAuthCode)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.RejectAuthCode, "");
                return;

            }

        }

        /// <summary>
        /// Only OutOfPaper has an Ok action. For any other pending status the click just resets the
        /// screen to "Please wait...".
        /// </summary>
        void BtnOk_Click(object sender, EventArgs e)
        {
            if (_continueOn == null)
            {
                return;
            }

            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "PROCESSING";
                lblDL2.Text = "Please wait...";
                btnYes.Visible = false;
                btnYes.Text = "";
                btnNo.Visible = false;
                btnNo.Text = "";
                btnOk.Visible = false;
                btnOk.Text = "";
            });

            if (_continueOn == StatusCodes.OutOfPaper)
            {
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReprintReceipt, "");
                return;
            }


        }

        /// <summary>
        /// Uses the screen message if there is one, otherwise the numeric status code with its
        /// description, otherwise "Error". Example: empty screen message, status code 12 and
        /// description "Offline" give "12:Offline".
        /// </summary>
        string BuildErrorMessage(OciusPaywareStatusMessageArgs e)
        {
            if (Utility.ContainsData(e.ScreenMessage))
            {
                return e.ScreenMessage;
            }
            else if (Utility.ContainsData(e.StatusDescription))
            {
                return Convert.ToInt32(e.StatusCode) + ":" + e.StatusDescription;
            }
            else
            {
                return "Error";
            }

        }

        /// <summary>
        /// Disconnects the status socket. Closing the form does not do this, so the caller has to
        /// call it.
        /// </summary>
        public void Cleanup()
        {
            _ociusPaywareCommunicator.StatusSocketDisconnect();
        }
        #endregion

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
           
        }

        /// <summary>
        /// Allows only letters, digits and Backspace. Together with the designer's upper-casing and
        /// 9-character limit, this shapes the referral code the operator types.
        /// </summary>
        private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a line of AVS/CSC results from the stored auth-code record and puts a newline in
        /// front so it falls under the status parameters. Example: house "2", postcode "4", CSC
        /// empty gives newline + "HouseNo=Matched - Postcode=Not Matched". If only the postcode has
        /// data, the text starts with " - Postcode=".
        /// </summary>
        private string GetValidationCheckMessage()
        {
            string response = "";


            if (_confirmAuthTRecord == null)
            {
                return "";
            }

            if (Utility.ContainsData(_confirmAuthTRecord.AVSHouseNumberResult))
            {
                response = response + "HouseNo=" + GetValidateCheckEnumMessage(_confirmAuthTRecord.AVSHouseNumberResult);
            }

            if (Utility.ContainsData(_confirmAuthTRecord.AVSPostCodeResult))
            {
                response = response + " - Postcode=" + GetValidateCheckEnumMessage(_confirmAuthTRecord.AVSPostCodeResult);
            }

            if (Utility.ContainsData(_confirmAuthTRecord.CSCResult))
            {
                response = response + " - CSC=" + GetValidateCheckEnumMessage(_confirmAuthTRecord.CSCResult);
            }
            if (!Utility.ContainsData(response))
            {
                return "";
            }
            else
            {
                return System.Environment.NewLine + response;
            }

        }

        /// <summary>
        /// Maps result codes "0", "1", "2" and "4" to text. Any other value, or an empty one, gives
        /// "", so a code of "3" shows as "HouseNo=" with nothing after it.
        /// </summary>
        private string GetValidateCheckEnumMessage(string value)
        {
            if (!Utility.ContainsData(value))
            {
                return "";
            }

            else if (value == "0")
            {
                return "Unknown";
            }
            else if (value == "1")
            {
                return "Not Checked";
            }
            else if (value == "2")
            {
                return "Matched";
            }
            else if (value == "4")
            {
                return "Not Matched";
            }
            else
            {
                return "";
            }
        }

    }
}
