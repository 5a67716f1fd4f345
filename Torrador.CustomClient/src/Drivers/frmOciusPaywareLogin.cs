/*
 * Runs the PIN-pad login handshake in a window and reports the outcome through LoginSucess and
 * ErrorMessage. The caller stores credentials with Initialize and then shows the form; OnShown
 * subscribes to the communicator's status, transaction and socket-error events and opens the
 * status socket. Status messages drive a small state machine keyed on _loginReqeustSent: the first
 * LoginRequired or Ready sends the login on a background worker, a later Ready means success and a
 * later LoginRequired means failure, while UnexpectedLogin reveals a manager-PIN panel. Every
 * close this form starts goes through CloseMe, and OnFormClosed removes the event handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public class frmOciusPaywareLogin : Form
    {
        /// <summary>
        /// Set only by CloseWorker_DoWork; while it is false, OnFormClosing cancels closes made by
        /// the user, so the form can only be closed from code.
        /// </summary>
        bool _closeMe = false;
        public bool LoginSucess { get; private set; }
        public string ErrorMessage { get; private set; }

        string _userId;
        string _password;
        /// <summary>
        /// Becomes true just before the login request goes out; it tells a first LoginRequired or
        /// Ready, which sends the login, apart from a later one, which ends the attempt as a
        /// failure or a success.
        /// </summary>
        bool _loginReqeustSent;
        /// <summary>
        /// Must be set through Initialize before the form is shown, because OnShown subscribes to
        /// it and connects through it.
        /// </summary>
        public OciusPaywareCommunicator _ociusPaywareCommunicator;
        public frmOciusPaywareLogin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the credentials and resets every result and state flag.
        /// </summary>
        public void Initialize(OciusPaywareCommunicator ociusPaywareCommunicator, string userId, string password)
        {
            _userId = userId;
            _password = password;
            _ociusPaywareCommunicator = ociusPaywareCommunicator;
            LoginSucess = false;
            ErrorMessage = string.Empty;
            _loginReqeustSent = false;
            _closeMe = false;
        }

        /// <summary>
        /// A socket error on either channel ends the login as a failure, giving "Login Error:"
        /// followed by the socket's message.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnSocketError(object sender, OciusPaywareTxnSocketErrorEventArgs e)
        {
            CloseMeWithFlags(false, "Error", "Login Error:" + e.Message);
        }

        private void _ociusPaywareCommunicator_OnStatusSocketError(object sender, OciusPaywareStatusSocketErrorEventArgs e)
        {
            CloseMeWithFlags(false, "Error", "Login Error:" + e.Message);
        }

        /// <summary>
        /// A LoginSuccess here only records and displays the result, and the form stays open until
        /// a status message closes it; a failure sets ErrorMessage but also leaves the form open.
        /// </summary>
        private void _ociusPaywareCommunicator_OnTxnMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            if (e.StatusCode == StatusCodes.LoginSuccess)
            {
                LoginSucess = true;
                DisplayMessage(e.ScreenMessage);
            }
            else if (e.StatusCode == StatusCodes.PedUserAlreadyLoggedIn)
            {
                LoginSucess = true;
                DisplayMessage(e.ScreenMessage);
                // Already logged in counts as success and closes at once, leaving ErrorMessage as
                // it was.
                this.CloseMe();
            }
            else
            {
                LoginSucess = false;
                ErrorMessage = BuildErrorMessage(e);
                DisplayMessage(ErrorMessage);
            }
        }

        private void _ociusPaywareCommunicator_OnStatusMessageRecieved(object sender, OciusPaywareStatusMessageArgs e)
        {
            // The login is sent from a BackgroundWorker so that the thread raising this event is
            // not held up by the Login call.
            if (e.StatusCode == StatusCodes.LoginRequired && !_loginReqeustSent)
            {
                BackgroundWorker LoginWorker = new BackgroundWorker();
                LoginWorker.DoWork += new DoWorkEventHandler(LoginWorker_DoWork);
                LoginWorker.RunWorkerAsync(e);
            }
            else if (e.StatusCode == StatusCodes.LoginRequired && _loginReqeustSent)
            {
                // A second LoginRequired after the request was sent means the login did not take,
                // and the form closes as failed.
                CloseMeWithFlags(false, "Login Required", "Login Failed");
            }
            else if (e.StatusCode == StatusCodes.PedUserAlreadyLoggedIn)
            {
                CloseMeWithFlags(true, e.ScreenMessage, "");
            }
            else if (e.StatusCode == StatusCodes.Ready && !_loginReqeustSent)
            {
                BackgroundWorker LoginWorker = new BackgroundWorker();
                LoginWorker.DoWork += new DoWorkEventHandler(LoginWorker_DoWork);
                LoginWorker.RunWorkerAsync(e);
            }
            else if (e.StatusCode == StatusCodes.Ready && _loginReqeustSent)
            {
                // Ready after the login request is the success signal that closes the form.
                CloseMeWithFlags(true, "Success", "");
            }
            else if (e.StatusCode == StatusCodes.UnexpectedLogin)
            {
                // Only shows the replace-login prompt; the worker marshals straight back to the UI
                // thread, and the reply is sent later by btnReplaceAccount_Click or
                // btnCancel_Click.
                BackgroundWorker ReplaceLoginWorker = new BackgroundWorker();
                ReplaceLoginWorker.DoWork += new DoWorkEventHandler(ReplaceLoginWorker_DoWork);
                ReplaceLoginWorker.RunWorkerAsync(e);
            }
            else if (e.StatusCode == StatusCodes.ServerConnectionFailed)
            {
                // Asks the device to reconnect and keeps the form open, waiting for the next
                // status.
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReconnectToServer, "");
            }
            else
            {
                // Any other status ends the login, and the built message is used both for the
                // display and for ErrorMessage.
                string errorMessage = BuildErrorMessage(e);
                CloseMeWithFlags(false, errorMessage, errorMessage);
            }
        }
        void ReplaceLoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = "UNEXPECTED LOGIN";
                lblDL2.Text = "REPLACE LOGIN?";
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = true;
            });
        }
        void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, and DisplayMessage marshals the label update. The flag is
            // set before Login is called, so a status reply that arrives during the call is
            // already treated as a reply to this request.
            DisplayMessage("Connected. Please wait...");
            _loginReqeustSent = true;
            _ociusPaywareCommunicator.Login(_userId, _password,"");
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribing here stops later communicator events from reaching a closed form; the
            // status socket is only disconnected when Cleanup is called.
            base.OnFormClosed(e);

            _ociusPaywareCommunicator.OnStatusMessageRecieved -= _ociusPaywareCommunicator_OnStatusMessageRecieved;
            _ociusPaywareCommunicator.OnTxnMessageRecieved -= _ociusPaywareCommunicator_OnTxnMessageRecieved;
            _ociusPaywareCommunicator.OnStatusSocketError -= _ociusPaywareCommunicator_OnStatusSocketError;
            _ociusPaywareCommunicator.OnTxnSocketError -= _ociusPaywareCommunicator_OnTxnSocketError;
        }
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Blocks closes made by the user until CloseWorker_DoWork has set _closeMe; closes for
            // any other reason go through.
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            lblDL1.Text = "LOGIN";
            lblDL2.Text = "Connecting...";
            // Pumps pending messages so the LOGIN and Connecting... labels are painted before
            // StatusSocketConnect, which runs on the UI thread, can block it.
            Application.DoEvents();
            Application.DoEvents();
            Application.DoEvents();

            // These handlers are added each time the form is shown and removed in OnFormClosed.
            _ociusPaywareCommunicator.OnStatusMessageRecieved += new OciusPaywareStatusMessageRecievedHandler(_ociusPaywareCommunicator_OnStatusMessageRecieved);
            _ociusPaywareCommunicator.OnTxnMessageRecieved += new OciusPaywareTxnMessageRecievedHandler(_ociusPaywareCommunicator_OnTxnMessageRecieved);
            _ociusPaywareCommunicator.OnStatusSocketError += new OciusPaywareStatusSocketErrorHandler(_ociusPaywareCommunicator_OnStatusSocketError);
            _ociusPaywareCommunicator.OnTxnSocketError += new OciusPaywareTxnSocketErrorHandler(_ociusPaywareCommunicator_OnTxnSocketError);

            try
            {
                _ociusPaywareCommunicator.StatusSocketConnect();
            }
            catch (Exception ex)
            {
                // A failed connection closes the form at once as failed, with the exception text
                // both on display and in ErrorMessage.
                string error = "Error connecting to Pinpad.Make sure it is turned on. Details: " + ex.Message;
                CloseMeWithFlags(false, error, error);
            }
        }

        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, () =>
            {
                lblDL1.Text = message;
            });
        }
        /// <summary>
        /// Closing goes through a worker that marshals back with Invoke, so Close runs on the UI
        /// thread only once that thread is free to process the invoked call.
        /// </summary>
        void CloseMe()
        {
            InvokeIfRequired(this, () =>
            {
                // Open new Worker Thread because when Session and Txn Sockets close concurrently(during same function call)
                //  the Parent Form will cause a deadLock when in response to the OnTxnSocketError event.
                //  Code is written in a way that Session socket will call form.close and then start a chain of events
                //  which will result in a call to the Txn Socket's disconnect method.
                BackgroundWorker CloseWorker = new BackgroundWorker();
                CloseWorker.DoWork += new DoWorkEventHandler(CloseWorker_DoWork);
                CloseWorker.RunWorkerAsync();
            });
        }
        private void CloseMeWithFlags(bool loginSuccess, string displayMessage, string errorMessage)
        {
            // The result flags are set before CloseMe, so anyone reading LoginSucess and
            // ErrorMessage after the form closes sees the final values.
            this.LoginSucess = loginSuccess;
            this.DisplayMessage(displayMessage);
            this.ErrorMessage = errorMessage;
            this.CloseMe();
        }

        void CloseWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, () =>
            {
                // Set within the same UI-thread call as Close, so OnFormClosing sees it as true
                // and lets the close through.
                _closeMe = true;
                this.Close();
            });
        }

        /// <summary>
        /// Uses the synchronous Invoke, so a worker thread that calls this waits until the UI
        /// thread has run the action.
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
        /// Prefers the device's screen text. Otherwise it joins the numeric status code to its
        /// description, so a code of 12 with the description "Declined" gives "12:Declined". With
        /// neither, the result is "Error".
        /// </summary>
        private string BuildErrorMessage(OciusPaywareStatusMessageArgs e)
        {
            if (Utility.ContainsData(e.ScreenMessage))
            {
                return e.ScreenMessage;
            }
            else if (Utility.ContainsData(e.StatusDescription))
            {
                return Convert.ToInt32(e.StatusCode).ToString() + ":" + e.StatusDescription;
            }
            else
            {
                return "Error";
            }
        }

        /// <summary>
        /// Disconnects only the status socket, and nothing in this form calls it, including its
        /// close path.
        /// </summary>
        public void Cleanup()
        {
            _ociusPaywareCommunicator.StatusSocketDisconnect();
        }

        private void btnReplaceAccount_Click(object sender, EventArgs e)
        {
            // An empty PIN turns the box red and keeps the panel open; a non-empty one hides the
            // panel and answers the device's pending prompt with ReplaceAccount and the entered
            // digits.
            if (Utility.ContainsData(txtInput.Text))
            {
                txtInput.BackColor = Color.White;
                pnlUserInput.Visible = false;
                lblDL2.Text = "WAIT..";
                _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.ReplaceAccount, txtInput.Text);
            }
            else
            {
                txtInput.BackColor = Color.Red;
            }
        }

        private void txtInput_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Allows only digits and Backspace, so with MaxLength 15 a typed PIN is at most 15
            // digits; this handler does not filter pasted text.
            if (Char.IsDigit(e.KeyChar) || e.KeyChar == (char)Keys.Back)
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            //Hide the password cover Panel
            txtInput.BackColor = Color.White;
            pnlUserInput.Visible = false;
            // Tells the device to cancel the replace prompt; the form stays open and waits for the
            // next status message.
            _ociusPaywareCommunicator.ContinueTxn(OciusContinueActionIDs.CancelReplaceAccount, "");
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDL1 = new System.Windows.Forms.Label();
            this.lblDL2 = new System.Windows.Forms.Label();
            this.pnlUserInput = new System.Windows.Forms.Panel();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.lblAuthCode = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnReplaceAccount = new System.Windows.Forms.Button();
            this.pnlUserInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDL1
            // 
            this.lblDL1.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDL1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDL1.Location = new System.Drawing.Point(5, 5);
            this.lblDL1.Name = "lblDL1";
            this.lblDL1.Size = new System.Drawing.Size(563, 25);
            this.lblDL1.TabIndex = 0;
            this.lblDL1.Text = "label1";
            this.lblDL1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblDL2
            // 
            this.lblDL2.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDL2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDL2.Location = new System.Drawing.Point(5, 30);
            this.lblDL2.Name = "lblDL2";
            this.lblDL2.Size = new System.Drawing.Size(563, 25);
            this.lblDL2.TabIndex = 1;
            this.lblDL2.Text = "label1";
            this.lblDL2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlUserInput
            // 
            this.pnlUserInput.Controls.Add(this.btnCancel);
            this.pnlUserInput.Controls.Add(this.btnReplaceAccount);
            this.pnlUserInput.Controls.Add(this.txtInput);
            this.pnlUserInput.Controls.Add(this.lblAuthCode);
            this.pnlUserInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlUserInput.Location = new System.Drawing.Point(5, 55);
            this.pnlUserInput.Name = "pnlUserInput";
            this.pnlUserInput.Size = new System.Drawing.Size(563, 67);
            this.pnlUserInput.TabIndex = 6;
            this.pnlUserInput.Visible = false;
            // 
            // txtInput
            // 
            this.txtInput.Location = new System.Drawing.Point(263, 5);
            this.txtInput.MaxLength = 15;
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(112, 20);
            this.txtInput.TabIndex = 1;
            this.txtInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtInput_KeyPress);
            // 
            // lblAuthCode
            // 
            this.lblAuthCode.AutoSize = true;
            this.lblAuthCode.Location = new System.Drawing.Point(194, 8);
            this.lblAuthCode.Name = "lblAuthCode";
            this.lblAuthCode.Size = new System.Drawing.Size(70, 13);
            this.lblAuthCode.TabIndex = 0;
            this.lblAuthCode.Text = "Manager Pin:";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(293, 31);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(93, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnReplaceAccount
            // 
            this.btnReplaceAccount.Location = new System.Drawing.Point(157, 31);
            this.btnReplaceAccount.Name = "btnReplaceAccount";
            this.btnReplaceAccount.Size = new System.Drawing.Size(130, 23);
            this.btnReplaceAccount.TabIndex = 4;
            this.btnReplaceAccount.Text = "Replace Account";
            this.btnReplaceAccount.UseVisualStyleBackColor = true;
            this.btnReplaceAccount.Click += new System.EventHandler(this.btnReplaceAccount_Click);
            // 
            // frmOciusPaywareLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 130);
            this.ControlBox = false;
            this.Controls.Add(this.pnlUserInput);
            this.Controls.Add(this.lblDL2);
            this.Controls.Add(this.lblDL1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmOciusPaywareLogin";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDQ - Please wait...";
            this.pnlUserInput.ResumeLayout(false);
            this.pnlUserInput.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Label lblDL1;
        private System.Windows.Forms.Label lblDL2;
        private System.Windows.Forms.Panel pnlUserInput;
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Label lblAuthCode;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnReplaceAccount;

    }
}
