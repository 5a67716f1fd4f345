/*
 * Event signature carrying SmartcardReceivedEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void SmartcardReceivedHandler(object sender, SmartcardReceivedEventArgs e);
}
