/*
 * Raises a save-payment-data event and accepts content to print.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IStoresPaymentData
    {
        event SavePaymentDataHandler OnSavePaymentData;

        void RequestPrintPaymentData(string content);
    }
}
