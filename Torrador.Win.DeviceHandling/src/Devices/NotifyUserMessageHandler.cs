/*
 * Event signature carrying NotifyUserMessageEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void NotifyUserMessageHandler(object sender, NotifyUserMessageEventArgs e);
}
