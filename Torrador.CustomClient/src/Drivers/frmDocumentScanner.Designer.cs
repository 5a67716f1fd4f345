namespace Torrador.CustomClient.Drivers
{
    partial class frmDocumentScanner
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
            this.picCAM = new System.Windows.Forms.PictureBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdTakePicture = new System.Windows.Forms.Button();
            this.pnlDocList = new System.Windows.Forms.Panel();
            this.btnUpload = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lblAllowedSizeValue = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picCAM)).BeginInit();
            this.SuspendLayout();
            // 
            // picCAM
            // 
            this.picCAM.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picCAM.Cursor = System.Windows.Forms.Cursors.SizeAll;
            this.picCAM.Location = new System.Drawing.Point(12, 12);
            this.picCAM.Name = "picCAM";
            this.picCAM.Size = new System.Drawing.Size(581, 551);
            this.picCAM.TabIndex = 2;
            this.picCAM.TabStop = false;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(12, 576);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 50);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "&Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // cmdTakePicture
            // 
            this.cmdTakePicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cmdTakePicture.Location = new System.Drawing.Point(599, 12);
            this.cmdTakePicture.Name = "cmdTakePicture";
            this.cmdTakePicture.Size = new System.Drawing.Size(165, 50);
            this.cmdTakePicture.TabIndex = 5;
            this.cmdTakePicture.Text = "&Take Picture";
            this.cmdTakePicture.UseVisualStyleBackColor = true;
            this.cmdTakePicture.Click += new System.EventHandler(this.cmdTakePicture_Click);
            // 
            // pnlDocList
            // 
            this.pnlDocList.AutoScroll = true;
            this.pnlDocList.Location = new System.Drawing.Point(599, 68);
            this.pnlDocList.Name = "pnlDocList";
            this.pnlDocList.Size = new System.Drawing.Size(165, 479);
            this.pnlDocList.TabIndex = 6;
            // 
            // btnUpload
            // 
            this.btnUpload.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpload.Location = new System.Drawing.Point(599, 576);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(165, 50);
            this.btnUpload.TabIndex = 7;
            this.btnUpload.Text = "Review && Upload";
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(596, 550);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Allowed Size:";
            // 
            // lblAllowedSizeValue
            // 
            this.lblAllowedSizeValue.AutoSize = true;
            this.lblAllowedSizeValue.Location = new System.Drawing.Point(663, 550);
            this.lblAllowedSizeValue.Name = "lblAllowedSizeValue";
            this.lblAllowedSizeValue.Size = new System.Drawing.Size(67, 13);
            this.lblAllowedSizeValue.TabIndex = 11;
            this.lblAllowedSizeValue.Text = "Current Size:";
            // 
            // frmDocumentScanner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 638);
            this.Controls.Add(this.lblAllowedSizeValue);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.pnlDocList);
            this.Controls.Add(this.cmdTakePicture);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.picCAM);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDocumentScanner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scan Document";
            ((System.ComponentModel.ISupportInitialize)(this.picCAM)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox picCAM;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdTakePicture;
        private System.Windows.Forms.Panel pnlDocList;
        private System.Windows.Forms.Button btnUpload;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblAllowedSizeValue;
    }
}
