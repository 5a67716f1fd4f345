/*
 * Contract for a parameterless till drawer opening call.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsTillDrawerOpening
    {
        void OpenDrawer();
    }
}
