using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Single-gate kicker; unlike GateKickerMulti, it claims only the gate whose number matches
    /// GateNumber.
    /// </summary>
    public class GateKicker : Device, ISupportsGateOpening, IMultiDevice
    {
        #region Private Member Variables
        private string _gateNumber = string.Empty;
        private string m_PortName = string.Empty;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GateKicker()
        {
            DeviceName = "GateKicker";
            DeviceDriver = "GateKicker";
        }

        public override string ToFriendlyName()
        {
            return "Gate Kicker";
        }

        /// <summary>
        /// Open a gate
        /// </summary>
        /// <param name="gateNumber"></param>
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
            // The comparison is an ordinal, case-sensitive string match, so "01" and "1" count as
            // different gates, and with the default empty GateNumber only an empty request
            // matches.
            if (gateNumber == GateNumber)
            {
                return true;
            }
            return false;
                    
        }

        #region Properties
        /// <summary>
        /// Starts empty; until it is set, no real gate number will be matched.
        /// </summary>
        public string GateNumber
        {
            get { return _gateNumber; }
            set { _gateNumber = value; }
        }

        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }
        #endregion
    }
}
