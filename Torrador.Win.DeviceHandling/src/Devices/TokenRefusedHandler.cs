/*
 * Event signature carrying TokenRefusedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void TokenRefusedHandler(object sender, TokenRefusedEventArgs e);
}
