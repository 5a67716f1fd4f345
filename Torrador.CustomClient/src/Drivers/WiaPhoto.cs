using System.Drawing;
using System.IO;
using WIA;

namespace TorradorWiaWrapper
{
    /// <summary>
    /// Takes a picture through the WIA acquire dialog, from any WIA camera or scanner.
    /// </summary>
    public static class WiaPhoto
    {
        /// <summary>
        /// Returns the acquired picture scaled to width x height, or null if the user cancelled.
        /// </summary>
        public static Image RequestPhoto(int width, int height)
        {
            CommonDialog dialog = new CommonDialog();
            ImageFile file = dialog.ShowAcquireImage(WiaDeviceType.UnspecifiedDeviceType, WiaImageIntent.ColorIntent,
                WiaImageBias.MaximizeQuality, FormatID.wiaFormatBMP, false, true, false);
            if (file == null)
                return null;

            byte[] data = (byte[])file.FileData.get_BinaryData();
            using (MemoryStream stream = new MemoryStream(data))
            using (Image picture = Image.FromStream(stream))
            {
                return new Bitmap(picture, width, height);
            }
        }
    }
}
