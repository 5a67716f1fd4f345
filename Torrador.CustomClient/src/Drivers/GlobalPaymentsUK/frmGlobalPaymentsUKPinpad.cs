/*
 * Runs one card sale or refund on the pinpad in a small modal window and records how it ended.
 * Initialize must be called before Show. OnShown builds the payment request, subscribes to the
 * host and sends it, and _host_MessageRecieved routes each reply by type. A Command reply decides
 * success and, unless the card was cancelled, leads to a receipt request. The Receipt reply prints
 * the merchant copy and then either closes or asks for a signature check, where No or a one-minute
 * timeout sends a reversal whose reply ends the flow. The caller reads PaymentMetaData and
 * ErrorMessage after close and prints whatever OnReceiptReady delivers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    public class frmGlobalPaymentsUKPinpad : Form
    {
        private Label lblDL1;
        private Label lblDL2;
        private Button btnYes;
        private Button btnNo;
        private Label lblClickMessage;
        /// <summary>
        /// Passed into every payment request; it equals the request class's own default.
        /// </summary>
        private const int Currency = 826;

        private GlobalPaymentsUKServiceHost _host;
        private GlobalPaymentsUKLoginInfo _loginInfo;
        /// <summary>
        /// Set only by CloseMe and checked in OnFormClosing, so the user cannot close the window
        /// mid-payment.
        /// </summary>
        private bool _closeMe;
        /// <summary>
        /// Replaced on each Initialize; the caller reads the outcome from it once the window
        /// closes.
        /// </summary>
        public GlobalPaymentsUKPaymentMetaData PaymentMetaData { get; private set; }
        /// <summary>
        /// Empty unless a send failed or the connection dropped; both cases also close the window.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Raised from PrintReceipt, possibly on the host's thread, with Width always null.
        /// </summary>
        public event GlobalPaymentsUKReceiptReadyHandler OnReceiptReady;

        /// <summary>
        /// Replaced by a new Timer in Initialize, which is where its Tick handler is attached.
        /// </summary>
        private Timer _timerSignatureVerifications = new Timer();

        public frmGlobalPaymentsUKPinpad()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the window is shown, because OnShown and the reply handlers read _host,
        /// _loginInfo and PaymentMetaData. The timer interval is 60000 ms, one minute, but the
        /// timer stays off until the signature prompt appears.
        /// </summary>
        public void Initialize(GlobalPaymentsUKServiceHost host, GlobalPaymentsUKLoginInfo loginInfo, decimal amount, bool refund, string reference, bool cardholderNotPresent)
        {
            _host = host;
            _loginInfo = loginInfo;
            ErrorMessage = "";
            _timerSignatureVerifications = new Timer();
            _timerSignatureVerifications.Interval = 60000;
            _timerSignatureVerifications.Enabled = false;
            _timerSignatureVerifications.Tick += _timerSignatureVerifications_Tick;
            PaymentMetaData = new GlobalPaymentsUKPaymentMetaData()
            {
                AmountRequested = amount,
                EPosReference = loginInfo.EPosNumber,
                Refund = refund,
                CardholderNotPresent = cardholderNotPresent,
                MerchantReference = reference
            };
        }

        /// <summary>
        /// If nobody answers the signature prompt within a minute, the payment is treated as
        /// unverified and a reversal is sent, just as the No button does. The timer is disabled
        /// first so it fires only once, and the window stays open until the Reversal reply closes
        /// it.
        /// </summary>
        void _timerSignatureVerifications_Tick(object sender, EventArgs e)
        {
            _timerSignatureVerifications.Enabled = false;
            btnNo.Enabled = false;
            btnYes.Enabled = false;
            lblClickMessage.Text = "Rolling back...";
            PaymentMetaData.SignatureVerified = false;
            var reversal = new GlobalPaymentsUKReversalRequest(PaymentMetaData.Receipt.MetaData.TransactionNumber, _loginInfo.EPosNumber);
            _host.SendMessage(reversal.GetString());
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // The host outlives this window, so detaching stops it from calling into the closed
            // form.
            _timerSignatureVerifications.Tick -= _timerSignatureVerifications_Tick;
            _host.MessageRecieved -= _host_MessageRecieved;
            _host.ClientDisconnected -= _host_ClientDisconnected;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a close by the user is blocked, and only until CloseMe sets _closeMe; closes
            // for other reasons go through.
            if (e.CloseReason == CloseReason.UserClosing && !_closeMe)
            {
                e.Cancel = true;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            lblDL1.Text = "PROCESSING";
            lblDL2.Text = "Please wait...";
            btnYes.Visible = false;
            btnYes.Text = "";
            btnNo.Visible = false;
            btnNo.Text = "";

            // The Yes and No handlers are wired here rather than in InitializeComponent.
            btnYes.Click += btnYes_Click;
            btnNo.Click += btnNo_Click;

            // Pumps pending messages so the PROCESSING text is painted before the request is sent.
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();
            System.Windows.Forms.Application.DoEvents();

            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.Started;
            var request = new GlobalPaymentsUKPaymentRequest()
            {
                Amount = PaymentMetaData.AmountRequested,
                Currency = Currency,
                EPosNumber = _loginInfo.EPosNumber,
                PaymentType = PaymentMetaData.Refund ? GlobalPaymentsUKPaymentMode.Refund : GlobalPaymentsUKPaymentMode.Sale,
                PaymentMode = PaymentMetaData.CardholderNotPresent ? 1 : 0,
            }.GetString();

            // Subscribing before SendMessage means a reply that arrives at once is not missed.
            _host.MessageRecieved += _host_MessageRecieved;
            _host.ClientDisconnected += _host_ClientDisconnected;

            try
            {
                _host.SendMessage(request);
            }
            catch (Exception ex)
            {
                // SuccessInitial stays false, so GetDeclineMessage returns Decline for this case.
                ErrorMessage = "Error sending message to Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
            }


        }

        /// <summary>
        /// Runs on the UI thread through InvokeIfRequired, and DoEvents lets the Error text paint
        /// before the window closes. A disconnect at any stage, even after a successful reply, ends
        /// the window with this message.
        /// </summary>
        void _host_ClientDisconnected(object sender, ClientConnectionEventArgs args)
        {
            InvokeIfRequired(this, delegate
            {
                ErrorMessage = "Connection lost with the pinpad. If pinpad is still processing payment, please handle it manually.";
                lblDL1.Text = "Error";
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                CloseMe();
            });
        }

        /// <summary>
        /// Called on the host's thread, so every UI change goes through DisplayMessage, CloseMe or
        /// InvokeIfRequired. Replies of other types are ignored.
        /// </summary>
        void _host_MessageRecieved(object sender, RawMessageEventArgs args)
        {
            var message = GlobalPaymentsUKResponseMessage.FromString(args.RawMessage);
            if (message.MessageType == GlobalPaymentsUKResponseMessageType.Command)
            {
                // A Command reply is read as the payment result and kept even on failure, so
                // GetDeclineMessage can show its user message.
                var paymentMessage = message as GlobalPaymentsUKResponseMessagePaymentFinalization;
                PaymentMetaData.FinalizationResponse = paymentMessage;
                if (paymentMessage.TransactionStatus == GlobalPaymentsUKTransactionResponse.Success)
                {
                    DisplayMessage("Success");
                    PaymentMetaData.SuccessInitial = true;
                    RequestReceiptsFromPinpad();
                }
                else
                {
                    DisplayMessage(paymentMessage.GetUserMessage());
                    // Only a cancel ends here without a receipt; any other failure still asks for
                    // receipts.
                    if (paymentMessage.TransactionStatus == GlobalPaymentsUKTransactionResponse.Cancelled)
                    {
                        PaymentMetaData.SuccessInitial = false;
                        PaymentMetaData.IsCancelled = true;
                        CloseMe();
                    }
                    else
                    {
                        //Sometimes the pinpad will say something like invalid card then do nothing, in this case we should do get a receipt.
                        RequestReceiptsFromPinpad();
                    }
                }
            }
            else if (message.MessageType == GlobalPaymentsUKResponseMessageType.Broadcast)
            {
                var paymentMessage = message as GlobalPaymentsUKResponseMessagePaymentBroadcast;
                // Status text from the pinpad: the description if it has data, otherwise the code.
                DisplayMessage(paymentMessage.Description.ContainsData() ? paymentMessage.Description : paymentMessage.Code);
            }
            else if (message.MessageType == GlobalPaymentsUKResponseMessageType.Receipt)
            {
                var paymentMessage = message as GlobalPaymentsUKResponseMessageReceipt;
                // Kept so the buttons, the timer and the reversal branch can reach the transaction
                // number and the cardholder copies.
                PaymentMetaData.Receipt = paymentMessage;

                // The merchant copy is printed for every receipt, before any signature check.
                PrintReceipt(null, paymentMessage.MerchantReceipt);

                if (paymentMessage.MetaData.RequiresSignatureVerification)
                {
                    RequestSignatureVerification(paymentMessage);
                }
                else
                {
                    // Without a signature check, the cardholder copy prints only when the
                    // receipt's metadata asks for it by default.
                    if (paymentMessage.MetaData.PrintCardHolderReceiptByDefault)
                    {
                        PrintReceipt(null, paymentMessage.CardHolderReceipt);
                    }
                    CloseMe();
                }
            }
            else if (message.MessageType == GlobalPaymentsUKResponseMessageType.Reversal)
            {
                var paymentMessage = message as GlobalPaymentsUKResponseMessagePaymentReversal;
                PaymentMetaData.ReversalResponse = paymentMessage;
                // Both outcomes close the window, and SignatureVerified stays false, so
                // PaymentCollectedSuccessfully is false either way. A successful reversal prints
                // the void cardholder copy; a failed one prints the normal copy.
                if (paymentMessage.TransactionStatus == GlobalPaymentsUKTransactionResponse.Success)
                {
                    PaymentMetaData.SignatureVerificationReversalSuccess = true;
                    DisplayMessage("PAYMENT REVERSED");
                    PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceiptVoid);
                    CloseMe();
                }
                else
                {
                    PaymentMetaData.SignatureVerificationReversalSuccess = false;
                    DisplayMessage("REVERSAL FAILURE");
                    PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
                    CloseMe();
                }
            }
        }

        /// <summary>
        /// Setting CurrentStep first makes Yes and No take the signature branch; the worker only
        /// marshals back to the UI thread to show the prompt and start the timer.
        /// </summary>
        private void RequestSignatureVerification(GlobalPaymentsUKResponseMessageReceipt reciept)
        {
            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.SignatureVerifiction;
            PaymentMetaData.SignatureVerificationRequired = true;
            var w = new BackgroundWorker();
            w.DoWork += SignatureVerificationWorker_DoWork;
            w.RunWorkerAsync();
        }

        private void PromptForCardHolderReceipt(GlobalPaymentsUKResponseMessageReceipt reciept)
        {
            PaymentMetaData.Receipt = reciept;
            PaymentMetaData.CurrentStep = GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt;
            var w = new BackgroundWorker();
            w.DoWork += CardHolderReceiptPrompt_DoWork;
            w.RunWorkerAsync();
        }

        void CardHolderReceiptPrompt_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, delegate
            {
                lblDL1.Text = "PRINT CARDHOLDER RECEIPT?";
                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnYes.Visible = true;
                btnNo.Visible = true;
            });
        }

        private void SignatureVerificationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InvokeIfRequired(this, delegate
            {
                // Enabled inside the UI-thread delegate, since a Windows Forms timer ticks through
                // that thread's message loop.
                _timerSignatureVerifications.Enabled = true;
                lblDL1.Text = "SIGNATURE VERIFIED?";
                btnYes.Text = "Yes";
                btnNo.Text = "No";
                btnYes.Visible = true;
                btnNo.Visible = true;
            });
        }


        /// <summary>
        /// The receipt request is sent from a BackgroundWorker thread rather than from the thread
        /// that delivered the reply.
        /// </summary>
        private void RequestReceiptsFromPinpad()
        {
            var w = new BackgroundWorker();
            w.DoWork += requestReceiptWorker_DoWork;
            w.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread. An exception from SendMessage is reported through ErrorMessage
        /// and the window is closed.
        /// </summary>
        void requestReceiptWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var receiptRequest = new GlobalPaymentsUKReceiptRequest();
            try
            {
                _host.SendMessage(receiptRequest.GetString());
            }
            catch (Exception ex)
            {
                ErrorMessage = "Error requesting receipt from Pinpad. If pinpad is still processing payment, please handle it manually. Details: " + ex.Message;
                CloseMe();
            }
        }

        private void btn1_Click(object sender, EventArgs e)
        {

        }

        private void btn2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the event to a local so a handler removed between the null check and the call
        /// cannot cause a NullReferenceException.
        /// </summary>
        private void PrintReceipt(int? width, string data)
        {
            var onReceiptReady = OnReceiptReady;
            if (onReceiptReady != null)
            {
                onReceiptReady(this, new GlobalPaymentsUKReceiptReadyEventArgs(width, data));
            }
        }

        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, delegate
            {
                lblDL1.Text = message;
            });
        }

        /// <summary>
        /// Sets _closeMe before Close so OnFormClosing lets this close through; any thread may call
        /// this.
        /// </summary>
        private void CloseMe()
        {
            InvokeIfRequired(this, delegate
            {
                _closeMe = true;
                Close();
            });
        }

        #region Pinpad UI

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
        /// With no receipt there is nothing to print, so Yes just closes. At the signature step,
        /// Yes confirms the payment and prints the cardholder copy; every path then closes the
        /// window.
        /// </summary>
        private void btnYes_Click(object sender, EventArgs e)
        {
            if (PaymentMetaData.Receipt == null)
            {
                CloseMe();
                return;
            }
            if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.SignatureVerifiction)
            {
                PaymentMetaData.SignatureVerified = true;
                PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
            }
            else if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt)
            {
                PrintReceipt(null, PaymentMetaData.Receipt.CardHolderReceipt);
            }
            CloseMe();
        }

        /// <summary>
        /// At the signature step, No disables the timer and both buttons and sends a reversal,
        /// leaving the window open until the Reversal reply closes it. In any other step with a
        /// receipt, apart from the cardholder-copy prompt, the click does nothing.
        /// </summary>
        private void btnNo_Click(object sender, EventArgs e)
        {
            if (PaymentMetaData.Receipt == null)
            {
                CloseMe();
                return;
            }
            if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.SignatureVerifiction)
            {
                _timerSignatureVerifications.Enabled = false;
                btnNo.Enabled = false;
                btnYes.Enabled = false;
                PaymentMetaData.SignatureVerified = false;
                var reversal = new GlobalPaymentsUKReversalRequest(PaymentMetaData.Receipt.MetaData.TransactionNumber, _loginInfo.EPosNumber);
                _host.SendMessage(reversal.GetString());
            }
            else if (PaymentMetaData.CurrentStep == GlobalPaymentsUKPaymentStep.CardHolderCopyPrompt)
            {
                CloseMe();
            }
        }

        #endregion

        #region Windows Designer Code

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
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblDL1 = new System.Windows.Forms.Label();
            this.lblDL2 = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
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
            this.lblDL2.Visible = false;
            // 
            // btnYes
            // 
            this.btnYes.Location = new System.Drawing.Point(189, 78);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(93, 23);
            this.btnYes.TabIndex = 2;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            this.btnNo.Location = new System.Drawing.Point(288, 78);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(93, 23);
            this.btnNo.TabIndex = 3;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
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
            // frmGlobalPaymentsUKPinpad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 130);
            this.ControlBox = false;
            this.Controls.Add(this.lblClickMessage);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblDL2);
            this.Controls.Add(this.lblDL1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmGlobalPaymentsUKPinpad";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pinpad - Waiting...";
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
