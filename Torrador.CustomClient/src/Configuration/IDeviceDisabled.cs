namespace Torrador.CustomClient.Configuration
{
    /// <summary>
    /// Marks a loaded device as switched off: the devices loader drops it as if it were not in
    /// the file.
    /// </summary>
    public interface IDeviceDisabled
    {
    }
}
