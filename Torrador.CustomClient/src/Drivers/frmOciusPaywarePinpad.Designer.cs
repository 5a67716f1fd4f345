namespace Torrador.CustomClient.Drivers
{
    partial class frmOciusPaywarePinpad
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblDL1 = new System.Windows.Forms.Label();
            this.lblDL2 = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.pnlUserInput = new System.Windows.Forms.Panel();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.lblAuthCode = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.pnlUserInput.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblDL1
            // 
            this.lblDL1.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblDL1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDL1.Location = new System.Drawing.Point(5, 5);
            this.lblDL1.Name = "lblDL1";
            this.lblDL1.Size = new System.Drawing.Size(658, 25);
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
            this.lblDL2.Size = new System.Drawing.Size(658, 47);
            this.lblDL2.TabIndex = 1;
            this.lblDL2.Text = "label1";
            this.lblDL2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnYes
            // 
            this.btnYes.Location = new System.Drawing.Point(242, 113);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(93, 23);
            this.btnYes.TabIndex = 2;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            // 
            // btnNo
            // 
            this.btnNo.Location = new System.Drawing.Point(341, 113);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(93, 23);
            this.btnNo.TabIndex = 3;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            // 
            // pnlUserInput
            // 
            this.pnlUserInput.Controls.Add(this.txtInput);
            this.pnlUserInput.Controls.Add(this.lblAuthCode);
            this.pnlUserInput.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlUserInput.Location = new System.Drawing.Point(5, 77);
            this.pnlUserInput.Name = "pnlUserInput";
            this.pnlUserInput.Size = new System.Drawing.Size(658, 30);
            this.pnlUserInput.TabIndex = 5;
            this.pnlUserInput.Visible = false;
            // 
            // txtInput
            // 
            this.txtInput.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.txtInput.Location = new System.Drawing.Point(287, 6);
            this.txtInput.MaxLength = 9;
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(178, 20);
            this.txtInput.TabIndex = 1;
            this.txtInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtInput_KeyPress);
            // 
            // lblAuthCode
            // 
            this.lblAuthCode.AutoSize = true;
            this.lblAuthCode.Location = new System.Drawing.Point(221, 9);
            this.lblAuthCode.Name = "lblAuthCode";
            this.lblAuthCode.Size = new System.Drawing.Size(60, 13);
            this.lblAuthCode.TabIndex = 0;
            this.lblAuthCode.Text = "Auth Code:";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(292, 113);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(93, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // frmOciusPaywarePinpad
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(668, 144);
            this.ControlBox = false;
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.pnlUserInput);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblDL2);
            this.Controls.Add(this.lblDL1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "frmOciusPaywarePinpad";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PDQ - Waiting...";
            this.pnlUserInput.ResumeLayout(false);
            this.pnlUserInput.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblDL1;
        private System.Windows.Forms.Label lblDL2;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Panel pnlUserInput;
        private System.Windows.Forms.Label lblAuthCode;
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Button btnOk;
    }
}
