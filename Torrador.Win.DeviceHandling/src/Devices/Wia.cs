using System.Drawing;

namespace Torrador.Win.DeviceHandling.Devices
{
	/// <summary>
	/// Wia: device that captures an image from a camera using the Win2000 Windows Image Acquisition platform. http://research.microsoft.com/easyliving/Wia/WiaOverview.htm
	/// </summary>
	public class Wia : Device, IProvidesPhotos
	{
		#region Ctor

		public Wia()
		{
			DeviceName   = "Camera";
			DeviceDriver = "WIA";
		}

		#endregion

		#region Public Events

		public virtual event PhotoReceivedHandler OnPhotoReceived;

		public virtual event PhotoCancelledHandler OnPhotoCancelled;
		
		public virtual event PhotoErrorHandler OnPhotoError;

		#endregion

		#region Public Methods

		/// <summary>
		/// This does nothing here. The overrides do the capture and raise the photo events.
		/// </summary>
		public virtual void RequestPhoto(
			 int width
			,int height
			)
		{
		}

		#endregion
	}
}
