/*
 * Lets a driver offer an extra configuration action along with its label text.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IHasExtraConfig
    {
        void ExtraConfigure();
        string ExtraConfigLabel { get; }
    }
}
