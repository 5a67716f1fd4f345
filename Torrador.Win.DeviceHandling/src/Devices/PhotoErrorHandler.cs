/*
 * Event signature carrying PhotoErrorEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PhotoErrorHandler(object sender, PhotoErrorEventArgs e);
}
