/*
 * Contract for a driver's start-up and shut-down calls, neither taking arguments.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IDriver
    {
        void DeviceInitialize();
        void DeviceTerminate();
    }
}
