/*
 * Lists link states; Unknown is first, so it is value 0 and the default of any unset
 * ConnectionStatus.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public enum ConnectionStatus
    {
        Unknown,
        Connected,
        Disconnected,
        Initialising,
        Terminating,
        AttemptingToConnect
    }
}
