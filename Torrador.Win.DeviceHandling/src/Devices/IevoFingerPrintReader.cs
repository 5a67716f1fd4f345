/*
 * Represents a fingerprint reader that reports through the barcode events. It is reached by IP
 * address and port, with a log file path and two scanner number strings kept alongside. The
 * constructor sets the name and driver, and the properties only store values. RequestBarcodeScan
 * has an empty body, and nothing in this class raises OnBarcodeReceived or OnBarcodeError, so on
 * this class a scan request produces no events.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class IevoFingerPrintReader : Device, IProvidesBarcodes, IMultiDevice
    {
        private string m_ScannerNumber1;
        private string m_ScannerNumber2;
        /// <summary>
        /// The port defaults to 5006 and the IP address to empty, so an unconfigured reader has a
        /// port but no host.
        /// </summary>
        private int m_Port = 5006;
        private string m_IpAddress = string.Empty;
        private string _logFile = string.Empty;

        public IevoFingerPrintReader()
        {
            DeviceName = "IevoFingerPrintReader";
            DeviceDriver = "IevoFingerPrintReader";
        }

        #region ToFriendlyName Method

        public override string ToFriendlyName()
        {
            return "Ievo Fingerprint Reader";
        }

        public string IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; }
        }

        public int IpPort
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        public string Logfile
        {
            get { return _logFile; }
            set { _logFile = value; }
        }

        public string ScannerNumber2
        {
            get { return m_ScannerNumber2; }
            set { m_ScannerNumber2 = value; }
        }

        public string ScannerNumber1
        {
            get { return m_ScannerNumber1; }
            set { m_ScannerNumber1 = value; }
        }

        /// <summary>
        /// Both events are virtual, so a derived class can replace their add and remove logic; this
        /// class never raises them itself.
        /// </summary>
        public virtual event BarcodeReceivedHandler OnBarcodeReceived;
        public virtual event BarcodeErrorHandler OnBarcodeError;


        #endregion

        #region Functions

        public virtual void RequestBarcodeScan()
        {
        }

        #endregion
    }
}
