/*
 * Event signature carrying DocumentScanErrorEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void DocumentScanErrorHandler(object sender, DocumentScanErrorEventArgs e);
}
