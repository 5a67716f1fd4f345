/*
 * Event signature carrying DocumentScanCancelledEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void DocumentScanCancelledHandler(object sender, DocumentScanCancelledEventArgs e);
}
