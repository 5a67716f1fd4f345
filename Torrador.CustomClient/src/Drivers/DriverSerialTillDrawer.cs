/*
 * Opens a till drawer by writing the configured PopCodeAscii string to the serial port named by
 * PortName. No port is held between calls: OpenDrawer opens, writes to and closes a new port each
 * time. Initialization therefore only checks that the port exists, and termination has nothing to
 * release.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Driver class for a serial till drawer.
    /// </summary>
    public class DriverSerialTillDrawer : SerialTillDrawer, IDriver, IDriverTestable
    {

        #region Device Members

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
            // Fails only when the name is missing from the system port list; the port is not
            // opened here, so a port held by another program fails later, in OpenDrawer.
            if (!containsPort)
            {
                throw new DriverInitialisationFailure(Torrador.CustomClient.UI.Strings.EXCEPTION_PORTNOTEXISTS.Replace("%1", this.PortName));
            }
        }
        public void DeviceTerminate() { }

        #endregion
		
		#region IDriverTestable Members
		
        public void DeviceTest()
        {
           OpenDrawer();
        }

        #endregion
        #region Base Members

        public override void OpenDrawer()
        {
            System.IO.Ports.SerialPort _port;
            // Only the port name is set; baud rate, parity and the other settings keep their
            // SerialPort defaults.
            _port = new System.IO.Ports.SerialPort();
            _port.PortName = this.PortName;
            // If Open throws, because the port is busy or gone, the exception reaches the caller,
            // DeviceTest included.
            _port.Open();
            _port.Write(this.PopCodeAscii);
            _port.Close();
        }

        public override string ToFriendlyName()
        {
            return Torrador.CustomClient.UI.Strings.FRIENDLYNAME_TILLDRAWER_SERIAL;
        }

        public override string GetDeviceDetails()
        {
            return Torrador.CustomClient.UI.Strings.DETAILS_TILLDRAWER_SERIAL.Replace("%1", this.PortName);
        }

        #endregion
    }
}
