namespace Torrador.CustomClient.Drivers
{
    partial class frmOciusPaywareReports
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblDL1;
        private System.Windows.Forms.Label lblDL2;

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
            this.lblDL1.Text = "PRINTING";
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
            this.lblDL2.Text = "Please wait...";
            this.lblDL2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmOciusPaywareReports
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(573, 82);
            this.ControlBox = false;
            this.Controls.Add(this.lblDL2);
            this.Controls.Add(this.lblDL1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmOciusPaywareReports";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDQ - Waiting...";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
