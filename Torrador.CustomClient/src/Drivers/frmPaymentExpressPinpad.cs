/*
 * Runs one pinpad payment in a Windows Forms dialog that mirrors the terminal's two display lines
 * and up to two buttons. Initialize stores the transaction details, and OnShown then builds the
 * service client, background workers and timers. A new transaction is started once by a short
 * timer, while a pending one goes straight to status polling. Every reply flows into
 * ProcessStatus, which either finishes the transaction or refreshes the display and re-arms the
 * status timer, so only one status request runs at a time. Errors end the dialog with Error set,
 * and the saved pending record is cleared whenever the transaction ends.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    public class frmPaymentExpressPinpad : Form
    {

        #region Properties
        /// <summary>
        /// Raised while the terminal is verifying a signature and the reply carries receipt text;
        /// the handler receives the receipt width and text.
        /// </summary>
        public event PaymentExpressReceiptReadyHandler OnReceiptReady;

        /// <summary>
        /// Set only when ProcessStatus finishes the transaction; stays null if the dialog closes
        /// through HandleException.
        /// </summary>
        public PaymentExpressServiceClientStatusRes TransactionStatus { get; private set; }
        /// <summary>
        /// Set only by HandleException. PerformCancel is true for WebException failures and false
        /// for any other error.
        /// </summary>
        public PaymentExpressException Error { get; private set; }

        private Boolean _captureToken;
        #endregion

        #region Properties
        private String _reference;
        private String _tranType;
        private String _merchantReference;
        private decimal _amount;

        private PaymentExpressServiceClient _client;
        private PaymentExpressLoginInfo _loginInfo;
        private ReceiptPrinter _printer;
        private PaymentExpressPinpad _paymentExpressPinpad;

        private Timer _startTransactionTimer;
        private Timer _statusTransactionTimer;

        private PaymentExpressPayRequestBackgroundWoker _startTransactionWorker;
        private PaymentExpressPayStatusBackgroundWoker _statusTransactionWorker;

        private PaymentExpressButtonClickedBackgroundWoker _buttonClickworker;

        /// <summary>
        /// True when resuming a transaction already sent to the pinpad; OnShown then skips the
        /// start request and polls status for _reference.
        /// </summary>
        private Boolean _pendingTransaction;

        /// <summary>
        /// Raw XML of the reply whose receipt was printed. Non-empty text also stops the receipt
        /// from being printed a second time.
        /// </summary>
        public String MerchantReceiptResponse { get; set; }

        /// <summary>
        /// Set by CloseMe so that OnFormClosing lets the close through; user closes are refused
        /// until then.
        /// </summary>
        private Boolean _closeMe;
        #endregion

        #region Controls
        private IContainer components = null;
        private Label lblDL1;
        private Label lblDL2;
        private Button btn1;
        private Button btn2;
        private Label lblClickMessage;
        #endregion

        #region FunctionsInit
        public frmPaymentExpressPinpad()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run before the form is shown, because OnShown reads the login info and pinpad
        /// settings stored here. It resets Error, TransactionStatus and MerchantReceiptResponse so
        /// a reused form carries no results from an earlier run.
        /// </summary>
        public void Initialize(PaymentExpressPinpad paymentExpressPinpad
            , ReceiptPrinter printer
            , PaymentExpressLoginInfo loginInfo
            , decimal amount
            , String tranType
            , String reference
            , String merchantReference
            , Boolean captureToken
            , Boolean pendingTransaction)
        {
            Error = null;
            TransactionStatus = null;
            MerchantReceiptResponse = "";
            _loginInfo = loginInfo;
            _paymentExpressPinpad = paymentExpressPinpad;
            _amount = amount;
            _tranType = tranType;
            _reference = reference;
            _merchantReference = merchantReference;
            _printer = printer;
            _captureToken = captureToken;
            _pendingTransaction = pendingTransaction;
        }
        #endregion

        #region Event overrides
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cancels user-initiated closes, such as Alt+F4 with the control box hidden, unless
            // CloseMe requested the close. Closes for other reasons go ahead.
            if(e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            lblDL1.Text = "Connecting";
            lblDL2.Text = "Please wait...";
            btn1.Visible = false;
            btn1.Text = "";
            btn2.Visible = false;
            btn2.Text = "";
            btn1.Click += new EventHandler(btn1_Click);
            btn2.Click += new EventHandler(btn2_Click);
            _client = new PaymentExpressServiceClient(_loginInfo, _paymentExpressPinpad.GatewayUrl,_paymentExpressPinpad.Logfile, _paymentExpressPinpad.Timeout);
            // Lets pending window messages run so the "Connecting" text is painted before the
            // workers and timers are set up.
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            // The status and button workers are built once with the fixed reference and reused for
            // every poll and every click.
            _statusTransactionWorker = new PaymentExpressPayStatusBackgroundWoker(_client, _reference);
            _statusTransactionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_statusTransactionWorker_RunWorkerCompleted);

            _buttonClickworker = new PaymentExpressButtonClickedBackgroundWoker(_client, _reference);
            _buttonClickworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_buttonClickworker_RunWorkerCompleted);

            _statusTransactionTimer = new Timer();
            // Status polls run 3.5 seconds apart; the start timer fires 250 ms after showing and
            // then disables itself.
            _statusTransactionTimer.Interval = 3500;
            _statusTransactionTimer.Tick += new EventHandler(_statusTransactionTimer_Tick);

            _startTransactionTimer = new Timer();
            _startTransactionTimer.Interval = 250;
            _startTransactionTimer.Tick += new EventHandler(_startTransactionTimer_Tick);
            // Exactly one timer starts: a pending transaction resumes polling, and a new one sends
            // the start request first.
            if (_pendingTransaction)
                _statusTransactionTimer.Enabled = true;
            else
                _startTransactionTimer.Enabled = true;
        }
        #endregion

        #region Status Checking left

        void _statusTransactionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.Invoke(new MethodInvoker(() => HandleException(e.Error)));
                return;
            }
            var res = e.Result as PaymentExpressServiceClientStatusRes;
            ProcessStatus(res);
        }

        /// <summary>
        /// Ignores ticks while a poll is still running. Otherwise it stops the timer, which
        /// ProcessStatus turns back on after the reply, so polls never overlap.
        /// </summary>
        void _statusTransactionTimer_Tick(object sender, EventArgs e)
        {
            if (_statusTransactionWorker.IsBusy)
                return;
            _statusTransactionTimer.Enabled = false;
            _statusTransactionWorker.RunWorkerAsync();
        }
        #endregion

        #region Start Transaction Left

        /// <summary>
        /// Disabled first so that the start request is sent only once.
        /// </summary>
        void _startTransactionTimer_Tick(object sender, EventArgs e)
        {
            _startTransactionTimer.Enabled = false;
            // "G" with the invariant culture always uses a decimal point: 12.50m gives "12.50"
            // whatever the machine's culture.
            _startTransactionWorker = new PaymentExpressPayRequestBackgroundWoker(_client, _amount.ToString("G", System.Globalization.CultureInfo.InvariantCulture), _tranType, _reference, _merchantReference, _captureToken);
            _startTransactionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_startTransactionWorker_RunWorkerCompleted);
            _startTransactionWorker.RunWorkerAsync();
        }

        void _startTransactionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.Invoke(new MethodInvoker(() => HandleException(e.Error)));
                return;
            }

            // Saved only after the start request succeeds. ProcessStatus and HandleException clear
            // it when the transaction ends.
            var pending = new PaymentExpressPendingTransaction()
            {
                Amount = _amount,
                ForToken = _captureToken,
                MerchantReference = _merchantReference,
                TransactionId = _reference,
                TransactionType = _tranType,
            };
            PaymentExpressPinpadUtils.SavePendingTransaction(pending);

            var res = e.Result as PaymentExpressServiceClientStatusRes;
            ProcessStatus(res);
        }
        #endregion

        #region Shared Functions

        /// <summary>
        /// Turns a worker failure into Error and ends the dialog. A WebException (timeout,
        /// connection or HTTP failure) sets PerformCancel; other errors, such as parse failures, do
        /// not. The pending record is cleared in both cases.
        /// </summary>
        private void HandleException(Exception ex)
        {
            if (ex is System.Net.WebException)
            {
                this.Error = new PaymentExpressException()
                {
                    Message = ex.Message,
                    PerformCancel = true
                };
            }
            else 
            {
                this.Error = new PaymentExpressException()
                {
                    Message = ex.Message,
                    PerformCancel = false
                };
            }
            PaymentExpressPinpadUtils.ClearPendingTransaction();
            CloseMe();
        }
        #endregion

        #region Button Actions

        void btn1_Click(object sender, EventArgs e)
        {
            ButtonClicked("B1", btn1.Text);
        }

        void btn2_Click(object sender, EventArgs e)
        {
            ButtonClicked("B2", btn2.Text);
        }

        /// <summary>
        /// Sends the pressed button's name and caption on the button worker. A click made while the
        /// previous one is still running is refused with a message, not queued.
        /// </summary>
        private void ButtonClicked(String buttonName, String buttonValue)
        {
            if (this.IsDisposed || this.Disposing)
                return;
            if (_buttonClickworker.IsBusy)
            {
                lblClickMessage.Text = "Bussy from previous click - try again.";
                return;
            }
            lblClickMessage.Text = "";
            var action = new ButtonAction()
            {
                Name = buttonName,
                Value = buttonValue
            };
            _buttonClickworker.RunWorkerAsync(action);
        }

        /// <summary>
        /// Failures are written to the pinpad log file and do not end the transaction.
        /// </summary>
        void _buttonClickworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;
            if (e.Error != null)
            {
                this.Invoke(new MethodInvoker(() => {
                    Utility.AddToLogFile(_paymentExpressPinpad.Logfile, e.Error.Message);
                }));
                return;
            }
            var res = e.Result as PaymentExpressServiceClientButtonClickRes;
        }
        #endregion

        #region Functions

        /// <summary>
        /// A reply with no Complete element, or with Complete = 1, ends the dialog with
        /// TransactionStatus set. Any other value keeps the transaction running, refreshes the
        /// display and schedules the next poll.
        /// </summary>
        void ProcessStatus(PaymentExpressServiceClientStatusRes status)
        {
            if (status.Complete == null)
            {
                PaymentExpressPinpadUtils.ClearPendingTransaction();
                TransactionStatus = status;
                CloseMe();
                return;
            }
            if (status.Complete == 1)
            {
                PaymentExpressPinpadUtils.ClearPendingTransaction();
                TransactionStatus = status;
                CloseMe();
                return;
            }
            else
            {
                // Prints the merchant receipt at most once: only at TxnStatusId 7, only while
                // MerchantReceiptResponse is empty, and only when the reply has receipt text.
                // Storing the reply afterwards blocks any later print.
                if (status.TxnStatusId == 7 && MerchantReceiptResponse.ContainsData() == false && status.Rcpt.ContainsData())
                {
                    PrintReceipt(status.RcptW, status.Rcpt);
                    MerchantReceiptResponse = status.XmlData;
                }

                lblDL1.Text = status.DL1 ?? "";
                lblDL2.Text = status.DL2 ?? "";
                btn1.Visible = status.B1Enabled;
                btn1.Text = status.B1;


                btn2.Visible = status.B2Enabled;
                btn2.Text = status.B2;

                // With two visible buttons, both keep their designer positions of 189 and 288. A
                // single button moves to 235, which puts its 93-pixel width near the middle of the
                // 573-pixel client area.
                if (btn1.Visible && btn2.Visible)
                {
                    btn1.Left = 189;
                    btn2.Left = 288;
                }
                else if (btn1.Visible)
                {
                    btn1.Left = 235;
                }
                else if (btn2.Visible)
                {
                    btn2.Left = 235;
                }
                // Polling is re-armed only for unfinished transactions; the finishing branches
                // above leave the timer off.
                _statusTransactionTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached, yet the reply is still recorded as
        /// MerchantReceiptResponse.
        /// </summary>
        private void PrintReceipt(int? width, String data)
        {
            if (OnReceiptReady != null)
                OnReceiptReady.Invoke(this, new PaymentExpressReceiptReadyEventArgs(width, data));
        }

        /// <summary>
        /// Close() called from code is also reported as UserClosing, so the flag must be set first
        /// or OnFormClosing would cancel the close.
        /// </summary>
        private void CloseMe()
        {
            _closeMe = true;
            Close();
        }
        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblDL1 = new System.Windows.Forms.Label();
            this.lblDL2 = new System.Windows.Forms.Label();
            this.btn1 = new System.Windows.Forms.Button();
            this.btn2 = new System.Windows.Forms.Button();
            this.lblClickMessage = new System.Windows.Forms.Label();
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
            // btn1
            // 
            this.btn1.Location = new System.Drawing.Point(189, 78);
            this.btn1.Name = "btn1";
            this.btn1.Size = new System.Drawing.Size(93, 23);
            this.btn1.TabIndex = 2;
            this.btn1.Text = "button1";
            this.btn1.UseVisualStyleBackColor = true;
            // 
            // btn2
            // 
            this.btn2.Location = new System.Drawing.Point(288, 78);
            this.btn2.Name = "btn2";
            this.btn2.Size = new System.Drawing.Size(93, 23);
            this.btn2.TabIndex = 3;
            this.btn2.Text = "button1";
            this.btn2.UseVisualStyleBackColor = true;
            // 
            // lblClickMessage
            // 
            this.lblClickMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblClickMessage.Location = new System.Drawing.Point(9, 104);
            this.lblClickMessage.Name = "lblClickMessage";
            this.lblClickMessage.Size = new System.Drawing.Size(556, 25);
            this.lblClickMessage.TabIndex = 4;
            this.lblClickMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmPaymentExpressPinpad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 130);
            this.ControlBox = false;
            this.Controls.Add(this.lblClickMessage);
            this.Controls.Add(this.btn2);
            this.Controls.Add(this.btn1);
            this.Controls.Add(this.lblDL2);
            this.Controls.Add(this.lblDL1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmPaymentExpressPinpad";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pinpad - Waiting...";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
