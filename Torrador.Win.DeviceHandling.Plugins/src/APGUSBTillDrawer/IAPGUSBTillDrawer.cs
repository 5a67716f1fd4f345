/*
 * Contract for till drawer plugins created by APGUSBTillDrawerBuilder.
 */
namespace Torrador.Win.DeviceHandling.Plugins.APGUSBTillDrawer
{
    public interface IAPGUSBTillDrawer
    {
        bool Connect();
        int OpenDrawer();
        string GetDisplayString();
        void CleanUp();
    }
}
