/*
 * Event signature carrying DocumentScannedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void DocumentScannedHandler(object sender, DocumentScannedEventArgs e);
}
