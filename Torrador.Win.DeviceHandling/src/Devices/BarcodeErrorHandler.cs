/*
 * Event signature in sender-and-args form carrying BarcodeErrorEventArgs.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void BarcodeErrorHandler(object sender, BarcodeErrorEventArgs e);
}
