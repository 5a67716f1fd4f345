using System;

namespace Torrador.Win.DeviceHandling.Comms
{
    public partial class VcComSessionCommunicator
    {
        /// <summary>
        /// Create the VCCOM session, register it under this program's name and listen for messages
        /// </summary>
        private void EstablishLink()
        {
            if (_vcComSession != null)
                return;
            try
            {
                _vcComSession = new VCCOMLib.VcComSessionClass();
            }
            catch (Exception e)
            {
                throw new VCCOMNotInstalledException("VCCOM (VisionComms) is not installed or could not be started: " + e.Message);
            }
            _vcComSession.SetName(_communicatorStatus.ClientProgram);
            _vcComSession.VcComReceive += _vcComSession_VcComReceive;
        }
    }
}
