using System;
using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class Nortech : Device, IProvidesBarcodes, ISupportsGateOpening
    {
        /// <summary>
        /// GateList is a comma-separated list of gate identifiers that GetGates splits.
        /// </summary>
        private string m_PortName = string.Empty;
        private string m_GateList = string.Empty;
        /// <summary>
        /// This defaults to 2, while Paxton's defaults to 3000, so the units likely differ.
        /// </summary>
        private int m_GateOpenTime = 2;
        private string m_TerminatingCharacter = "\r";

        public Nortech()
        {
            DeviceName = "GateController";
            DeviceDriver = "Nortech";
        }
        public int GateOpenTime
        {
            get { return m_GateOpenTime; }
            set { m_GateOpenTime = value; }
        }
        
        public string TerminatingCharacter
        {
            get { return m_TerminatingCharacter; }
            set { m_TerminatingCharacter = value; }
        }

        public string GateList
        {
            get { return m_GateList; }
            set { m_GateList = value; }
        }

        /// <summary>
        /// Splits on commas only, without trimming: "1, 2" gives "1" and " 2", and an empty list
        /// gives one empty entry.
        /// </summary>
        public string[] GetGates()
        {
            return m_GateList.Split(Convert.ToChar(","));
        }

        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_NORTECH;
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
            // This always returns true, so GateList is not consulted for the match.
            return true;
        }
    }
}
