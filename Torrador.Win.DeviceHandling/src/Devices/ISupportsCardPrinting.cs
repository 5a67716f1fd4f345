/*
 * Card printing contract taking all card data as one string.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsCardPrinting
    {
        void PrintCard(string cardData);
    }
}
