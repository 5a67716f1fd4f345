// Stands in for Interop.WIA (the Windows Image Acquisition automation library): the acquire dialog is a file
// dialog for picking an image file, which is returned as the acquired ImageFile (null when cancelled).
using System.IO;
using System.Windows.Forms;

namespace WIA
{
    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0
    }

    public enum WiaImageIntent
    {
        ColorIntent = 1
    }

    public enum WiaImageBias
    {
        MaximizeQuality = 131072
    }

    public abstract class FormatID
    {
        public const string wiaFormatBMP = "{B96B3CAB-0728-11D3-9D7B-0000F81EF32E}";
    }

    public class CommonDialog
    {
        public ImageFile ShowAcquireImage(WiaDeviceType DeviceType, WiaImageIntent Intent, WiaImageBias Bias, string FormatID, bool AlwaysSelectDevice, bool UseCommonUI, bool CancelError)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "Acquire Image";
                dialog.Filter = "Images|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff|All files|*.*";
                if (dialog.ShowDialog() != DialogResult.OK)
                    return null;
                return new ImageFile(File.ReadAllBytes(dialog.FileName));
            }
        }
    }

    public class ImageFile
    {
        internal ImageFile(byte[] data)
        {
            FileData = new Vector(data);
        }

        public Vector FileData { get; private set; }
    }

    public class Vector
    {
        private readonly byte[] _data;

        internal Vector(byte[] data)
        {
            _data = data;
        }

        public object get_BinaryData()
        {
            return _data;
        }
    }
}
