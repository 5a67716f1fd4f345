/*
 * Gives operators a small window of buttons, each sending one report command (BANKING, EOD, XBAL,
 * ZBAL, REPORT) to the pinpad through the shared host, and shows the latest reply in a label.
 * Host, LoginInfo and Printer must be assigned before the window is shown. OnShown subscribes to
 * the host's message and disconnect events, and OnFormClosed removes those handlers. Receipt
 * replies with auxiliary text go to the printer, Command replies show their user message, and all
 * label updates run on the UI thread through DisplayMessage.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;


namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    public class frmGlobalPaymensUKConfiguration : Form
    {
        private Button btnZBalance;
        private Button btnXBalance;
        private Button btnBanking;
        private Button btnEOD;
        private Button button1;
        private Label lblOutput;
        private const string NEW_LINE = "\\n";

        /// <summary>
        /// Used without null checks by OnShown, OnFormClosed and every button, so it must be set
        /// before showing.
        /// </summary>
        public GlobalPaymentsUKServiceHost Host { get; set; }

        /// <summary>
        /// Supplies the EPOS number written as the first two characters of every command.
        /// </summary>
        public GlobalPaymentsUKLoginInfo LoginInfo { get; set; }

        public Torrador.Win.DeviceHandling.Devices.ReceiptPrinter Printer { get; set; }

        public frmGlobalPaymensUKConfiguration()
        {
            InitializeComponent();
        }

        private void btnZBalance_Click(object sender, EventArgs e)
        {
            // With EPOS number 3 this sends 03, 00000000, 1, 0, 1, 826, ZBAL000000, A010 and B010
            // joined with no separators.
            var request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "ZBAL");
            // The label holds one message, so this status is overwritten by the next reply or
            // disconnect notice.
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnBanking_Click(object sender, EventArgs e)
        {
            var request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "BANKING");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnEOD_Click(object sender, EventArgs e)
        {
            var request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "EOD");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        private void btnXBalance_Click(object sender, EventArgs e)
        {
            var request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "XBAL");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        /// <summary>
        /// The button captioned Print Report sends the REPORT command.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            var request = new GlobalPaymentsUKReportRequest(LoginInfo.EPosNumber, "REPORT");
            DisplayMessage("Command Sent");
            Host.SendMessage(request.GetString());
        }

        #region Host Event Handlers

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Handlers are attached once the form is visible and removed in OnFormClosed, so the
            // host stops calling into a closed form.
            Host.MessageRecieved += Host_MessageRecieved;
            Host.ClientDisconnected += Host_ClientDisconnected;
        }

        /// <summary>
        /// May run on the host's thread; replies of types other than Receipt and Command are
        /// ignored.
        /// </summary>
        private void Host_MessageRecieved(object sender, RawMessageEventArgs args)
        {
            var message = GlobalPaymentsUKResponseMessage.FromString(args.RawMessage);
            if (message.MessageType == GlobalPaymentsUKResponseMessageType.Receipt)
            {
                var receiptMessage = message as GlobalPaymentsUKResponseMessageReceipt;
                // The report content comes in AuxiliaryReceipt; when it has no data, the user is
                // told nothing was printed.
                if (receiptMessage.AuxiliaryReceipt.ContainsData())
                {
                    DisplayMessage("Sent to printer");
                    PrintReport(receiptMessage.AuxiliaryReceipt);
                }
                else
                {
                    DisplayMessage("Nothing to send to printer");
                }
            }
            else if (message.MessageType == GlobalPaymentsUKResponseMessageType.Command)
            {
                var commandMessage = message as GlobalPaymentsUKResponseMessageCommand;
                DisplayMessage(commandMessage.GetUserMessage());
            }
        }

        private void Host_ClientDisconnected(object sender, ClientConnectionEventArgs args)
        {
            DisplayMessage("Disconnected from pinpad");
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Host.MessageRecieved -= Host_MessageRecieved;
            Host.ClientDisconnected -= Host_ClientDisconnected;
        }

        #region Utility

        /// <summary>
        /// Runs the action on the control's UI thread; Invoke blocks the caller until the action
        /// finishes.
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

        private void DisplayMessage(string message)
        {
            InvokeIfRequired(this, delegate
            {
                // Each message replaces the last one and is prefixed with the local time, e.g.
                // 14:05:09 >> Command Sent, in a culture-dependent format.
                lblOutput.Text = DateTime.Now.ToLongTimeString() + " >> " + message;
            });
        }

        private void PrintReport(string data)
        {
            // Empty data is not printed at all.
            if (data.ContainsData())
            {
                // Adds two NEW_LINE markers before the text and eight after, then three newline
                // characters, before handing it to the printer.
                data = NEW_LINE + NEW_LINE + data + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE;
                data += "\n\n\n";
                Printer.PrintText(data);
            }
        }

        #endregion

        #region Windows Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        
        private void InitializeComponent()
        {
            this.btnZBalance = new System.Windows.Forms.Button();
            this.btnXBalance = new System.Windows.Forms.Button();
            this.btnBanking = new System.Windows.Forms.Button();
            this.btnEOD = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.lblOutput = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnZBalance
            // 
            this.btnZBalance.Location = new System.Drawing.Point(25, 113);
            this.btnZBalance.Name = "btnZBalance";
            this.btnZBalance.Size = new System.Drawing.Size(350, 23);
            this.btnZBalance.TabIndex = 0;
            this.btnZBalance.Text = "Z Balance";
            this.btnZBalance.UseVisualStyleBackColor = true;
            this.btnZBalance.Click += new System.EventHandler(this.btnZBalance_Click);
            // 
            // btnXBalance
            // 
            this.btnXBalance.Location = new System.Drawing.Point(25, 84);
            this.btnXBalance.Name = "btnXBalance";
            this.btnXBalance.Size = new System.Drawing.Size(350, 23);
            this.btnXBalance.TabIndex = 1;
            this.btnXBalance.Text = "X Balance";
            this.btnXBalance.UseVisualStyleBackColor = true;
            this.btnXBalance.Click += new System.EventHandler(this.btnXBalance_Click);
            // 
            // btnBanking
            // 
            this.btnBanking.Location = new System.Drawing.Point(25, 28);
            this.btnBanking.Name = "btnBanking";
            this.btnBanking.Size = new System.Drawing.Size(350, 23);
            this.btnBanking.TabIndex = 2;
            this.btnBanking.Text = "Banking";
            this.btnBanking.UseVisualStyleBackColor = true;
            this.btnBanking.Click += new System.EventHandler(this.btnBanking_Click);
            // 
            // btnEOD
            // 
            this.btnEOD.Location = new System.Drawing.Point(25, 57);
            this.btnEOD.Name = "btnEOD";
            this.btnEOD.Size = new System.Drawing.Size(350, 23);
            this.btnEOD.TabIndex = 3;
            this.btnEOD.Text = "EOD";
            this.btnEOD.UseVisualStyleBackColor = true;
            this.btnEOD.Click += new System.EventHandler(this.btnEOD_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(25, 142);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(350, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "Print Report";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblOutput
            // 
            this.lblOutput.Location = new System.Drawing.Point(22, 193);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new System.Drawing.Size(353, 248);
            this.lblOutput.TabIndex = 6;
            // 
            // frmGlobalPaymensUKConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 450);
            this.Controls.Add(this.lblOutput);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btnEOD);
            this.Controls.Add(this.btnBanking);
            this.Controls.Add(this.btnXBalance);
            this.Controls.Add(this.btnZBalance);
            this.MaximizeBox = false;
            this.Name = "frmGlobalPaymensUKConfiguration";
            this.Text = "Commands";
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
