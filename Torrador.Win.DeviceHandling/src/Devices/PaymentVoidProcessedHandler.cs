/*
 * Event signature carrying PaymentVoidProcessedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentVoidProcessedHandler(object sender, PaymentVoidProcessedEventArgs e);
}
