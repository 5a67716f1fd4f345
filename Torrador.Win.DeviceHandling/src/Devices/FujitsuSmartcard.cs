/*
 * Describes one device that offers both barcode and smartcard scanning. Each kind has a request
 * method with an empty virtual body and a pair of received and error events.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class FujitsuSmartcard : Device, IProvidesBarcodes, IProvidesSmartcards
    {
        public FujitsuSmartcard()
        {
            DeviceName = "SmartCard";
            DeviceDriver = "FujitsuSmartcard";
        }

        /// <summary>
        /// The display name is read from Strings rather than written as a literal.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_FUJITSU;
        }

        public virtual event BarcodeReceivedHandler OnBarcodeReceived;
        public virtual event BarcodeErrorHandler OnBarcodeError;
        #region IProvidesBarcodes Members

        public virtual void RequestBarcodeScan()
        {
        }
        #endregion

        public virtual event SmartcardReceivedHandler OnSmartcardReceived;
        public virtual event SmartcardErrorHandler OnSmartcardError;

        public virtual void RequestSmartcardScan()
        {
        }
    }
}
