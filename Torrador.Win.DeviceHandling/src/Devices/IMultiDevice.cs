namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Marks a device type of which several can be configured at once
    /// </summary>
    public interface IMultiDevice
    {
    }
}
