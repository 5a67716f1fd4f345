/*
 * Event signature carrying PaymentErrorEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentErrorHandler(object sender, PaymentErrorEventArgs e);
}
