/*
 * Callback signature that hands over the Message that was sent.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public delegate void MessageSentHandler(Message message);
}
