/*
 * Declares the picture-capture callbacks and the plain structs used to pass video driver and
 * bitmap data to and from native code. Each struct uses C#'s default sequential layout, and
 * MarshalAs fixes the native width of every field, so the field order here must match the native
 * order.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Raised with only the sender, so handlers get neither a picture nor a reason for the
    /// cancellation.
    /// </summary>
    public delegate void PictureCancelledHandler(object sender);

    public delegate void PictureTakenHandler(object sender, Image picture);

    #region AVI Driver Structures and Constants

    /// <summary>
    /// Video Capture Driver Capabilities
    /// </summary>
    public struct AVIDriver
    {
        /// <summary>
        /// Index, name and description of one capture driver; a plain value type, so copies are
        /// independent.
        /// </summary>
        public int DriverIndex;
        public string DriverName;
        public string DriverDescription;
    }

    #region DIB Structures

    /// <summary>
    /// BITMAPINFOHEADER Structures for DIB
    /// </summary>
    /// <remarks>
    /// See MSDN DIB Reference for more information:
    /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/gdi/bitmaps_62n6.asp
    /// </remarks>
    public struct BITMAPINFOHEADER
    {
        [MarshalAs(UnmanagedType.I4)]
        public int biSize;
        [MarshalAs(UnmanagedType.I4)]
        public int biWidth;
        [MarshalAs(UnmanagedType.I4)]
        public int biHeight;
        [MarshalAs(UnmanagedType.I2)]
        public short biPlanes;
        [MarshalAs(UnmanagedType.I2)]
        public short biBitCount;
        [MarshalAs(UnmanagedType.I4)]
        public int biCompression;
        [MarshalAs(UnmanagedType.I4)]
        public int biSizeImage;
        [MarshalAs(UnmanagedType.I4)]
        public int biXPelsPerMeter;
        [MarshalAs(UnmanagedType.I4)]
        public int biYPelsPerMeter;
        [MarshalAs(UnmanagedType.I4)]
        public int biClrUsed;
        [MarshalAs(UnmanagedType.I4)]
        public int biClrImportant;
    };

    public struct BITMAPINFO
    {
        [MarshalAs(UnmanagedType.Struct)]
        public BITMAPINFOHEADER bmiHeader;
        /// <summary>
        /// ByValArray with SizeConst 1024 marshals bmiColors inline as exactly 1024 ints, so an
        /// array of any other length is not accepted when the struct goes to native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public int[] bmiColors;
    };

    #endregion

    #region VIDEOHDR Structures

    public struct VIDEOHDR
    {
        [MarshalAs(UnmanagedType.I4)]
        public int lpData;
        [MarshalAs(UnmanagedType.I4)]
        public int dwBufferLength;
        [MarshalAs(UnmanagedType.I4)]
        public int dwBytesUsed;
        [MarshalAs(UnmanagedType.I4)]
        public int dwTimeCaptured;
        [MarshalAs(UnmanagedType.I4)]
        public int dwUser;
        [MarshalAs(UnmanagedType.I4)]
        public int dwFlags;
        /// <summary>
        /// Marshaled inline as four ints; as with bmiColors, the array length must match SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] dwReserved;
    };

    #endregion
    #endregion
}
