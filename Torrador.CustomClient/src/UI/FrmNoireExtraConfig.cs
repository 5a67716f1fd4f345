/*
 * Runs maintenance commands against a NoireClient terminal from a small dialog and reports each
 * outcome in a message box. InitializeMe must be called after construction: it stores the client
 * and probes the device, and every button handler calls Client, which stays null until then. Each
 * handler makes one client call, shows its result or response code, and turns any exception into a
 * message box instead of letting it escape the click. Query Terminal runs at once, while the other
 * commands first ask for a Yes/No confirmation and do nothing on No.
 */
using System;
using System.Windows.Forms;
using Torrador.CustomClient.Drivers;

namespace Torrador.CustomClient.UI
{
    public class frmNoireExtraConfig : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnQueryTerminal;
        private System.Windows.Forms.Button btnInitializeTerminal;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblStatusValue;
        private System.Windows.Forms.Button btnCloseBusinessDay;
        private System.Windows.Forms.Button btnSync;
        private System.Windows.Forms.Button btnHost1Download;
        private System.Windows.Forms.Button btnHost2Download;
                
        /// <summary>
        /// Set only by InitializeMe. Every click handler calls members on it, so it must be
        /// assigned before the form is used.
        /// </summary>
        public NoireClient Client { get; private set; }

        public frmNoireExtraConfig()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The client is stored before the probe, so it is kept even when IsAlive throws and the
        /// buttons still try to use it. The status label shows only whether the probe threw.
        /// </summary>
        public void InitializeMe(NoireClient client)
        {
            Client = client;
            try
            {
                // The return value is ignored, so only an exception marks the device as not found.
                client.IsAlive();
                lblStatusValue.Text = "Connected";
            }
            catch (Exception ex)
            {
                lblStatusValue.Text = "Not Found.";
                MessageBox.Show("Error connecting to the device:" + ex.Message);                
            }                        
        }

        private void btnQueryTerminal_Click(object sender, EventArgs e)
        {
            try
            {
                // The only command with no confirmation. It shows the DeviceInfo of the query
                // result directly.
                MessageBox.Show(Client.Query().DeviceInfo);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error querying the device:" + ex.Message); 
            }

        }

        private void btnInitializeTerminal_Click(object sender, EventArgs e)
        {
            // The confirmation sits outside the try, so only the device call and the display of
            // its response are guarded.
            if (MessageBox.Show("This can take few minutes to finish. Are you sure you want to continue?", "Initialize Terminal", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                try
                {
                    var response = Client.InitializeDevice();
                    // Shows the response through its ToString, so what the user sees depends on
                    // how the response type formats itself.
                    MessageBox.Show("Response:" + response.ToString());
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error initializing the device:" + ex.Message);
                }
            }

        }

        private void btnCloseBusinessDay_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to close the business day?", "Business Day Close", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Each click builds a new request with a fresh GUID as TranId, so two
                    // confirmed clicks send two distinct transaction ids. Conditional is always
                    // false here.
                    var request = new NoireClientDayCloseRequest
                    {
                        Conditional = false,
                        TranId = Guid.NewGuid().ToString()
                    };
                    NoireClientDayCloseResponse response = Client.CloseDay(request);
                    // Success is taken from IsSuccess alone. On failure only ResponseCode is shown
                    // to the user.
                    if (response.IsSuccess)
                    {
                        MessageBox.Show("Business day closed successfully!");
                    }
                    else
                    {
                        MessageBox.Show("Failed to close business day. Response code: " + response.ResponseCode);
                    }

                }
            }
            catch (Exception ce)
            {
                MessageBox.Show("Failed." + ce.Message);
            }
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            try
            {               
                if (MessageBox.Show("Are you sure you want to call the sync function?", "Business Day Close", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Sync reports through an int. Zero counts as success; any other value, for
                    // example 5, shows "Failed - Response code:5" with an error icon.
                    int responseCode = Client.Sync();
                    if (responseCode == 0)
                    {
                        MessageBox.Show("Success", "Sync- Success",MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("Failed - Response code:"+ responseCode.ToString(), "Sync- Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ce)
            {
                MessageBox.Show("Failed." + ce.Message);
            }
        }

        private void btnHost1Download_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to call the Host1Download function?", "Business Day Close", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Same convention as Sync: a response code of 0 is success and any other code
                    // is shown as a failure.
                    int responseCode = Client.Host1Download();
                    if (responseCode == 0)
                    {
                        MessageBox.Show("Success", "Host1 Download - Success", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("Failed - Response code:" + responseCode.ToString(), "Host1 Download - Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ce)
            {
                MessageBox.Show("Failed." + ce.Message);
            }
        }

        private void btnHost2Download_Click(object sender, EventArgs e)
        {
            try
            {
                if (MessageBox.Show("Are you sure you want to call the Host2Download function?", "Business Day Close", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Same convention as Host1 Download: a response code of 0 is success and any
                    // other code is shown as a failure.
                    int responseCode = Client.Host2Download();
                    if (responseCode == 0)
                    {
                        MessageBox.Show("Success", "Host2 Download - Success", MessageBoxButtons.OK);
                    }
                    else
                    {
                        MessageBox.Show("Failed - Response code:" + responseCode.ToString(), "Host2 Download - Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ce)
            {
                MessageBox.Show("Failed." + ce.Message);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// button2 has no click handler. Its DialogResult of OK closes the form when it is shown
        /// modally. lblStatusValue starts with placeholder text that InitializeMe replaces.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnQueryTerminal = new System.Windows.Forms.Button();
            this.btnInitializeTerminal = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblStatusValue = new System.Windows.Forms.Label();
            this.btnCloseBusinessDay = new System.Windows.Forms.Button();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnHost1Download = new System.Windows.Forms.Button();
            this.btnHost2Download = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnQueryTerminal
            // 
            this.btnQueryTerminal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnQueryTerminal.Location = new System.Drawing.Point(12, 55);
            this.btnQueryTerminal.Name = "btnQueryTerminal";
            this.btnQueryTerminal.Size = new System.Drawing.Size(185, 23);
            this.btnQueryTerminal.TabIndex = 16;
            this.btnQueryTerminal.Text = "Query Terminal";
            this.btnQueryTerminal.UseVisualStyleBackColor = true;
            this.btnQueryTerminal.Click += new System.EventHandler(this.btnQueryTerminal_Click);
            // 
            // btnInitializeTerminal
            // 
            this.btnInitializeTerminal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInitializeTerminal.Location = new System.Drawing.Point(12, 84);
            this.btnInitializeTerminal.Name = "btnInitializeTerminal";
            this.btnInitializeTerminal.Size = new System.Drawing.Size(185, 23);
            this.btnInitializeTerminal.TabIndex = 17;
            this.btnInitializeTerminal.Text = "Initialize Terminal";
            this.btnInitializeTerminal.UseVisualStyleBackColor = true;
            this.btnInitializeTerminal.Click += new System.EventHandler(this.btnInitializeTerminal_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.Location = new System.Drawing.Point(20, 313);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(177, 23);
            this.button2.TabIndex = 18;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(9, 28);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(42, 13);
            this.lblStatus.TabIndex = 20;
            this.lblStatus.Text = "Status:";
            // 
            // lblStatusValue
            // 
            this.lblStatusValue.AutoSize = true;
            this.lblStatusValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatusValue.Location = new System.Drawing.Point(75, 28);
            this.lblStatusValue.Name = "lblStatusValue";
            this.lblStatusValue.Size = new System.Drawing.Size(42, 13);
            this.lblStatusValue.TabIndex = 21;
            this.lblStatusValue.Text = "Status:";
            // 
            // btnCloseBusinessDay
            // 
            this.btnCloseBusinessDay.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCloseBusinessDay.Location = new System.Drawing.Point(12, 200);
            this.btnCloseBusinessDay.Name = "btnCloseBusinessDay";
            this.btnCloseBusinessDay.Size = new System.Drawing.Size(185, 23);
            this.btnCloseBusinessDay.TabIndex = 22;
            this.btnCloseBusinessDay.Text = "Close Business Day";
            this.btnCloseBusinessDay.UseVisualStyleBackColor = true;
            this.btnCloseBusinessDay.Click += new System.EventHandler(this.btnCloseBusinessDay_Click);
            // 
            // btnSync
            // 
            this.btnSync.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSync.Location = new System.Drawing.Point(12, 113);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(185, 23);
            this.btnSync.TabIndex = 23;
            this.btnSync.Text = "Sync";
            this.btnSync.UseVisualStyleBackColor = true;
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // btnHost1Download
            // 
            this.btnHost1Download.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnHost1Download.Location = new System.Drawing.Point(12, 142);
            this.btnHost1Download.Name = "btnHost1Download";
            this.btnHost1Download.Size = new System.Drawing.Size(185, 23);
            this.btnHost1Download.TabIndex = 24;
            this.btnHost1Download.Text = "Host1 Download";
            this.btnHost1Download.UseVisualStyleBackColor = true;
            this.btnHost1Download.Click += new System.EventHandler(this.btnHost1Download_Click);
            // 
            // btnHost2Download
            // 
            this.btnHost2Download.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnHost2Download.Location = new System.Drawing.Point(12, 171);
            this.btnHost2Download.Name = "btnHost2Download";
            this.btnHost2Download.Size = new System.Drawing.Size(185, 23);
            this.btnHost2Download.TabIndex = 25;
            this.btnHost2Download.Text = "Host2 Download";
            this.btnHost2Download.UseVisualStyleBackColor = true;
            this.btnHost2Download.Click += new System.EventHandler(this.btnHost2Download_Click);
            // 
            // frmNoireExtraConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(212, 348);
            this.Controls.Add(this.btnHost2Download);
            this.Controls.Add(this.btnHost1Download);
            this.Controls.Add(this.btnSync);
            this.Controls.Add(this.btnCloseBusinessDay);
            this.Controls.Add(this.lblStatusValue);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnInitializeTerminal);
            this.Controls.Add(this.btnQueryTerminal);
            this.Name = "frmNoireExtraConfig";
            this.Text = "Noire";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
