/*
 * Exposes one event for passing notification messages to the user.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsNotifyMessage
    {
        event NotifyUserMessageHandler OnNotifyMessage;
        
    }
}
