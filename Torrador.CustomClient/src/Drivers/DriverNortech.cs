/*
 * Drives a serial-port gate controller that also reports barcode scans. DeviceInitialize checks
 * that the configured port exists and opens it at 9600 baud, 8 data bits, no parity and one stop
 * bit. Incoming text arrives through the port's DataReceived event and is buffered until the
 * terminating character appears. It is then parsed as an R<gate>:<barcode> message, which raises
 * either OnBarcodeReceived or OnBarcodeError. OpenGate writes a G<gate>:<open time> command back
 * over the same port, and DeviceTest lets a user open a gate or simulate a scan through a dialog.
 */
using Torrador.CustomClient.UI;
using Torrador.Win.DeviceHandling.Devices;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public class DriverNortech : Nortech, IDriver, IDriverTestable
    {
        #region Constants
        private const int PORT_BAUD_RATE = 9600;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;

        /// <summary>
        /// A lone star marks an acknowledgement; stars and at signs are stripped from every other
        /// incoming message.
        /// </summary>
        private const string COMMS_STAR = "*";
        private const string COMMS_AT = "@";
        private const string COMMS_NEWLINE = "\n"; //Linefeed
        private const string COMMS_LINEFEED = "\r"; //Carriage Return
        private const string COMMS_COLON = ":";
        private const string COMMS_BARCODE_COMMAND = "R";
        private const string COMMS_GATE_COMMAND = "G";
        #endregion

        #region Events
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;
        #endregion

        #region Fields
        private SerialPort _port;
        /// <summary>
        /// Holds text still waiting for a terminator, or text that followed one; it is prepended to
        /// the next read.
        /// </summary>
        private string _buffer = string.Empty;
        /// <summary>
        /// Shortest message accepted, such as "R1:X".
        /// </summary>
        private const int MINIMUM_MESSAGE_LENGTH = 4;
        #endregion

        #region Lifecycle
        public void DeviceInitialize()
        {
            // Check com port exists
            bool isValid = false;
            // Exact, case-sensitive match against the port names the system reports; a missing
            // port fails before any attempt to open it.
            foreach (string s in SerialPort.GetPortNames())
            {
                if (s == PortName)
                {
                    isValid = true;
                }
            }
            if (!isValid)
            {
                throw new DriverInitialisationFailure(Strings.EXCEPTION_PORTNOTEXISTS.Replace("%1", PortName));
            }

            // Try open the port
            try
            {
                _port = new SerialPort(PortName,
                    PORT_BAUD_RATE,
                    PORT_PARITY,
                    PORT_DATA_BITS,
                    PORT_STOP_BITS);

                // SerialPort raises DataReceived on a worker thread, so barcode events are raised
                // from that thread and not from the UI thread.
                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                _port.Open();
            }
            catch (Exception ex)
            {
                // Any failure to open the port surfaces as DriverInitialisationFailure carrying
                // the system message.
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        public void DeviceTerminate()
        {
            // Skips closing when the port was never created or is already closed.
            if (_port != null && _port.IsOpen)
            {
                _port.Close();
            }
        }
        #endregion

        #region Information
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NORTECH;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_NORTECH.Replace("%1", PortName);
        }

        public override string GetDeviceDescription()
        {
            // Port name, gate list and open time, separated by semicolons.
            return PortName + ";" + GateList + ";" + GateOpenTime.ToString();
        }

        /// <summary>
        /// Prefills the dialog with the first configured gate, or with an empty string when there
        /// is none. On OK it either opens the chosen gate or raises OnBarcodeReceived with the
        /// typed barcode as if it had been scanned; cancelling does nothing.
        /// </summary>
        public void DeviceTest()
        {
            string[] gates = GetGates();
            string firstGate = "";
            if (gates.Length > 0)
                firstGate = gates[0];

            using (frmBarcodeScanTest frm = new frmBarcodeScanTest())
            {
                frm.InitializeMe(firstGate);

                if (frm.ShowDialog() == DialogResult.OK)
                {
                    if (frm.OpenGateMode)
                    {
                        if (!string.IsNullOrEmpty(frm.GateNo))
                        {
                            OpenGate(frm.GateNo);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(frm.Barcode) && OnBarcodeReceived != null)
                        {
                            OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, frm.Barcode, frm.GateNo));
                        }
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Each event handles at most one message: only the first terminated message in the
        /// combined text is processed. Any text after that terminator stays in _buffer until the
        /// next DataReceived event. With a carriage-return terminator, for example, "R3:ABC123\r"
        /// yields gate "3" and barcode "ABC123".
        /// </summary>
        void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string input = _port.ReadExisting();
            string buffer = _buffer + input;
            // Cleared up front; only the no-terminator branch and the truncation branch put text
            // back into it.
            _buffer = string.Empty;

            // Return for acknowledgement
            if (buffer == COMMS_STAR)
                return;

            // Strip special char
            buffer = buffer.Replace(COMMS_STAR, string.Empty);
            buffer = buffer.Replace(COMMS_AT, string.Empty);

            // No terminator
            if (!buffer.Contains(TerminatingCharacter))
            {
                // Partial message: the text so far, with stars and at signs already removed, waits
                // for the rest to arrive.
                _buffer = buffer;
                return;
            }

            // Truncate
            if (!buffer.EndsWith(TerminatingCharacter))
            {
                // Text after the first terminator is carried over. With a carriage-return
                // terminator, "R1:AA\rR2:B" handles "R1:AA" now and keeps "R2:B" for the next
                // event.
                _buffer = buffer.Substring(buffer.IndexOf(TerminatingCharacter) + 1);
                buffer = buffer.Substring(0, buffer.IndexOf(TerminatingCharacter));
            }

            // Strip special char
            buffer = buffer.Replace(COMMS_NEWLINE, string.Empty);
            buffer = buffer.Replace(COMMS_LINEFEED, string.Empty);

            // Check minimum length
            if (buffer.Length < MINIMUM_MESSAGE_LENGTH)
            {
                // A message that fails any check raises OnBarcodeError with the cleaned text and
                // is then dropped; nothing is raised when no handler is attached.
                if (OnBarcodeError != null)
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message too short (message=" + buffer + ")"));

                return;
            }

            // Check colon
            if (!buffer.Contains(COMMS_COLON))
            {
                if (OnBarcodeError != null)
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message does not include colon (message=" + buffer + ")"));

                return;
            }

            // Check 'R'
            if (!buffer.StartsWith(COMMS_BARCODE_COMMAND))
            {
                if (OnBarcodeError != null)
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message does not start with 'R' (message=" + buffer + ")"));

                return;
            }

            // Check numeric gate
            string gate = buffer.Substring(1, buffer.IndexOf(COMMS_COLON) - 1);
            // The gate is the text between the leading R and the first colon, so "R12:XYZ" gives
            // "12". An empty or non-numeric gate is rejected, and the parsed number is reported
            // back as text, which turns "03" into "3".
            int gateNumeric = 0;
            if (!Int32.TryParse(gate, out gateNumeric))
            {
                if (OnBarcodeError != null)
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Nortech message gate number not numeric (message=" + buffer + ")"));

                return;
            }

            // Barcode
            string barcode = buffer.Substring(buffer.IndexOf(COMMS_COLON) + 1);

            // Notify success
            if (OnBarcodeReceived != null)
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, barcode, gateNumeric.ToString()));
        }
        #endregion

        #region Operations
        /// <summary>
        /// Sends G, the gate number, a colon, the open time padded to at least two digits and the
        /// terminator, so gate "2" with an open time of 5 sends "G2:05". Nothing is sent if the
        /// port was never created.
        /// </summary>
        public override void OpenGate(string gateNumber)
        {
            if (_port != null)
            {
                string message = string.Empty;

                message = COMMS_GATE_COMMAND + gateNumber.ToString() + COMMS_COLON + GetGateOpenTime() + TerminatingCharacter;
                _port.Write(message);
            }
        }

        /// <summary>
        /// Reports every gate number as present.
        /// </summary>
        public override bool HasGateNumber(string gateNumber)
        {
            return true;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Formats GateOpenTime with the "00" pattern, giving at least two digits.
        /// </summary>
        private string GetGateOpenTime()
        {
            return GateOpenTime.ToString("00");
        }
        #endregion
    }
}
