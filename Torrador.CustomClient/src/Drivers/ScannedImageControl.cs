/*
 * Shows one scanned page, zoomed to fit, with a Delete button anchored to the top right. The
 * button only raises OnDeleteClicked, which leaves the actual removal to whoever subscribed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// One scanned page in the document scanner's list: a thumbnail of the page and a button
    /// that asks the owner to delete it.
    /// </summary>
    public class ScannedImageControl : UserControl
    {
        private PictureBox picImage;
        private Button cmdDelete;

        public event EventHandler OnDeleteClicked;

        public ScannedImageControl()
        {
            InitializeComponent();
        }

        public void SetPicture(Image img)
        {
            picImage.Image = img;
        }

        /// <summary>
        /// A full-size copy of the page, independent of the thumbnail shown.
        /// </summary>
        public Bitmap GetBitmap()
        {
            // The copy takes the page's own pixel size rather than the zoomed display size, and
            // belongs to the caller, who disposes it.
            return new Bitmap(picImage.Image);
        }

        private void cmdDelete_Click(object sender, EventArgs e)
        {
            if (OnDeleteClicked != null)
                OnDeleteClicked(this, e);
        }

        private void InitializeComponent()
        {
            this.picImage = new PictureBox();
            this.cmdDelete = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            this.SuspendLayout();
            //
            // picImage
            //
            this.picImage.BorderStyle = BorderStyle.FixedSingle;
            this.picImage.Dock = DockStyle.Fill;
            this.picImage.Name = "picImage";
            this.picImage.SizeMode = PictureBoxSizeMode.Zoom;
            this.picImage.TabIndex = 1;
            this.picImage.TabStop = false;
            //
            // cmdDelete
            //
            this.cmdDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cmdDelete.Location = new Point(122, 3);
            this.cmdDelete.Name = "cmdDelete";
            this.cmdDelete.Size = new Size(75, 23);
            this.cmdDelete.TabIndex = 0;
            this.cmdDelete.Text = "&Delete";
            this.cmdDelete.UseVisualStyleBackColor = true;
            this.cmdDelete.Click += new EventHandler(this.cmdDelete_Click);
            //
            // ScannedImageControl
            //
            this.Controls.Add(this.cmdDelete);
            this.Controls.Add(this.picImage);
            this.Name = "ScannedImageControl";
            this.Size = new Size(200, 150);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
