/*
 * Wraps an avicap32 capture window in a WinForms control. A caller picks a driver from
 * GetInstalledDrivers, sets DriverIndex and, if wanted, a size and frame rate, then calls
 * StartStreaming. That call creates the capture window as a child of this control, connects the
 * driver and starts preview. Each preview frame comes back through FrameCallback to
 * OnFrameReveived, where a handler can turn the VIDEOHDR into a Bitmap with
 * GetBitmapFromUnmanagedPtr. _hCapture is the shared state: while it is non-zero the setters apply
 * their values at once, and otherwise StartStreaming applies them. StopStreaming or Dispose takes
 * everything down in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Video for Windows capture control: hosts an avicap32 capture window, previews the
    /// connected driver in it and reports every preview frame through OnFrameReveived.
    /// </summary>
    public class AVICapture : UserControl
    {
        /// <summary>
        /// Shape of the per-frame callback handed to the driver: the capture window handle and a
        /// pointer to that frame's VIDEOHDR.
        /// </summary>
        public delegate void FrameCallbackEvent(IntPtr handleCapture, IntPtr videoHeader);

        /// <summary>
        /// Raised from FrameCallback for every preview frame while streaming; with no subscriber
        /// the frames are ignored.
        /// </summary>
        public event FrameCallbackEvent OnFrameReveived;

        #region Video for Windows API

        private const int WM_USER = 0x400;
        private const int WM_CAP_SET_CALLBACK_FRAME = WM_USER + 5;
        private const int WM_CAP_DRIVER_CONNECT = WM_USER + 10;
        private const int WM_CAP_DRIVER_DISCONNECT = WM_USER + 11;
        private const int WM_CAP_GET_VIDEOFORMAT = WM_USER + 44;
        private const int WM_CAP_SET_VIDEOFORMAT = WM_USER + 45;
        private const int WM_CAP_SET_PREVIEW = WM_USER + 50;
        private const int WM_CAP_SET_PREVIEWRATE = WM_USER + 52;
        private const int WM_CAP_SET_SCALE = WM_USER + 53;
        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int BI_RGB = 0;
        /// <summary>
        /// avicap32 numbers its drivers 0 to 9, so GetInstalledDrivers probes exactly this many
        /// indexes.
        /// </summary>
        private const int MaxDrivers = 10;

        [DllImport("avicap32.dll")]
        private static extern IntPtr capCreateCaptureWindowA(string lpszWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int nID);

        [DllImport("avicap32.dll")]
        private static extern bool capGetDriverDescriptionA(short wDriverIndex, StringBuilder lpszName, int cbName, StringBuilder lpszVer, int cbVer);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, ref BITMAPINFO lParam);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, FrameCallbackEvent lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        #endregion

        private IntPtr _hCapture = IntPtr.Zero;
        /// <summary>
        /// Size.Empty means keep the driver's own format, because StartStreaming applies only a
        /// non-empty size.
        /// </summary>
        private Size _videoFormat = Size.Empty;
        /// <summary>
        /// Frames per second; the preview interval sent to the driver is 1000 / _frameRate
        /// milliseconds, so 15 gives 66 ms.
        /// </summary>
        private int _frameRate = 15;
        // Held in a field so the callback handed to the driver is not collected while streaming.
        private FrameCallbackEvent _frameCallback;

        public int DriverIndex { get; set; }

        public bool IsStreaming
        {
            get { return _hCapture != IntPtr.Zero; }
        }

        /// <summary>
        /// Lists the installed capture drivers (avicap32 knows at most ten). Where avicap32 does
        /// not exist the list is empty, so callers report that there is no device.
        /// </summary>
        public static List<AVIDriver> GetInstalledDrivers()
        {
            List<AVIDriver> drivers = new List<AVIDriver>();
            // A missing avicap32 or a missing export stops the probing, and the drivers found so
            // far (none, if the DLL is absent) are returned.
            try
            {
                // Indexes with no driver are skipped, so the DriverIndex values in the list can
                // have gaps, e.g. 0 and 2.
                for (short i = 0; i < MaxDrivers; i++)
                {
                    StringBuilder name = new StringBuilder(80);
                    StringBuilder version = new StringBuilder(80);
                    if (capGetDriverDescriptionA(i, name, name.Capacity, version, version.Capacity))
                    {
                        drivers.Add(new AVIDriver { DriverIndex = i, DriverName = name.ToString(), DriverDescription = version.ToString() });
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            return drivers;
        }

        /// <summary>
        /// The capture size; the control takes the same size so the preview is shown unscaled.
        /// </summary>
        public void SetVideoFormat(Size resolution)
        {
            // Kept even while idle so that StartStreaming can apply it once a driver is connected.
            _videoFormat = resolution;
            this.Size = resolution;
            if (IsStreaming)
                ApplyVideoFormat();
        }

        public void SetFrameRate(int frameRate)
        {
            _frameRate = frameRate;
            // While idle the new rate takes effect only in StartStreaming.
            if (IsStreaming)
                SendMessage(_hCapture, WM_CAP_SET_PREVIEWRATE, 1000 / _frameRate, 0);
        }

        public void StartStreaming()
        {
            if (IsStreaming)
                return;

            // The window is made at the control's current size, so SetVideoFormat should be called
            // first for an unscaled preview.
            _hCapture = capCreateCaptureWindowA("AVICapture", WS_CHILD | WS_VISIBLE, 0, 0, this.Width, this.Height, this.Handle, 0);
            if (_hCapture == IntPtr.Zero)
                throw new AVIException("Unable to create the capture window.");

            // A zero reply means the connect failed; the window is destroyed and the handle
            // cleared so IsStreaming stays false and a later StartStreaming can try again.
            if (SendMessage(_hCapture, WM_CAP_DRIVER_CONNECT, DriverIndex, 0) == 0)
            {
                DestroyWindow(_hCapture);
                _hCapture = IntPtr.Zero;
                throw new AVIException("Unable to connect to capture driver " + DriverIndex + ".");
            }

            // The format is set only after the driver is connected, because the format messages
            // are answered by the driver.
            if (!_videoFormat.IsEmpty)
                ApplyVideoFormat();

            _frameCallback = new FrameCallbackEvent(FrameCallback);
            SendMessage(_hCapture, WM_CAP_SET_CALLBACK_FRAME, 0, _frameCallback);
            // A scale value of 1 stretches the preview to fill the capture window.
            SendMessage(_hCapture, WM_CAP_SET_SCALE, 1, 0);
            SendMessage(_hCapture, WM_CAP_SET_PREVIEWRATE, 1000 / _frameRate, 0);
            SendMessage(_hCapture, WM_CAP_SET_PREVIEW, 1, 0);
        }

        public void StopStreaming()
        {
            if (!IsStreaming)
                return;

            // Preview stops and the callback is cleared before _frameCallback is released, so the
            // driver no longer holds the delegate once it can be collected.
            SendMessage(_hCapture, WM_CAP_SET_PREVIEW, 0, 0);
            SendMessage(_hCapture, WM_CAP_SET_CALLBACK_FRAME, 0, 0);
            SendMessage(_hCapture, WM_CAP_DRIVER_DISCONNECT, DriverIndex, 0);
            DestroyWindow(_hCapture);
            _hCapture = IntPtr.Zero;
            _frameCallback = null;
        }

        /// <summary>
        /// Copies the frame a VIDEOHDR points at into a new upright bitmap. Returns null for a
        /// compressed format, which cannot be drawn directly.
        /// </summary>
        public Bitmap GetBitmapFromUnmanagedPtr(IntPtr videoHeader)
        {
            // The format is asked of the driver on every call, so this works only while streaming.
            VIDEOHDR header = (VIDEOHDR)Marshal.PtrToStructure(videoHeader, typeof(VIDEOHDR));
            BITMAPINFO format = GetVideoFormat();
            if (format.bmiHeader.biCompression != BI_RGB)
                return null;

            // Any bit count other than 32 is read as 24-bit.
            PixelFormat pixelFormat = format.bmiHeader.biBitCount == 32 ? PixelFormat.Format32bppRgb : PixelFormat.Format24bppRgb;
            int width = format.bmiHeader.biWidth;
            // A negative biHeight marks a top-down DIB; its absolute value is the row count.
            int height = Math.Abs(format.bmiHeader.biHeight);
            // Example: 641 pixels at 24 bits gives (15384 + 31) / 32 * 4 = 1924 bytes per row, one
            // byte of padding.
            int stride = ((width * format.bmiHeader.biBitCount + 31) / 32) * 4;
            using (Bitmap frame = new Bitmap(width, height, stride, pixelFormat, new IntPtr(header.lpData)))
            {
                // The wrapper only points at the driver's buffer; the copy owns its pixels and
                // outlives the wrapper that the using block disposes.
                Bitmap copy = new Bitmap(frame);
                // DIBs are stored bottom-up.
                if (format.bmiHeader.biHeight > 0)
                    copy.RotateFlip(RotateFlipType.RotateNoneFlipY);
                return copy;
            }
        }

        private BITMAPINFO GetVideoFormat()
        {
            BITMAPINFO format = new BITMAPINFO();
            // Gives the struct an array for its colour table before it is marshalled to the
            // driver.
            format.bmiColors = new int[1024];
            SendMessage(_hCapture, WM_CAP_GET_VIDEOFORMAT, Marshal.SizeOf(typeof(BITMAPINFO)), ref format);
            return format;
        }

        private void ApplyVideoFormat()
        {
            // Starts from the driver's current format so compression and bit depth stay the same;
            // only the size fields change.
            BITMAPINFO format = GetVideoFormat();
            format.bmiHeader.biWidth = _videoFormat.Width;
            format.bmiHeader.biHeight = _videoFormat.Height;
            // Example: 640x480 at 24 bits gives 1920 bytes per row times 480, which is 921600.
            format.bmiHeader.biSizeImage = ((_videoFormat.Width * format.bmiHeader.biBitCount + 31) / 32) * 4 * _videoFormat.Height;
            // A zero reply means the driver refused this size.
            if (SendMessage(_hCapture, WM_CAP_SET_VIDEOFORMAT, Marshal.SizeOf(typeof(BITMAPINFO)), ref format) == 0)
                throw new AVIException("The capture driver does not support " + _videoFormat.Width + "x" + _videoFormat.Height + ".");
        }

        private void FrameCallback(IntPtr handleCapture, IntPtr videoHeader)
        {
            // Forwards the frame only when someone has subscribed.
            if (OnFrameReveived != null)
                OnFrameReveived(handleCapture, videoHeader);
        }

        protected override void Dispose(bool disposing)
        {
            // Takes down the capture window while this control's handle, its parent, still exists;
            // this does nothing when not streaming.
            StopStreaming();
            base.Dispose(disposing);
        }
    }
}
