/*
 * Callback signature that receives an incoming Message object.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public delegate void MessageReceivedHandler(Message message);
}
