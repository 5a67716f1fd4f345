/*
 * Event signature carrying PaymentCancelledEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentCancelledHandler(object sender, PaymentCancelledEventArgs e);
}
