using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Driver class for a serial port barcode reader
    /// </summary>
    class DriverSerialPortBarcodeReader : SerialPortBarcodeReader, IDriver, IDriverTestable
    {
        #region Variables
        /// <summary>
        /// Line settings are fixed at 9600 baud, 8 data bits, no parity and one stop bit. Only the
        /// port name is configurable.
        /// </summary>
        const int PORT_BAUD_RATE = 9600;
        const System.IO.Ports.Parity PORT_PARITY = System.IO.Ports.Parity.None;
        const int PORT_DATA_BITS = 8;
        const System.IO.Ports.StopBits PORT_STOP_BITS = System.IO.Ports.StopBits.One;
        System.IO.Ports.SerialPort _port;
        #endregion

        #region Events
        /// <summary>
        /// Event raised when a barcode is received
        /// </summary>
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        /// <summary>
        /// Event raised when there is a barcode error
        /// </summary>
        public override event BarcodeErrorHandler OnBarcodeError;
        #endregion

        #region Device Members
        /// <summary>
        /// Initialize serial port
        /// </summary>
        public void DeviceInitialize()
        {
            bool containsPort = false;
            foreach (string s in System.IO.Ports.SerialPort.GetPortNames())
            {
                if (s == this.PortName)
                {
                    containsPort = true;
                }
            }
            if (!containsPort)
            {
                throw new DriverInitialisationFailure(Torrador.CustomClient.UI.Strings.EXCEPTION_PORTNOTEXISTS.Replace("%1", this.PortName));
            }
            else
            {
                try
                {
                    this._port = new System.IO.Ports.SerialPort(this.PortName, PORT_BAUD_RATE, PORT_PARITY, PORT_DATA_BITS, PORT_STOP_BITS);
                    // Attached before Open so data arriving straight after opening is handled.
                    this._port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(_port_DataReceived);
                    this._port.Open();
                }
                catch (Exception ex)
                {
                    // Any open failure, such as the port being in use, becomes
                    // DriverInitialisationFailure carrying only the message.
                    throw new DriverInitialisationFailure(ex.Message);
                }
            }
        }
        /// <summary>
        /// Terminate serial port
        /// </summary>
        public void DeviceTerminate()
        {
            if (this._port != null && this._port.IsOpen)
                this._port.Close();
        }
        /// <summary>
        /// Gets the default friendly name for the driver
        /// </summary>
        /// <returns>Friendly name as a string</returns>
        public override string ToFriendlyName()
        {
            return Torrador.CustomClient.UI.Strings.FRIENDLYNAME_SERIALPORTBARCODEREADER;
        }
        /// <summary>
        /// Gets the device details
        /// </summary>
        /// <returns>Details as a string</returns>
        public override string GetDeviceDetails()
        {
            return Torrador.CustomClient.UI.Strings.DETAILS_SERIALPORTBARCODEREADER.Replace("%1", this.PortName);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method used to handle the received data from the serial port
        /// </summary>
        /// <param name="data">Barcode as a string</param>
        private void Receive(string data)
        {
            // Every occurrence of the terminator is removed, not just the last. Data without one
            // raises OnBarcodeError and nothing else.
            if (this.TerminatingCharacter != string.Empty)
            {
                if (!data.Contains(this.TerminatingCharacter))
                {
                    if (this.OnBarcodeError != null)
                    {
                        this.OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Terminating character not received"));
                    }
                    return;
                }
                else
                {
                    data = data.Replace(this.TerminatingCharacter, string.Empty);
                }
            }
            // Sentinels are removed wherever they occur, including inside the barcode itself.
            if (this.SerialPortStartSentinel != string.Empty)
                data = data.Replace(this.SerialPortStartSentinel, string.Empty);
            if (this.SerialPortEndSentinel != string.Empty)
                data = data.Replace(this.SerialPortEndSentinel, string.Empty);
			
			
			string scannerNumber = String.Empty;
			string barcode = this.GetBarcode(data, out scannerNumber);
			
            if (this.OnBarcodeReceived != null)
            {
                this.OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, barcode, scannerNumber, this.IsMemberNo));
            }
        }
		
        void _port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
			// DataReceived runs on a secondary thread, so OnBarcodeReceived handlers are raised
			// there, not on the UI thread.
			string Buf = this._port.ReadExisting();
			string barcode = Buf;
			// Keeps reading until a read after a MaxTimeBetweenChars pause returns nothing. A scan
			// arriving in two bursts with a 50 ms gap setting takes at least 100 ms.
			while (Buf != "")
			{
				
				//some part of the barcode has been received wait till the last part is received, so that the barcode is received complete
				System.Threading.Thread.Sleep(this.MaxTimeBetweenChars);

        		Buf = this._port.ReadExisting();
				barcode += Buf;
			}
			this.Receive(barcode);
		}
		
		private string GetBarcode(string data, out string scannerNumber)
		{
			string barcode = String.Empty;
			// Defaults to the configured scanner number; a separator in the data overrides it.
			scannerNumber = ScannerNumber.ContainsData() ? ScannerNumber: string.Empty;
			
			// Blank data is returned unchanged, and the event is still raised with it.
			if (string.IsNullOrEmpty(data) || data.Trim().Length == 0)
				return data;
				
			if (string.IsNullOrEmpty(this.ScannerNumberSeparator) || this.ScannerNumberSeparator.Trim().Length == 0)
				return data;
				
			// With separator "|", "12345|2" gives barcode 12345 and scanner 2. Parts after a
			// second separator are dropped.
			string[] dataSplit = data.Split(new string[] { this.ScannerNumberSeparator }, StringSplitOptions.None);
			
			if (dataSplit.GetLength(0) > 0 )
				barcode = dataSplit[0];
				
			if (dataSplit.GetLength(0) > 1 )
				scannerNumber = dataSplit[1];
				
			return barcode;
		}

        #endregion

        #region IDriverTestable Members

        /// <summary>
        /// Test the driver
        /// </summary>
        public void DeviceTest()
        {
            using(frmBarcodeScanTest frm = new frmBarcodeScanTest())
            {
				frm.InitializeMe(this.ScannerNumber);
                frm.HideOpenGateTest(); // hide the open gate test whcih does not work for finnish client
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
				
					// if the barcode is null or empty then there is not need to contiue
					if (!string.IsNullOrEmpty(frm.Barcode))
					{
					
						if (this.OnBarcodeReceived != null)
						{
							// The test path passes the gate number from the form and uses the
							// overload without IsMemberNo.
							this.OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, frm.Barcode, frm.GateNo));
						}	
					}
                }
            }
        }

        #endregion
    }
}
