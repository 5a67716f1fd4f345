using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Access-control device that also supplies barcodes; Host, Port and the credentials have no
    /// defaults.
    /// </summary>
    public class Paxton : Device, IProvidesBarcodes,ISupportsGateOpening
    {
        private string m_Host;
        private int m_Port;
        private string m_LoginName;
        private string m_Password;
        /// <summary>
        /// This defaults to 3000, while Nortech's GateOpenTime defaults to 2, so the units likely
        /// differ between the two drivers.
        /// </summary>
        private int m_GateOpenTime = 3000;
        private string m_logFile = string.Empty;
        
        public Paxton()
        {
            DeviceName = "Paxton";
            DeviceDriver = "Paxton";
        }

        public string Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }

        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        public string LoginName
        {
            get { return m_LoginName; }
            set { m_LoginName = value; }
        }

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public int GateOpenTime
        {
            get { return m_GateOpenTime; }
            set { m_GateOpenTime = value; }
        }
        
        public string Logfile
        {
            get { return m_logFile; }
            set { m_logFile = value; }
        }

        public virtual event BarcodeReceivedHandler OnBarcodeReceived;
        public virtual event BarcodeErrorHandler OnBarcodeError;

        public virtual void RequestBarcodeScan()
        {
        }

        public virtual void OpenGate(string gateNumber)
        {
        }

        /// <summary>
        /// Process a list of gates, each one containing the gate identifier and  the amount of time to open for
        /// </summary>
        /// <param name="gates"></param>
        public virtual void ProcessGateList(List<GateItem> gates)
        {
        }

        /// <summary>
        /// Open a gate with the direction true/false if immediate release is required.
        /// </summary>
        /// <param name="releaseImmediately"></param>
        public virtual void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
        {
        }

        /// <summary>
        /// Determine whether this gate object has this gate number.
        /// </summary>
        /// <param name="gateNumber"></param>
        /// <returns></returns>
        public virtual bool HasGateNumber(string gateNumber)
        {
            // This always returns true, so every gate number is claimed by this device.
            return true;
        }
    }
}
