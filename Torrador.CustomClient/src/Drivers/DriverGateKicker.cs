/*
 * Drives a single gate-release unit over a serial port at 2400 baud, 8 data bits, no parity and
 * one stop bit. DeviceInitialize checks that the configured port exists and opens it, OpenGate
 * writes a one-character command, and DeviceTerminate closes the port.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using System.IO.Ports;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    public class DriverGateKicker : GateKicker, IDriver, IDriverTestable
    {
        private const int PORT_BAUD_RATE = 2400;
        private const Parity PORT_PARITY = Parity.None;
        private const int PORT_DATA_BITS = 8;
        private const StopBits PORT_STOP_BITS = StopBits.One;
        
        SerialPort _port;

        /// <summary>
        /// Fails with DriverInitialisationFailure when the port name isn't among the installed
        /// ports (exact string match) or when opening throws, keeping the original exception's
        /// message.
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
            return "Gate Kicker";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Gate Kicker {0}", this.PortName);
        }

        /// <summary>
        /// Port name and gate number joined by a semicolon, e.g. COM3;1.
        /// </summary>
        public override string GetDeviceDescription()
        {
            return this.PortName + ";" + this.GateNumber;
        }

        /// <summary>
        /// Fires the same open command as normal use, with an empty gate number.
        /// </summary>
        public void DeviceTest()
        {
            OpenGate("");
        }

        /// <summary>
        /// Sends "o" whatever gateNumber is, so the single unit opens on every call; it does
        /// nothing until the port has been created.
        /// </summary>
        public override void OpenGate(string gateNumber)
        {
            if (_port != null)
            {
                string request = "o";
                _port.Write(request);
            }
        }
    }
}
