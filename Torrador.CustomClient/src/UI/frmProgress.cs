/*
 * A fixed-size, topmost dialog with no control box that shows a progress bar under a bold main
 * line and a regular sub line. Its properties pass straight through to those three controls.
 * Setting either text repaints the form at once, so updates show even while the calling thread
 * keeps working.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrador.CustomClient.UI
{
	public class frmProgress : System.Windows.Forms.Form
	{

		#region Member Variables
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label lblMainText;
		private System.Windows.Forms.Label lblSubText;
		#endregion

		#region Constructors
		public frmProgress()
		{
			InitializeComponent();

			// Clears the designer's placeholder texts.
			lblMainText.Text = "";
			lblSubText.Text = "";
		}
		#endregion

		#region Properties
		public int Minimum
		{
			get
			{
				return progressBar1.Minimum;
			}
			set
			{
				progressBar1.Minimum = value;
			}
		}
		public int Maximum
		{
			get
			{
				return progressBar1.Maximum;
			}
			set
			{
				progressBar1.Maximum = value;
			}
		}
		public int ProgressValue
		{
			get
			{
				return progressBar1.Value;
			}
			set
			{
				// ProgressBar throws ArgumentOutOfRangeException for a value outside
				// Minimum..Maximum, so set the range first.
				progressBar1.Value = value;
			}
		}

		public string MainText
		{
			get
			{
				return lblMainText.Text;
			}
			set
			{
				lblMainText.Text = value;
				// Refresh paints the new text immediately instead of waiting for the message loop.
				this.Refresh();
			}
		}

		public string SubText
		{
			get
			{
				return lblSubText.Text;
			}
			set
			{
				lblSubText.Text = value;
				this.Refresh();
			}
		}
		#endregion
  
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMainText = new System.Windows.Forms.Label();
            this.lblSubText = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(10, 55);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(375, 18);
            this.progressBar1.TabIndex = 0;
            // 
            // lblMainText
            // 
            this.lblMainText.AutoSize = true;
            this.lblMainText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMainText.Location = new System.Drawing.Point(10, 10);
            this.lblMainText.Name = "lblMainText";
            this.lblMainText.Size = new System.Drawing.Size(52, 13);
            this.lblMainText.TabIndex = 1;
            this.lblMainText.Text = "<Main>";
            // 
            // lblSubText
            // 
            this.lblSubText.AutoSize = true;
            this.lblSubText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSubText.Location = new System.Drawing.Point(10, 26);
            this.lblSubText.Name = "lblSubText";
            this.lblSubText.Size = new System.Drawing.Size(61, 13);
            this.lblSubText.TabIndex = 2;
            this.lblSubText.Text = "<Subtext>";
            // 
            // frmProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 80);
            this.ControlBox = false;
            this.Controls.Add(this.lblSubText);
            this.Controls.Add(this.lblMainText);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "frmProgress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Torrador Custom Client";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
	}
}
