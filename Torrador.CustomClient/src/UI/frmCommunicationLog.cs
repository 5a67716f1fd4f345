/*
 * AddMessage adds one row per message with the time, direction, device id, subject and joined
 * parameters, then scrolls that row into view. The FormClosing handler turns a close by the user
 * into Hide. A close for any other reason, such as Application.Exit, is not stopped.
 */
using System;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Comms;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Lists every message sent and received, newest last, with its time. Closing only hides it,
    /// so the list is kept.
    /// </summary>
    public class frmCommunicationLog : Form
    {
        private ListView lvwMessages;
        private ColumnHeader colTime;
        private ColumnHeader colDirection;
        private ColumnHeader colDevice;
        private ColumnHeader colSubject;
        private ColumnHeader colParameters;

        public frmCommunicationLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// sent is true for a message sent, false for one received. Parameters are listed as
        /// NAME=value separated by "; ".
        /// </summary>
        public void AddMessage(Message message, bool sent)
        {
            string parameters = string.Empty;
            foreach (MessageParameter parameter in message.MessageParameters)
            {
                // Example: parameters A=1 and B=2 give "A=1; B=2". The separator goes only before
                // the second and later ones, and a message with no parameters leaves the column
                // empty.
                parameters += (parameters.Length > 0 ? "; " : "") + parameter.Name + "=" + parameter.Value;
            }

            // The time is when the row is added, in the current culture's long time format.
            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
            item.SubItems.Add(sent ? "Sent" : "Received");
            item.SubItems.Add(message.DeviceId.ToString());
            item.SubItems.Add(message.Subject);
            item.SubItems.Add(parameters);
            lvwMessages.Items.Add(item);
            item.EnsureVisible();
        }

        private void frmCommunicationLog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void InitializeComponent()
        {
            this.lvwMessages = new System.Windows.Forms.ListView();
            this.colTime = new System.Windows.Forms.ColumnHeader();
            this.colDirection = new System.Windows.Forms.ColumnHeader();
            this.colDevice = new System.Windows.Forms.ColumnHeader();
            this.colSubject = new System.Windows.Forms.ColumnHeader();
            this.colParameters = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // lvwMessages
            // 
            this.lvwMessages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTime,
            this.colDirection,
            this.colDevice,
            this.colSubject,
            this.colParameters});
            this.lvwMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvwMessages.FullRowSelect = true;
            this.lvwMessages.Name = "lvwMessages";
            this.lvwMessages.View = System.Windows.Forms.View.Details;
            this.colTime.Text = "Time";
            this.colTime.Width = 70;
            this.colDirection.Text = "Direction";
            this.colDirection.Width = 65;
            this.colDevice.Text = "Device";
            this.colDevice.Width = 50;
            this.colSubject.Text = "Subject";
            this.colSubject.Width = 150;
            this.colParameters.Text = "Parameters";
            this.colParameters.Width = 400;
            // 
            // frmCommunicationLog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 400);
            this.Controls.Add(this.lvwMessages);
            this.Name = "frmCommunicationLog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Communication Log";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCommunicationLog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
