/*
 * The form forwards communicator setup, status and repair and log requests to the single
 * ctlConnectionStatus that InitializeComponent creates and docks. Callers work with the form
 * alone.
 */
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Comms;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Window around ctlConnectionStatus; every member is the control's. Closing only hides it,
    /// so frmMain can show it again.
    /// </summary>
    public class frmConnectionStatus : Form
    {
        /// <summary>
        /// Assigned in InitializeComponent, which the constructor runs first, so every forwarding
        /// member below finds it set.
        /// </summary>
        private ctlConnectionStatus ctlConnectionStatus1;

        public frmConnectionStatus()
        {
            InitializeComponent();
        }

        public CommunicatorStatus CommunicatorStatus
        {
            get { return ctlConnectionStatus1.CommunicatorStatus; }
            set { ctlConnectionStatus1.CommunicatorStatus = value; }
        }

        public void SetFileCommunicator(string inputFilename, string outputFilename)
        {
            ctlConnectionStatus1.SetFileCommunicator(inputFilename, outputFilename);
        }

        public void SetVcComCommunicator(VcComSessionCommunicator communicator)
        {
            ctlConnectionStatus1.SetVcComCommunicator(communicator);
        }

        public void SetMessagingServiceCommunicator(CommunicatorBase communicator)
        {
            ctlConnectionStatus1.SetMessagingServiceCommunicator(communicator);
        }

        /// <summary>
        /// Handlers are attached straight to the control's event. The form keeps no list of its
        /// own, so removing a handler through the form removes it from the control.
        /// </summary>
        public event RequestRepairHandler OnRequestRepair
        {
            add { ctlConnectionStatus1.OnRequestRepair += value; }
            remove { ctlConnectionStatus1.OnRequestRepair -= value; }
        }

        public event RequestLogHandler OnRequestLog
        {
            add { ctlConnectionStatus1.OnRequestLog += value; }
            remove { ctlConnectionStatus1.OnRequestLog -= value; }
        }

        private void frmConnectionStatus_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close becomes a hide. Other reasons, such as application exit or Windows
            // shutdown, close the form normally and do not hold the application open.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Docks the control to fill a fixed-border 422 by 370 client area and hooks FormClosing.
        /// Without that hookup the hide-on-close handler would never run.
        /// </summary>
        private void InitializeComponent()
        {
            this.ctlConnectionStatus1 = new Torrador.CustomClient.UI.ctlConnectionStatus();
            this.SuspendLayout();
            // 
            // ctlConnectionStatus1
            // 
            this.ctlConnectionStatus1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctlConnectionStatus1.Name = "ctlConnectionStatus1";
            // 
            // frmConnectionStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 370);
            this.Controls.Add(this.ctlConnectionStatus1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmConnectionStatus";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connection Status";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmConnectionStatus_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
