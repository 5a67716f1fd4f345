/*
 * Callback signature that receives only the new ConnectionStatus, not the previous one.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public delegate void ConnectionStatusChangedHandler(ConnectionStatus NewStatus);
}
