/*
 * Describes a gate-opening device with network connection settings and four display messages:
 * locker in use, entry allowed, access denied and exit allowed. Every setting has a default in its
 * field, so a new instance holds usable values before any property is set. Each property only
 * reads or writes its field. The gate and barcode methods have empty virtual bodies.
 */
using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class Gantner : Device, ISupportsGateOpening
    {
        #region Private Member Variables
        /// <summary>
        /// These are the connection defaults, which a caller replaces through IpAddress, Port,
        /// Password and ClientName.
        /// </summary>
        private string m_IpAddress = "127.0.0.1";
        private int m_Port = 8238;
        private string m_Password = "GAT";
        private string m_ClientName = "Torrador";
        /// <summary>
        /// These are the default message texts; nothing here checks their length or content.
        /// </summary>
        private string m_Text_LockerInUse = "Locker in use!";
        private string m_Text_EntryAllowed = "Welcome!";
        private string m_Text_AccessDenied = "Access Denied!";
        private string m_Text_ExitAllowed = "See you soon";
        #endregion

        public Gantner()
        {
            DeviceName = "Gantner";
            DeviceDriver = "Gantner";
        }
        #region Properties
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        public string IpAddress
        {
            get { return m_IpAddress; }
            set { m_IpAddress = value; }
        }

        public string Password {
            get { return m_Password; }
            set { m_Password = value; }
        }

        public string ClientName {
            get { return m_ClientName; }
            set { m_ClientName = value; }
        }

        public string TextLockerInUse
        {
            get { return m_Text_LockerInUse; }
            set { m_Text_LockerInUse = value; }
        }

        public string TextEntryAllowed
        {
            get { return m_Text_EntryAllowed; }
            set { m_Text_EntryAllowed = value; }
        }

        public string TextAccessDenied
        {
            get { return m_Text_AccessDenied; }
            set { m_Text_AccessDenied = value; }
        }

        public string TextExitAllowed
        {
            get { return m_Text_ExitAllowed; }
            set { m_Text_ExitAllowed = value; }
        }
        #endregion

        /// <summary>
        /// The display name is read from Strings rather than written as a literal.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NORTECH;
        }


        public virtual event BarcodeReceivedHandler OnBarcodeReceived ;
        public virtual event BarcodeErrorHandler OnBarcodeError ;

        public virtual void RequestBarcodeScan()
        {
        }

        /// <summary>
        /// The base body does nothing with the gate number.
        /// </summary>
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
            // Returns true for any argument, null and empty included. As a result, every gate
            // number is treated as belonging to this device.
            return true;    
        }
    }
}
