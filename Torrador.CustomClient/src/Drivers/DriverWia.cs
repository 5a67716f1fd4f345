/*
 * Adapts a WIA photo wrapper to the driver interface. DeviceInitialize refuses to start when the
 * OS major version is 6, DeviceTest takes a 100 by 100 photo, and RequestPhoto maps the wrapper
 * call to one of three events.
 */
using System;
using L = Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
	/// <summary>
	/// Driver to encapsulate operation of any WIA compatible hardware.
	/// </summary>
	public class DriverWia : L.Wia, L.IDriver, L.IDriverTestable
	{
		#region IDriver

		public override event L.PhotoReceivedHandler OnPhotoReceived;
		public override event L.PhotoCancelledHandler OnPhotoCancelled;
		public override event L.PhotoErrorHandler OnPhotoError;
		
		public void DeviceInitialize()
		{
			if(System.Environment.OSVersion.Version.Major == 6)
			{
				throw new DriverInitialisationFailure(UI.Strings.WIA_NOT_VISTA);
			}
		}

		public void DeviceTerminate()
		{
		}

		/// <summary>
		/// Goes through the full RequestPhoto path, so a test raises the same events as a real
		/// capture.
		/// </summary>
		public void DeviceTest()
		{
			RequestPhoto(100, 100);
		}

		public override string ToFriendlyName()
		{
			return UI.Strings.FRIENDLYNAME_WIA;
		}


		#endregion

		#region WIA Methods

		/// <summary>
		/// An exception is reported through OnPhotoError with its message. A null photo from the
		/// wrapper counts as cancelled, and any other image is delivered through OnPhotoReceived.
		/// </summary>
		public override void RequestPhoto(int width, int height)
		{
			System.Drawing.Image photo = new System.Drawing.Bitmap(width, height);
			try
			{				
				photo = TorradorWiaWrapper.WiaPhoto.RequestPhoto(width, height);
			}
			catch(Exception ex)
			{
				if(OnPhotoError != null)
					OnPhotoError(this, new L.PhotoErrorEventArgs(this, ex.Message));
				return;
				
			}
			if(photo == null)
			{
				if(OnPhotoCancelled != null)
					OnPhotoCancelled(this, new L.PhotoCancelledEventArgs(this));
			}
			else
			{
				if(OnPhotoReceived != null)
					OnPhotoReceived(this, new L.PhotoReceivedEventArgs(this, photo));
			}			
		}
		#endregion
	}
}
