/*
 * Event signature carrying TokenGeneratedPartiallyEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void TokenGeneratedPartiallyHandler(object sender, TokenGeneratedPartiallyEventArgs e);
}
