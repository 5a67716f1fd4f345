/*
 * Takes a photo through the modal frmDirectShowCapture form and reports the result through three
 * events: received, cancelled and error. RequestPhoto shows a progress window and stores the
 * requested output size. It then shows the capture form, whose callbacks raise the matching driver
 * events. A taken picture is first scaled to the stored size. An exception is shown in a message
 * box and raised as OnPhotoError. The progress window is hidden and disposed in every case.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.UI;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Torrador.CustomClient.Drivers
{
  /// <summary>
  /// Summary description for DirectShow.
  /// </summary>
  public class DriverDirectShow : DirectShow, IDriver, IDriverTestable
  {
    /// <summary>
    /// The output size of the current request, read by vfwform_OnPictureTaken while the dialog is
    /// still open.
    /// </summary>
    int _width;
    int _height;

    public override event PhotoReceivedHandler OnPhotoReceived;
    public override event PhotoCancelledHandler OnPhotoCancelled;
    public override event PhotoErrorHandler OnPhotoError;

    #region IDriver Members

    public void DeviceInitialize()
    {
    }

    public void DeviceTerminate()
    {
    }

    /// <summary>
    /// Test mode hides the Take button, so the test only shows live video until Cancel is pressed.
    /// </summary>
    public void DeviceTest()
    {

      //open the video window first 
      RequestPhoto(200, 200, true);
    }

    public override string ToFriendlyName()
    {
      return "DirectShow";
    }

    public override string GetDeviceDetails()
    {
      return "DirectShow " + VideoDeviceNumber.ToString();
    }

    #endregion

    public override void RequestPhoto(int width, int height)
    {
      RequestPhoto(width, height, false);
    }

    public void RequestPhoto(int width, int height, bool testMode)
    {
      frmProgress waitScreen = new frmProgress();
      waitScreen.MainText = Strings.VFW_PROGRESS_MAIN;
      waitScreen.SubText = Strings.VFW_PROGRESS_SUB;
      waitScreen.Show();
      waitScreen.Refresh();
      // Pumps pending messages so the progress window is painted before control passes to the
      // capture form.
      Application.DoEvents();
      try
      {
        _width = width;
        _height = height;

        using (frmDirectShowCapture vfwForm = new frmDirectShowCapture(VideoDeviceNumber, new Size(ResolutionWidth, ResolutionHeight), VideoBitsPerPixel, testMode))
        {
          vfwForm.OnPictureTaken += new PictureTakenHandler(vfwform_OnPictureTaken);
          vfwForm.OnPictureCancelled += new PictureCancelledHandler(vfwform_OnPictureCancelled);
          // Blocks until the form closes; the picture events fire inside this call, so they are
          // raised before RequestPhoto returns.
          vfwForm.ShowDialog();
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message);
        if (OnPhotoError != null)
          OnPhotoError(this, new PhotoErrorEventArgs(this, e.Message));
      }
      finally
      {
        waitScreen.Hide();
        waitScreen.Dispose();
      }
    }

    void vfwform_OnPictureCancelled(object sender)
    {
      if (OnPhotoCancelled != null)
        OnPhotoCancelled(this, new PhotoCancelledEventArgs(this));
    }

    void vfwform_OnPictureTaken(object sender, Image picture)
    {
      // Resizes to exactly the requested size with nearest-neighbour sampling and no attempt to
      // keep the aspect ratio: a 640x480 frame requested at 200x200 is squeezed horizontally.
      Image newImage = new Bitmap(_width, _height);
      Graphics gfx = Graphics.FromImage(newImage);
      gfx.InterpolationMode = InterpolationMode.NearestNeighbor;
      gfx.DrawImage(picture, 0, 0, _width, _height);
      gfx.Dispose();

      if (OnPhotoReceived != null)
        OnPhotoReceived(this, new PhotoReceivedEventArgs(this, newImage));
    }
  }
}
