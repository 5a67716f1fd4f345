/*
 * This gate list request signature reuses BarcodeReceivedEventArgs rather than a gate-specific
 * type.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void GateListRequestHandler(object sender, BarcodeReceivedEventArgs e);
}
