/*
 * Drives a multi-gate release unit over a serial port at 9600 baud, 8 data bits, no parity and one
 * stop bit. Initialization checks that the port is installed and opens it. OpenGate sends a text
 * command addressed to one gate, and DeviceTest lets an operator pick a gate in a dialog and open
 * it.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using System.IO.Ports;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public class DriverGateKickerMulti : GateKickerMulti, IDriver, IDriverTestable
    {
        private const int PORT_BAUD_RATE = 9600;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;

        SerialPort _port;

        /// <summary>
        /// Throws DriverInitialisationFailure if the port name has no exact match among the
        /// installed ports, and wraps any exception from opening the port in the same type.
        /// </summary>
        public void DeviceInitialize()
        {
            // Check that port is available
            bool isInstalled = false;
            foreach (string installedName in SerialPort.GetPortNames())
            {
                if (installedName == this.PortName)
                {
                    isInstalled = true;
                }
            }

            if (!isInstalled)
            {
                throw new DriverInitialisationFailure(UI.Strings.EXCEPTION_PORTNOTEXISTS.Replace("%1", this.PortName));
            }

            try
            {
                _port = new SerialPort(this.PortName, PORT_BAUD_RATE, PORT_PARITY, PORT_DATA_BITS, PORT_STOP_BITS);
                _port.Open();
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        /// <summary>
        /// Closes only a port that was created and is open, so it is harmless after a failed
        /// initialization.
        /// </summary>
        public void DeviceTerminate()
        {
            if (_port != null)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }
            }
        }

        public override string ToFriendlyName()
        {
            return "Gate Kicker Multi";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Gate Kicker Multi {0}", this.PortName);
        }

        public override string GetDeviceDescription()
        {
            return this.PortName;
        }

        /// <summary>
        /// Reuses the barcode test dialog with its scan part hidden; a gate opens only on OK, in
        /// open-gate mode and with a non-empty gate number.
        /// </summary>
        public void DeviceTest()
        {
            using (frmBarcodeScanTest testForm = new frmBarcodeScanTest())
            {
                testForm.InitializeMe("");
                testForm.HideScanTest();
                if (testForm.ShowDialog() == DialogResult.OK)
                {
                    if (testForm.OpenGateMode && !string.IsNullOrEmpty(testForm.GateNo))
                    {
                        OpenGate(testForm.GateNo);
                    }
                }
            }
        }

        /// <summary>
        /// The command is g, then the gate number, then CR LF, e.g. gate "3" sends g3 followed by
        /// CR LF; it is skipped when the port was never created.
        /// </summary>
        public override void OpenGate(string gateNumber)
        {
            if (_port != null)
            {
                string request = "g" + gateNumber + "\r\n";
                _port.Write(request);
            }
        }
    }
}
