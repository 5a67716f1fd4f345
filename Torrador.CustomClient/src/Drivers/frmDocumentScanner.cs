/*
 * Runs the capture dialog. Each Take Picture click snaps a camera frame, optionally turns it
 * grayscale, re-encodes it as JPEG and adds it as a thumbnail to the side list. Review & Upload
 * merges the listed pages left to right and opens the review form with the size limits. This
 * dialog closes with OK only when that form returns OK, and the driver then reads the image
 * through GetImage. Closing the form by any path disconnects the camera.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Comms;

namespace Torrador.CustomClient.Drivers
{
    public partial class frmDocumentScanner : Form
    {
        /// <summary>
        /// Created in the constructor around the preview picture box and released by the FormClosed
        /// handler.
        /// </summary>
        WebCam _cam = null;
        bool _blackAndWhite = false;
        long _minSizeBytes = 0;
        long _maxSizeBytes = 0;
        public frmDocumentScanner(int driverIndex, Size resolution, short videoBitsPerPixel, bool blackAndWhite, long minSizeBytes, long maxSizeBytes)
        {
            InitializeComponent();
            this.FormClosed += FrmDocumentScanner_FormClosed;
            _cam = new WebCam(driverIndex, resolution.Width, resolution.Height, videoBitsPerPixel, picCAM);
            _minSizeBytes = minSizeBytes;
            _maxSizeBytes = maxSizeBytes;
            _blackAndWhite = blackAndWhite;
            this.lblAllowedSizeValue.Text = minSizeBytes.FormatKb() + " - " + maxSizeBytes.FormatKb();
            // Hides the title-bar buttons, so the dialog is left through Cancel or a confirmed
            // upload.
            this.ControlBox = false;
        }

        private void FrmDocumentScanner_FormClosed(object sender, FormClosedEventArgs e)
        {
            _cam.Disconnect();
        }

        private void cmdTakePicture_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            var bmp = _cam.Snap();
            if (_blackAndWhite)
            {
                bmp = MakeGrayscale3(bmp);
            }
            // Each snapshot is stored as a decoded JPEG, so the thumbnail and the later merge both
            // use the compressed page.
            var img = ConverToJPG(bmp);
            ScannedImageControl item = new ScannedImageControl();            
            item.SetPicture(img);            
            item.Size = new Size(200, 150);
            item.OnDeleteClicked += Img_OnDeleteClicked;
            item.Dock = DockStyle.Top;
            this.pnlDocList.Controls.Add(item);

            // A 3-pixel spacer panel, also docked to the top, separates thumbnails; GetImages and
            // GetImage skip it because it is not a ScannedImageControl.
            Panel pnl = new Panel();
            pnl.Size = new Size(1, 3);
            pnl.Dock = DockStyle.Top;
            this.pnlDocList.Controls.Add(pnl);
            Cursor.Current = Cursors.Default;
        }

        private void Img_OnDeleteClicked(object sender, EventArgs e)
        {
            ScannedImageControl item = sender as ScannedImageControl;
            this.pnlDocList.Controls.Remove(item);
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            // Checked first because merging an empty list would ask for a 0-by-0 bitmap, which
            // GDI+ rejects.
            if(GetImages().Count == 0)
            {
                MessageBox.Show("There is nothing to upload. Please take a picture.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var img = GetImage();

            using (frmDocumentScannerReviewUpload frm = new frmDocumentScannerReviewUpload())
            {
                frm.SetBitmap(img, _minSizeBytes, _maxSizeBytes);
                if(frm.ShowDialog() == DialogResult.OK)
                {
                    // Setting OK here is what tells ScanDocument to read the merged image.
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }            
        }

        public List<Image> GetImages()
        {
            List<Image> ret = new List<Image>();
            foreach (Control ctl in this.pnlDocList.Controls)
            {
                if (ctl is ScannedImageControl)
                {
                    var img = ctl as ScannedImageControl;                    
                    ret.Add(img.GetBitmap());
                }
            }
            return ret;
        }

        /// <summary>
        /// Walks the panel's controls in insertion order, so pages are merged in capture order,
        /// leaving out deleted ones.
        /// </summary>
        public Bitmap GetImage()
        {
            List<Image> ret = new List<Image>();
            foreach (Control ctl in this.pnlDocList.Controls)
            {
                if (ctl is ScannedImageControl)
                {
                    var img = ctl as ScannedImageControl;
                    ret.Add(img.GetBitmap());
                }
            }            
            return MergeImages(ret);
        }

        /// <summary>
        /// Width is the sum of page widths and height is the tallest page. For example, pages of
        /// 640x480 and 800x600 give 1440x600, with the second page drawn at x = 640 and the strip
        /// below the shorter page left unpainted.
        /// </summary>
        private Bitmap MergeImages(List<Image> images)
        {
            int width = 0;
            int height = 0; 
            
            foreach(var img in images)
            {
                width += img.Width;
                height = img.Height > height ? img.Height : height;
            }
            
            var merged = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(merged))
            {
                int startPos = 0;
                foreach(var img in images)
                {
                    graphics.DrawImage(img, startPos, 0);
                    startPos += img.Width;
                }                
            }

            return merged;
        }

        /// <summary>
        /// The copied bytes get their own MemoryStream that is left undisposed, because an Image
        /// loaded with FromStream needs its stream open for as long as the image is used.
        /// </summary>
        private Image ConverToJPG(Bitmap img)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

                return Image.FromStream(new MemoryStream(ms.ToArray()));
            }
        }

        /// <summary>
        /// Draws the original through a color matrix whose first three rows set each output channel
        /// to 0.3R + 0.59G + 0.11B, with alpha passed through. For example, pure red (255,0,0)
        /// becomes about (76,76,76).
        /// </summary>
        public static Bitmap MakeGrayscale3(Bitmap original)
        {
            
            Bitmap newBitmap = new Bitmap(original.Width, original.Height);

            
            Graphics g = Graphics.FromImage(newBitmap);

            
            System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(
               new float[][]
               {
             new float[] {.3f, .3f, .3f, 0, 0},
             new float[] {.59f, .59f, .59f, 0, 0},
             new float[] {.11f, .11f, .11f, 0, 0},
             new float[] {0, 0, 0, 1, 0},
             new float[] {0, 0, 0, 0, 1}
               });

           
            System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();

            
            attributes.SetColorMatrix(colorMatrix);

            
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
               0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);

            
            g.Dispose();

            return newBitmap;

        }

    }
}
