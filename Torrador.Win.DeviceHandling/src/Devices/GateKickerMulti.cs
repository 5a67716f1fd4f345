using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Multi-gate kicker; HasGateNumber accepts any number, so this one instance answers for every
    /// gate on the port.
    /// </summary>
    public class GateKickerMulti : Device, ISupportsGateOpening, IMultiDevice
    {
        #region Private Member Variables
        private string m_PortName = string.Empty;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GateKickerMulti()
        {
            DeviceName = "GateKickerMulti";
            DeviceDriver = "GateKickerMulti";
        }

        public override string ToFriendlyName()
        {
            return "Gate Kicker Multi";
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
            // This always returns true, so any gate number is routed to this device whatever its
            // value.
            return true;
                    
        }

        #region Properties
        /// <summary>
        /// The serial port name starts empty and must be set before a driver can reach the
        /// hardware.
        /// </summary>
        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }
        #endregion
    }
}
