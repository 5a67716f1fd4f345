using System.Drawing;

namespace Torrador.Win.DeviceHandling.Devices
{
	/// <summary>
	/// VfwCamera: device that captures an image from a camera using the Video for Windows framework
	/// </summary>
	public class Vfw : Device, IProvidesPhotos
	{
		#region Private Constants
		/// <summary>
		/// FrameRate falls back to this when no rate has been set.
		/// </summary>
		private const int DEFAULT_FRAMERATE = 25; // frames per second
		#endregion

		#region Fields

		private int			m_VfwDeviceNumber;
		private bool		m_AutoReset					= false;
		/// <summary>
		/// Size is a value type, so the resolution setters change the field's own copy in place.
		/// The width and height start at 0 until set.
		/// </summary>
		private Size		_resolution;
		private Size		_viewfindersize;
		private int			_framerate;    // frames per second
		private bool		_displayViewFinder;

		#endregion

		#region Ctor

		public Vfw()
		{
			DeviceName   = "Camera";
			DeviceDriver = "VFW";
		}

		#endregion

		#region Public Properties
		
		/// <summary>
		/// Windows driver device number to use.
		/// </summary>
		public int VfwDeviceNumber
		{
			get
			{
				return m_VfwDeviceNumber;
			}
			set
			{
				m_VfwDeviceNumber = value;
			}
		}

		/// <summary>
		/// Reset the unit (for VFW, restart the process) after SnapPhoto completes (when capturing many images).
		/// </summary>
		public bool AutoReset
		{
			get
			{
				return m_AutoReset;
			}
			set
			{
				m_AutoReset = value;
			}
		}

		/// <summary>
		/// The frame rate in frames per second. Indicates how fast frames will be captured for 
		/// display in the previewVideo. The snapped image's frame is not affected by this setting.
		/// </summary>
		public int FrameRate
		{
			get
			{
				// Zero means the rate is unset, so 25 is returned instead. A negative value is
				// passed back unchanged.
				if(_framerate == 0)
					return DEFAULT_FRAMERATE;

				return _framerate;
			}
			set
			{
				_framerate = value;
			}
		}

		public int ResolutionWidth
		{
			get
			{
				return _resolution.Width;
			}
			set
			{
				_resolution.Width = value;
			}
		}

		public int ResolutionHeight
		{
			get
			{
				return _resolution.Height;
			}
			set
			{
				_resolution.Height = value;
			}
		}

		public int ViewFinderWidth
		{
			get
			{
				return _viewfindersize.Width;
			}
			set
			{
				_viewfindersize.Width = value;
			}
		}

		public int ViewFinderHeight
		{
			get
			{
				return _viewfindersize.Height;
			}
			set
			{
				_viewfindersize.Height = value;
			}
		}

		/// <summary>
		/// Display a camera's image stream in the UI window.
		/// </summary>
		public bool DisplayViewFinder
		{
			get
			{
				return _displayViewFinder;
			}
			set
			{
				_displayViewFinder = value;
			}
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
		public virtual void RequestPhoto(int width, int height)
		{
		}

		#endregion

	}
}
