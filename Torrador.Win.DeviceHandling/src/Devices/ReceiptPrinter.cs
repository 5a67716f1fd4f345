/*
 * Holds the settings for a receipt printer: the printer control sequences, the code page, the
 * margins and the QR code type. Each raw code is stored as it is set, and a matching read-only
 * property (Ascii, Unicode or ANSI) turns it into printable text on every read through the base
 * Device helpers. A derived driver reads those converted values when it builds its output.
 */
using System;
using System.Drawing.Printing;

namespace Torrador.Win.DeviceHandling.Devices
{
	public class ReceiptPrinter : Device, ISupportsReceiptPrinting, IMultiDevice
	{
		#region Fields

		private string	m_NewLineCode;
		private string	m_TillDrawerCode;
		private string	m_CurrencySymbolCode;
		private string  m_DriverName;
		private string  m_ReceiptCutCode;
		private string	m_ReceiptWeightBoldCode;
		private string  m_ReceiptWeightNormalCode;
		private string  m_ReceiptPrintCentreCode;
		private string  m_ReceiptPrintLeftCode;
		private string	m_BarcodeCode;
		private string	m_BarcodeEndCode;
		private int		m_CodePage;
		private bool	m_UseWindowsDriver;
		private bool	m_PrintQRCode;
		private string	m_QRCodeType;

		private int m_marginLeft =0 ;
		private int m_marginTop = 0;

		#endregion

		#region Ctor

		/// <summary>
		/// Sets the inherited DeviceName and DeviceDriver. The WindowsDriver property below has its
		/// own field and does not change DeviceDriver.
		/// </summary>
		public ReceiptPrinter()
		{
			DeviceName   = "ReceiptPrinter";
			DeviceDriver = "WindowsDriver";
		}

		#endregion

		#region Public Properties

		public string WindowsDriver
		{
			get
			{
				return m_DriverName;
			}
			set
			{
				m_DriverName = value;
			}
		}

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_RECEIPTPRINTER;
		}

		/// <summary>
		/// Does nothing at this level. Because it is virtual, a derived printer type can override
		/// it to print.
		/// </summary>
		public virtual void PrintText(string text)
		{
		}

		public string NewLineCode
		{
			get
			{
				return m_NewLineCode;
			}
			set
			{
				// Turns the typed two-character sequences backslash-r and backslash-n into real CR
				// and LF, e.g. "\r\n" typed in a setting becomes the two control characters. A
				// null value throws here, because Replace is called on it.
				value = value.Replace("\\r", "\r");
				value = value.Replace("\\n", "\n");
				m_NewLineCode = value;
			}
		}

		public string NewLineCodeAscii
		{
			get
			{
				// The same backslash replacement is applied again to the converted text, so
				// sequences that only appear after conversion also become CR and LF.
				return StringFromAsciiList(NewLineCode).Replace("\\r","\r").Replace("\\n", "\n");
			}
		}

		public string TillDrawerCode
		{
			get
			{
				return m_TillDrawerCode;
			}
			set
			{
				m_TillDrawerCode = value;
			}
		}

		public string TillDrawerCodeAscii
		{
			get
			{
				return StringFromAsciiList(TillDrawerCode);
			}
		}

		public string CurrencySymbolCode
		{
			get
			{
				return m_CurrencySymbolCode;
			}
			set
			{
				m_CurrencySymbolCode = value;
			}
		}

		public string CurrencySymbolCodeAscii
		{
			get
			{
				return StringFromAsciiList(CurrencySymbolCode);
			}
		}

        public string PrinterInitialize
        {
            get
            {
                // This uses a fixed list, not a configured field, so every printer gets the same
                // initialise sequence.
                return StringFromAsciiList("27,64");
            }
        }

		public string CurrencySymbolCodeUnicode
		{
			get
			{
				// The Unicode and ANSI variants convert the same stored CurrencySymbolCode with
				// different base helpers, so one setting can feed any of the three output paths.
				return StringFromUnicodeList(CurrencySymbolCode);
			}
		}

		public string CurrencySymbolCodeANSI
		{
			get
			{
				return StringFromANSIList(CurrencySymbolCode);
			}
		}

		public string ReceiptCutCode
		{
			get
			{
				return m_ReceiptCutCode;
			}
			set
			{
				m_ReceiptCutCode = value;
			}
		}

		public string ReceiptCutCodeAscii
		{
			get
			{
				return StringFromAsciiList(ReceiptCutCode);
			}
		}

		public string ReceiptWeightBoldCode
		{
			get
			{
				return m_ReceiptWeightBoldCode;
			}
			set
			{
				m_ReceiptWeightBoldCode = value;
			}
		}

		public string ReceiptWeightBoldCodeAscii
		{
			get
			{
				return StringFromAsciiList(ReceiptWeightBoldCode);
			}
		}

		public string ReceiptWeightNormalCode
		{
			get
			{
				return m_ReceiptWeightNormalCode;
			}
			set
			{
				m_ReceiptWeightNormalCode = value;
			}
		}

		public string ReceiptWeightNormalCodeAscii
		{
			get
			{
				return StringFromAsciiList(ReceiptWeightNormalCode);
			}
		}

		public string ReceiptPrintCentreCode
		{
			get
			{
				return m_ReceiptPrintCentreCode;
			}
			set
			{
				m_ReceiptPrintCentreCode = value;
			}
		}

		public string ReceiptPrintCentreCodeAscii
		{
			get
			{
				return StringFromAsciiList(ReceiptPrintCentreCode);
			}
		}

		public string ReceiptPrintLeftCode
		{
			get
			{
				return m_ReceiptPrintLeftCode;
			}
			set
			{
				m_ReceiptPrintLeftCode = value;
			}
		}

		public string ReceiptPrintLeftCodeAscii
		{
			get
			{
				return StringFromAsciiList(ReceiptPrintLeftCode);
			}
		}


		public string BarcodeCode
		{
			get
			{
				return m_BarcodeCode;
			}
			set
			{
				m_BarcodeCode = value;
			}
		}

		public string BarcodeCodeAscii
		{
			get
			{
				return StringFromAsciiList(BarcodeCode);
			}
		}

		public string BarcodeCodeUnicode
		{
			get
			{
				return StringFromUnicodeList(BarcodeCode);
			}
		}

		public string BarcodeCodeANSI
		{
			get
			{
				return StringFromANSIList(BarcodeCode);
			}
		}

		public string BarcodeEndCode
		{
			get
			{
				return m_BarcodeEndCode;
			}
			set
			{
				m_BarcodeEndCode = value;
			}
		}

		public string BarcodeEndCodeAscii
		{
			get
			{
				return StringFromAsciiList(BarcodeEndCode);
			}
		}



		public string BarcodeCodeEndUnicode
		{
			get
			{
				return StringFromUnicodeList(BarcodeEndCode);
			}
		}

		public int CodePage
		{
			get
			{
				return m_CodePage;
			}
			set
			{
				m_CodePage = value;
			}
		}

		public bool UseWindowsDriver
		{
			get
			{
				return m_UseWindowsDriver;
			}
			set
			{
				m_UseWindowsDriver = value;
			}
		}

		public bool PrintQRCode
		{
			get
			{
				// This is an exact, case-sensitive match: "epson", null or any other type gives
				// false. There is no setter, so QRCodeType alone decides the result.
				if(m_QRCodeType == "Epson" || m_QRCodeType=="Star")
				{
					return true;
				}
				return false;
			}
		}

		public string QRCodeType
		{
			get
			{
				return m_QRCodeType;
			}
			set
			{
				m_QRCodeType = value;
			}
		}



		public int MarginLeft {
			get {
				return m_marginLeft;
			}

			set {
				m_marginLeft = value;
			}
		}

		public int MarginTop {
			get {
				return m_marginTop;
			}

			set {
				m_marginTop = value;
			}
		}
		#endregion
	}
}
