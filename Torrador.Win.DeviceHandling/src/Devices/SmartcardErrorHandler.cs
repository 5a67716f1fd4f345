/*
 * Event signature carrying SmartcardErrorEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void SmartcardErrorHandler(object sender, SmartcardErrorEventArgs e);
}
