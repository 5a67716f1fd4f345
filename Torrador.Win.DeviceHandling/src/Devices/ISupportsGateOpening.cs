/*
 * Gate control: open a gate by number, optionally with immediate release, check a number, and take
 * a list of GateItem entries.
 */
using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsGateOpening
    {
        void OpenGate(string gateNumber);
        void ProcessGateList(List<GateItem> gates);
        void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately);
        bool HasGateNumber(string gateNumber);
    }
}
