/*
 * Event signature carrying SavePaymentDataEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void SavePaymentDataHandler(object sender, SavePaymentDataEventArgs e);
}
