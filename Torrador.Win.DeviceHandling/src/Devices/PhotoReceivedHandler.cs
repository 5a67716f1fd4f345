/*
 * Event signature carrying PhotoReceivedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PhotoReceivedHandler(object sender, PhotoReceivedEventArgs e);
}
