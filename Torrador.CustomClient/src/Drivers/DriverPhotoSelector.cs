using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// "Camera" that lets the user pick an existing picture file instead of taking a photo.
    /// </summary>
    public class DriverPhotoSelector : PhotoSelector, IDriver, IDriverTestable
    {
        public override event PhotoReceivedHandler OnPhotoReceived;
        public override event PhotoCancelledHandler OnPhotoCancelled;
        public override event PhotoErrorHandler OnPhotoError;

        #region IDriver Members

        /// <summary>
        /// Nothing to open: the file dialog is created per request.
        /// </summary>
        public void DeviceInitialize()
        {
        }

        public void DeviceTerminate()
        {
        }

        public void DeviceTest()
        {
            RequestPhoto(200, 200);
        }

        #endregion

        /// <summary>
        /// Shows a file dialog; the chosen picture is scaled to exactly width x height, like the
        /// camera drivers, and raised through OnPhotoReceived.
        /// </summary>
        public override void RequestPhoto(int width, int height)
        {
            try
            {
                using (OpenFileDialog dialog = new OpenFileDialog())
                {
                    dialog.Title = ToFriendlyName();
                    dialog.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff|All files|*.*";
                    dialog.Multiselect = false;
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        if (OnPhotoCancelled != null)
                            OnPhotoCancelled(this, new PhotoCancelledEventArgs(this));
                        return;
                    }

                    Image photo = new Bitmap(width, height);
                    // The file is drawn from and closed at once, so it is not left locked.
                    using (Image picture = Image.FromFile(dialog.FileName))
                    using (Graphics gfx = Graphics.FromImage(photo))
                    {
                        gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        gfx.DrawImage(picture, 0, 0, width, height);
                    }

                    if (OnPhotoReceived != null)
                        OnPhotoReceived(this, new PhotoReceivedEventArgs(this, photo));
                }
            }
            catch (Exception e)
            {
                if (OnPhotoError != null)
                    OnPhotoError(this, new PhotoErrorEventArgs(this, e.Message));
            }
        }
    }
}
