/*
 * Describes a printer that prints receipt images and is marked IMultiDevice. It holds a driver
 * name and an image-format string, both null until set. PrintReceiptImage takes a System.Drawing
 * Image and has an empty virtual body.
 */
using System.Drawing;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class ReceiptImagePrinter : Device, ISupportsReceiptImagePrinting, IMultiDevice
    {
        private string m_DriverName;
        private string m_ImageFormat;
     
        public ReceiptImagePrinter()
        {
            DeviceName = "ReceiptImagePrinter";
            DeviceDriver = "ReceiptImagePrinter";
        }

        /// <summary>
        /// The property name differs from its field: WinRDriver reads and writes the driver-name
        /// field.
        /// </summary>
        public string WinRDriver
        {
            get { return m_DriverName; }
            set { m_DriverName = value; }
        }

        public string ImageFormat
        {
            get { return m_ImageFormat; }
            set { m_ImageFormat = value; }
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_RECEIPTIMAGEPRINTER; 
        }

        public virtual void PrintReceiptImage(Image img)
        {
        }
        
    }
}
