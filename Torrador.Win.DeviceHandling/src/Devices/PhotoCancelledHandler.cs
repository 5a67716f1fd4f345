/*
 * Event signature carrying PhotoCancelledEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PhotoCancelledHandler(object sender, PhotoCancelledEventArgs e);
}
