/*
 * Smartcard source with a scan request and separate events for a card read and a read error.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IProvidesSmartcards
    {
        event SmartcardReceivedHandler OnSmartcardReceived;
        event SmartcardErrorHandler OnSmartcardError;

        void RequestSmartcardScan();
    }
}
