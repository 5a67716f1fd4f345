/*
 * Holds the settings for a barcode scanner on a serial port: the port name, the end-of-data
 * character, the allowed gap between characters, the sentinels and the scanner number. The class
 * also declares the barcode events and the scan request. Nothing here reads the port or raises
 * those events, so a derived reader has to supply that work using these values.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
	/// <summary>
	/// SerialPortBarcodeReader: serial port device that that polls and reads data from a barcode reader via the serial port
	/// </summary>
	public class SerialPortBarcodeReader : Device, IProvidesBarcodes, IMultiDevice
	{
		#region Fields

		private string				m_TerminatingCharacter				= "\r";
		/// <summary>
		/// The default gap limit is 200. The unit is whatever the reading code applies to this
		/// value.
		/// </summary>
		private int					m_MaxTimeBetweenChars				= 200;
		private string				m_PortName							= string.Empty;
		private bool				m_IsMemberNo						= false;
		private string				m_SerialPortStartSentinel			= string.Empty;
		private string				m_SerialPortEndSentinel				= string.Empty;
		private string				m_SerialPortScannerNumberSeparator	= string.Empty;
		private string				m_SerialPortScannerNumber			= string.Empty;

		#endregion

		#region Ctor

		public SerialPortBarcodeReader()
		{
			DeviceName   = "BarcodeScanner";
			DeviceDriver = "SerialPort";
		}

		#endregion

		#region Public Properties

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_SERIALPORTBARCODEREADER;
		}

		public string PortName
		{
			get
			{
				return m_PortName;
			}
			set
			{
				m_PortName = value;
			}
		}

		public string TerminatingCharacter
		{
			get
			{
				return m_TerminatingCharacter;
			}
			set
			{
				// Only the whole two-character strings backslash-n and backslash-r are mapped to
				// real characters. Anything else, such as "\r\n" typed as four characters, is
				// stored unchanged.
				if(value == "\\n")
					value = "\n";
				if(value == "\\r")
					value = "\r";

				m_TerminatingCharacter = value;
			}
		}

		public int MaxTimeBetweenChars
		{
			get
			{
				return m_MaxTimeBetweenChars;
			}
			set
			{
				m_MaxTimeBetweenChars = value;
			}
		}

		public string SerialPortStartSentinel
		{
			get
			{
				return m_SerialPortStartSentinel;
			}
			set
			{
				m_SerialPortStartSentinel = value;
			}
		}

		public string SerialPortEndSentinel
		{
			get
			{
				return m_SerialPortEndSentinel;
			}
			set
			{
				m_SerialPortEndSentinel = value;
			}
		}

		public string ScannerNumberSeparator
		{
			get
			{
				return m_SerialPortScannerNumberSeparator;
			}
			set
			{
				m_SerialPortScannerNumberSeparator = value;
			}
		}

		public string ScannerNumber
		{
			get
			{
				return m_SerialPortScannerNumber;
			}
			set
			{
				m_SerialPortScannerNumber = value;
			}
		}

		public bool IsMemberNo
		{
			get
			{
				return m_IsMemberNo;
			}
			set
			{
				m_IsMemberNo = value;
			}
		}

		#endregion

		#region Public Events

		/// <summary>
		/// Declared virtual so a derived reader can override them. This class never raises either
		/// event.
		/// </summary>
		public virtual event BarcodeReceivedHandler OnBarcodeReceived;
		
		public virtual event BarcodeErrorHandler OnBarcodeError;

		#endregion

		#region Public Methods

        /// <summary>
        /// An empty virtual method, so a scan request does nothing unless a derived type overrides
        /// it.
        /// </summary>
        public virtual void RequestBarcodeScan()
        {
        }

		#endregion
	}
}
