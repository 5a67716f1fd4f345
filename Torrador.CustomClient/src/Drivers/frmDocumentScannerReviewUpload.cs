/*
 * Shows the merged page at full size in a scrolling panel and measures its JPEG-encoded length. It
 * enables Upload Now only when that length lies within the allowed range; Upload Now closes with
 * OK and Cancel closes with Cancel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Comms;

namespace Torrador.CustomClient.Drivers
{
    public partial class frmDocumentScannerReviewUpload : Form
    {
        private long _minSize = 0;
        private long _maxSize = 0;

        public frmDocumentScannerReviewUpload()
        {
            InitializeComponent();
        }

        public void SetBitmap(Bitmap bmp, long minSize, long maxSize)
        {
            _minSize = minSize;
            _maxSize = maxSize;
            picCAM.SizeMode = PictureBoxSizeMode.AutoSize;
            picCAM.Size = bmp.Size;
            picCAM.Image = bmp;

            long size = GetFileSize();

            this.lbloriginalSizeValue.Text = bmp.Size.ToString();
            this.lbloriginaFileSizeValue.Text = size.FormatKb();
            this.lblAllowedFileSize.Text = minSize.FormatKb() + " - " + maxSize.FormatKb();

            // Both bounds are inclusive. With limits 0 and 10000, a 10000-byte image passes, while
            // 10001 bytes disables upload and marks the size in red.
            if(size < _minSize || size > _maxSize)
            {
                this.btnUpload.Enabled = false;
                this.lbloriginaFileSizeValue.Text += " - does not meet size restrictions";
                this.lbloriginaFileSizeValue.ForeColor = Color.Red;
            }
            else
            {
                this.btnUpload.Enabled = true;
            }
            
        }

        /// <summary>
        /// Re-encodes the displayed image to JPEG in memory and returns only the byte count.
        /// </summary>
        private long GetFileSize()
        {
            long ret;
            using (MemoryStream ms = new MemoryStream())
            {
                picCAM.Image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                ret = ms.Length;
            }
            return ret;
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
