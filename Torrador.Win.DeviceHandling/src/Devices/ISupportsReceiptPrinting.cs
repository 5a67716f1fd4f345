/*
 * Receipt printing contract that takes plain text.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsReceiptPrinting
    {
        void PrintText(string text);
    }
}
