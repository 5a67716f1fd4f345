/*
 * Carries data for barcode events. BarcodeReceivedEventArgs holds the source Device, the scanned
 * text, a scanner number and a member-number flag, and BarcodeErrorEventArgs holds the source
 * Device and a message. Values are stored exactly as given, with no checks, and every property has
 * a public setter, so any code holding the same instance sees later changes.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
	#region BarcodeReceivedEventHandler
	public class BarcodeReceivedEventArgs : EventArgs
	{
		private Device m_Device;
		private string m_Barcode;
		private string m_ScannerNumber;
        private bool m_IsMemberNo;

		/// <summary>
		/// The two shorter constructors repeat these assignments instead of chaining here: both set
		/// IsMemberNo to false, and the two-argument form also sets ScannerNumber to string.Empty
		/// rather than null.
		/// </summary>
		public BarcodeReceivedEventArgs(Device device, string barcode, string scannerNumber, bool isMemberNo)
		{
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = scannerNumber;
            m_IsMemberNo = isMemberNo;
        }

        public BarcodeReceivedEventArgs(Device device, string barcode, string scannerNumber)
        {
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = scannerNumber;
            m_IsMemberNo = false;
        }

        public BarcodeReceivedEventArgs(Device device, string barcode)
        {
            m_Device = device;
            m_Barcode = barcode;
            m_ScannerNumber = string.Empty;
            m_IsMemberNo = false;
        }

		public Device Device 
		{
			get { return m_Device; }
			set	{ m_Device = value; }
		}

		public string Barcode
		{
			get	{ return m_Barcode; }
			set	{ m_Barcode = value; }
		}

		public string ScannerNumber
		{
			get	{ return m_ScannerNumber; }
			set	{ m_ScannerNumber = value; }
		}
        
        /// <summary>
        /// IsMemberNo is true only when the four-argument constructor or this setter makes it so.
        /// </summary>
        public bool IsMemberNo {
            get { return m_IsMemberNo; }
            set { m_IsMemberNo = value; }
        }
    }

	#endregion

	#region BarcodeErrorEventHandler
	public class BarcodeErrorEventArgs : EventArgs
	{
		private Device m_Device;
		private string m_Message;

		public BarcodeErrorEventArgs(Device device, string message)
		{
			m_Device = device;
			m_Message = message;
		}

		public Device Device 
		{
			get { return m_Device; }
			set	{ m_Device = value; }
		}

		public string Message
		{
			get	{ return m_Message; }
			set	{ m_Message = value; }
		}
	}
	#endregion
}
