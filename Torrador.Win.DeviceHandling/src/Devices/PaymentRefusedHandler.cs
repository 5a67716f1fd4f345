/*
 * Event signature carrying PaymentRefusedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentRefusedHandler(object sender, PaymentRefusedEventArgs e);
}
