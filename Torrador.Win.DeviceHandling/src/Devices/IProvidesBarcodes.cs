/*
 * Barcode source with a scan request and separate events for a read barcode and a scan error.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IProvidesBarcodes
    {
        event BarcodeReceivedHandler OnBarcodeReceived;
        event BarcodeErrorHandler OnBarcodeError;

        void RequestBarcodeScan();
    }
}
