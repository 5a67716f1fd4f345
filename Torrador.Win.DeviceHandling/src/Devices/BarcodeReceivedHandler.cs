/*
 * Event signature in sender-and-args form carrying BarcodeReceivedEventArgs.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void BarcodeReceivedHandler(object sender, BarcodeReceivedEventArgs e);
}
