/*
 * Event signature carrying ConnectionStatusAcknowledgementEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void ConnectionStatusAcknowledgementHandler(object sender, ConnectionStatusAcknowledgementEventArgs e);
}
