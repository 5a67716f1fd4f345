/*
 * Loads the file named by Utility.GetDevicesFileName into a multiline box. On Save, the text is
 * checked with Utility.ValidateXML before that same file is overwritten.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// Edits the devices file as text. Save writes it only when it reads as a valid devices file,
    /// then exits the application so the new devices take effect at the next start.
    /// </summary>
    public class frmEditDevicesText : Form
    {
        private TextBox txtDevices;
        private Button btnSave;
        private Button btnCancel;

        public frmEditDevicesText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the dialog is shown. It reads the whole file, so a missing file
        /// throws here. Select(0, 0) puts the caret at the start with nothing selected.
        /// </summary>
        public void Configure()
        {
            Text = "Edit Devices - " + Utility.GetDevicesFileName();
            txtDevices.Text = File.ReadAllText(Utility.GetDevicesFileName());
            txtDevices.Select(0, 0);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Any non-empty message means the text is invalid. The file is left untouched and the
            // dialog stays open for correction.
            string errors = Utility.ValidateXML(txtDevices.Text);
            if (!string.IsNullOrEmpty(errors))
            {
                MessageBox.Show("The devices are not valid and were not saved." + Environment.NewLine + errors, "Invalid XML");
                return;
            }

            File.WriteAllText(Utility.GetDevicesFileName(), txtDevices.Text);
            MessageBox.Show("New settings saved successfully. Application will now exit. Please start the application for new settings to take effect", "Settings Saved");
            DialogResult = DialogResult.OK;
            Application.Exit();
        }

        /// <summary>
        /// Cancel carries DialogResult.Cancel and is the CancelButton, so both the button and Esc
        /// close the dialog without saving.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtDevices = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtDevices
            // 
            this.txtDevices.AcceptsReturn = true;
            this.txtDevices.AcceptsTab = true;
            this.txtDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDevices.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtDevices.Location = new System.Drawing.Point(12, 12);
            this.txtDevices.Multiline = true;
            this.txtDevices.Name = "txtDevices";
            this.txtDevices.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtDevices.Size = new System.Drawing.Size(660, 500);
            this.txtDevices.TabIndex = 0;
            this.txtDevices.WordWrap = false;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(514, 522);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(77, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(595, 522);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(77, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmEditDevicesText
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(684, 557);
            this.Controls.Add(this.txtDevices);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Name = "frmEditDevicesText";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit Devices";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
