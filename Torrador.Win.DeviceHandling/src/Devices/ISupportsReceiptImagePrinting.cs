/*
 * Receipt printing contract that takes a System.Drawing Image.
 */
using System.Drawing;

namespace Torrador.Win.DeviceHandling.Devices
{
    public interface ISupportsReceiptImagePrinting
    {
        void PrintReceiptImage(Image img);
    }
}
