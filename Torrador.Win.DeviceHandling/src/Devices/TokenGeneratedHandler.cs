/*
 * Event signature carrying TokenGeneratedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void TokenGeneratedHandler(object sender, TokenGeneratedEventArgs e);
}
