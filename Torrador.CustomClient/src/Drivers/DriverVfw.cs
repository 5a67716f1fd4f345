/*
 * Puts a Video for Windows capture device behind the driver interfaces: it checks the configured
 * device and viewfinder sizes, opens one frmVfw capture window per photo request, and turns the
 * window's outcome into driver events. RequestPhoto stores the requested output size in _width and
 * _height, then builds and shows the window and subscribes to its take and cancel events. When the
 * user takes or cancels, the handler closes and disposes the window, clears _vfwform and raises
 * OnPhotoReceived or OnPhotoCancelled. A taken picture is scaled to the stored size, so that size
 * must be set before the window can report a picture.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.UI;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Torrador.Win.DeviceHandling.Plugins;

namespace Torrador.CustomClient.Drivers
{
    public class DriverVfw : Vfw, IDriver, IDriverTestable
    {
        /// <summary>
        /// The only capture window this driver has open; null when none is shown. The request,
        /// cancel, take and terminate paths all clear it after disposing the window.
        /// </summary>
        private frmVfw _vfwform;
        /// <summary>
        /// Output size from the last RequestPhoto call, read when a picture arrives to size the
        /// returned bitmap.
        /// </summary>
        private int _width;
        private int _height;

        #region Events

        public override event PhotoReceivedHandler OnPhotoReceived;
        public override event PhotoCancelledHandler OnPhotoCancelled;
        public override event PhotoErrorHandler OnPhotoError;

        #endregion

        #region IDriver Members

        /// <summary>
        /// Validates the configuration and throws DriverInitialisationFailure on a bad value. For
        /// example, with two installed drivers the highest valid index is 1, so a device number of
        /// 2 is rejected. The viewfinder must also fit inside the capture resolution, because
        /// frmVfw centres the viewfinder within the capture area.
        /// </summary>
        public void DeviceInitialize()
        {
            int index = VfwDeviceNumber;
             
            if (index > AVICapture.GetInstalledDrivers().Count - 1)
                throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_NODEVICE.Replace("%1", VfwDeviceNumber.ToString()));

            if (DisplayViewFinder)
            {
                if (ViewFinderWidth > ResolutionWidth)
                    throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_VIEWPORT_TOOWIDE);
                if (ViewFinderHeight > ResolutionHeight)
                    throw new DriverInitialisationFailure(Strings.EXCEPTION_CONFIGURATION_VFW_VIEWPORT_TOOHIGH);
            }
        }

        public void DeviceTerminate()
        {
            // Clearing the field means a later RequestPhoto builds a new window even when
            // AutoReset is off.
            if (_vfwform != null)
                _vfwform.Dispose();
            _vfwform = null;
        }

        #endregion

        #region IDriverTestable Members

        public void DeviceTest()
        {
            // Opens the window in test mode at 200x200; frmVfw hides its Take button then, so the
            // user can only cancel.
            RequestPhoto(200, 200, true);
        }

        #endregion

        #region Vfw Overrides

        /// <summary>
        /// Friendly name for the device.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_VFW;
        }
        /// <summary>
        /// Friendly item describing the assigned device.
        /// </summary>
        public override string GetDeviceDetails()
        {
            // Looks up the configured index in the installed driver list; DeviceInitialize checks
            // that the index is not past the end of that list.
            return AVICapture.GetInstalledDrivers()[VfwDeviceNumber].DriverName;
        }

        /// <summary>
        /// Request that the driver take and return a picture of a certain size.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public override void RequestPhoto(int width, int height)
        {
            RequestPhoto(width, height, false);
        }

        /// <summary>
        /// Without AutoReset, a request while a window is open is dropped. With AutoReset, the open
        /// window is disposed and replaced.
        /// </summary>
        public void RequestPhoto(int width, int height, bool testMode)
        {
            // Ignore request if the "Auto-Reset" setting is not chosen and the window is already displayed.
            if (!this.AutoReset && _vfwform != null)
                return;

            // Show Loading Splash screen
            frmProgress loadingform = new frmProgress();
            // The splash is shown and the message loop pumped so it paints before the frmVfw
            // constructor runs, since that constructor starts streaming.
            loadingform.MainText = Strings.VFW_PROGRESS_MAIN;
            loadingform.SubText = Strings.VFW_PROGRESS_SUB;
            loadingform.Show();
            loadingform.Refresh(); // Force repaint before actual updating.
            Application.DoEvents();

            // Try to show the picture window
            try
            {
                // Stored before the window is built because vfwform_OnPictureTaken reads these
                // values later to size the result.
                _width = width;
                _height = height;
                if (_vfwform != null)
                {
                    _vfwform.Dispose();
                    _vfwform = null;
                }
                _vfwform = new frmVfw(VfwDeviceNumber, this.FrameRate, new System.Drawing.Size(this.ResolutionWidth, this.ResolutionHeight), new System.Drawing.Size(this.ViewFinderWidth, this.ViewFinderHeight), this.DisplayViewFinder, testMode);

                _vfwform.Show();
                _vfwform.BringToFront();
                // Subscribing after Show loses nothing, because frmVfw raises these events only
                // from its Take and Cancel button clicks.
                _vfwform.OnPictureTaken += new PictureTakenHandler(vfwform_OnPictureTaken);
                _vfwform.OnPictureCancelled += new PictureCancelledHandler(vfwform_OnPictureCancelled);
            }
            catch (Exception ex)
            {
                // A failure is shown to the user and also reported through OnPhotoError. Clearing
                // the field lets the next request try again.
                MessageBox.Show(ex.Message);
                _vfwform = null;
                if (OnPhotoError != null)
                    OnPhotoError(this, new PhotoErrorEventArgs(this, ex.Message));
            }
            finally
            {
                // The splash is hidden and disposed whether or not the window opened.
                loadingform.Hide();
                loadingform.Dispose();
            }
        }

        /// <summary>
        /// Same sequence as RequestPhoto, but it leaves _width and _height at their previous values
        /// and never uses test mode.
        /// </summary>
        private void ShowPhotoCaptureForm()
        {
            // Ignore request if the "Auto-Reset" setting is not chosen and the window is already displayed.
            if (!this.AutoReset && _vfwform != null)
                return;

            // Show Loading Splash screen
            frmProgress loadingform = new frmProgress();
            loadingform.MainText = Strings.VFW_PROGRESS_MAIN;
            loadingform.SubText = Strings.VFW_PROGRESS_SUB;
            loadingform.Show();
            loadingform.Refresh(); // Force repaint before actual updating.
            Application.DoEvents();

            // Try to show the picture window
            try
            {
                if (_vfwform != null) 
                {
                    _vfwform.Dispose();
                    _vfwform = null;
                }
                _vfwform = new frmVfw(this.VfwDeviceNumber, this.FrameRate, new System.Drawing.Size(this.ResolutionWidth, this.ResolutionHeight), new System.Drawing.Size(this.ViewFinderWidth, this.ViewFinderHeight), this.DisplayViewFinder, false);
                _vfwform.Show();
                _vfwform.BringToFront();
                _vfwform.OnPictureTaken += new PictureTakenHandler(vfwform_OnPictureTaken);
                _vfwform.OnPictureCancelled += new PictureCancelledHandler(vfwform_OnPictureCancelled);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error." + ex.Message);
                _vfwform = null;
                if (OnPhotoError != null)
                    OnPhotoError(this, new PhotoErrorEventArgs(this, ex.Message));
            }
            finally
            {
                loadingform.Hide();
                loadingform.Dispose();
            }
        }

        /// <summary>
        /// Tears down the window first, so a new request made by an OnPhotoCancelled subscriber is
        /// not ignored.
        /// </summary>
        private void vfwform_OnPictureCancelled(object sender)
        {
            if (_vfwform != null)
            {
                _vfwform.Close();
                _vfwform.Dispose();
                _vfwform = null;
            }
            if (OnPhotoCancelled != null)
                OnPhotoCancelled(this, new PhotoCancelledEventArgs(this));
        }

        private void vfwform_OnPictureTaken(object sender, Image picture)
        {
            if (_vfwform != null)
            {
                _vfwform.Close();
                _vfwform.Dispose();
                _vfwform = null;
            }

            // Stretches the captured image to the requested size using nearest-neighbour sampling,
            // so the aspect ratio is not kept. For example, a 160x120 viewfinder image requested
            // at 200x200 comes back as 200x200.
            Image newImage = new Bitmap(_width, _height);
            Graphics g = Graphics.FromImage(newImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            g.DrawImage(picture, 0, 0, _width, _height);
            g.Dispose();

            // Subscribers receive the new scaled bitmap, not the image the window passed in.
            if (OnPhotoReceived != null)
                OnPhotoReceived(this, new PhotoReceivedEventArgs(this, newImage));
        }

        #endregion
    }
}
