/*
 * Event signature carrying PaymentProgressEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void PaymentProgressHandler(object sender, PaymentProgressEventArgs e);
    
}
