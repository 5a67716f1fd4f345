/*
 * Separate contract for drivers that offer a device test call.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IDriverTestable
    {
        void DeviceTest();
    }
}
