/*
 * Event signature carrying PaymentProcessedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentProcessedHandler(object sender, PaymentProcessedEventArgs e);
}
