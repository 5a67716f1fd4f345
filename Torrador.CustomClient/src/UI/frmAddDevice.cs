/*
 * Fills the list from the editor's entries, and the form sets DeviceType only when OK is confirmed
 * with a type selected. Cancel returns Cancel and leaves DeviceType as it was. Double-click and OK
 * share one handler.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Picks the type of a further device. Only types of which several can be configured
    /// (IMultiDevice) are offered; the others already have their one entry in the editor.
    /// </summary>
    public class frmAddDevice : Form
    {
        private ListBox lstTypes;
        private Button btnOK;
        private Button btnCancel;

        public frmAddDevice()
        {
            InitializeComponent();
        }

        public Type DeviceType { get; set; }

        public void Initialize(BindingList<DeviceData> availableDevices)
        {
            lstTypes.Items.Clear();
            foreach (DeviceData data in availableDevices)
            {
                // Several entries can share a type, so Contains keeps each type to one row.
                if (typeof(IMultiDevice).IsAssignableFrom(data.DeviceType) && !lstTypes.Items.Contains(data.DeviceType))
                {
                    lstTypes.Items.Add(data.DeviceType);
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected, OK or a double-click on empty space leaves the dialog open.
            if (lstTypes.SelectedItem == null)
                return;

            DeviceType = (Type)lstTypes.SelectedItem;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lstTypes = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstTypes
            // 
            this.lstTypes.DisplayMember = "Name";
            this.lstTypes.Location = new System.Drawing.Point(12, 12);
            this.lstTypes.Name = "lstTypes";
            this.lstTypes.Size = new System.Drawing.Size(260, 199);
            this.lstTypes.TabIndex = 0;
            this.lstTypes.DoubleClick += new System.EventHandler(this.btnOK_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(116, 222);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(197, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmAddDevice
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 257);
            this.Controls.Add(this.lstTypes);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAddDevice";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Device";
            this.ResumeLayout(false);
        }
    }
}
