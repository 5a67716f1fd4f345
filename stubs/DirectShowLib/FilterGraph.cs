// Stands in for the DirectShow runtime objects DirectShowLib creates (filter graph, sample grabber, the camera's
// capture filter): the graph streams the stand-in camera's frames to the grabber's callback on its own thread and,
// once the grabber's output is rendered, paints them into the window given to IVideoWindow.put_Owner.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IMediaControl, IVideoWindow
    {
        private const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        private const int FrameInterval = 66;
        private SampleGrabber _grabber;
        private bool _rendered;
        private IntPtr _owner;
        private Rectangle _window;
        private Thread _streamThread;
        private volatile bool _running;

        public int AddSourceFilterForMoniker(object pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            // DirectShow binds the moniker to a new source filter; here the moniker already is the
            // camera filter and is handed back as it is.
            ppFilter = (IBaseFilter)pMoniker;
            return 0;
        }

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            return 0;
        }

        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            CameraPin output = ppinOut as CameraPin;
            SampleGrabber grabber = ppinIn is GrabberPin ? ((GrabberPin)ppinIn).Grabber : null;
            if (output == null || grabber == null || ppinIn != grabber.Input)
                return VFW_E_CANNOT_CONNECT;
            grabber.Source = output.Camera;
            _grabber = grabber;
            return 0;
        }

        public int Render(IPin ppinOut)
        {
            GrabberPin pin = ppinOut as GrabberPin;
            if (pin == null || pin != pin.Grabber.Output || pin.Grabber.Source == null)
                return VFW_E_CANNOT_CONNECT;
            _rendered = true;
            return 0;
        }

        public int Run()
        {
            if (_running)
                return 0;
            _running = true;
            _streamThread = new Thread(Stream) { IsBackground = true, Name = "Stand-in camera" };
            _streamThread.Start();
            return 0;
        }

        public int Stop()
        {
            _running = false;
            if (_streamThread != null && _streamThread != Thread.CurrentThread)
                _streamThread.Join();
            _streamThread = null;
            return 0;
        }

        public int put_Owner(IntPtr owner)
        {
            _owner = owner;
            return 0;
        }

        public int put_WindowStyle(WindowStyle windowStyle)
        {
            return 0;
        }

        public int SetWindowPosition(int left, int top, int width, int height)
        {
            _window = new Rectangle(left, top, width, height);
            return 0;
        }

        private void Stream()
        {
            DateTime started = DateTime.Now;
            while (_running)
            {
                if (_grabber != null && _grabber.Source != null)
                {
                    using (Bitmap frame = _grabber.Source.DrawFrame())
                    {
                        _grabber.Deliver(frame, (DateTime.Now - started).TotalSeconds);
                        if (_rendered)
                            Paint(frame);
                    }
                }
                Thread.Sleep(FrameInterval);
            }
        }

        /// <summary>
        /// The video renderer's window: the frame is drawn into the owner control on its own thread.
        /// </summary>
        private void Paint(Bitmap frame)
        {
            Control owner = _owner == IntPtr.Zero ? null : Control.FromHandle(_owner);
            if (owner == null || !owner.IsHandleCreated || owner.IsDisposed)
                return;
            // DirectShow's video renderer draws in its own child window inside the owner; here
            // each frame is drawn straight onto the owner control, through a copy, because Stream
            // disposes the frame once this call returns.
            Bitmap copy = new Bitmap(frame);
            owner.BeginInvoke((MethodInvoker)delegate
            {
                if (!owner.IsDisposed)
                {
                    using (Graphics g = owner.CreateGraphics())
                        g.DrawImage(copy, _window.Width > 0 ? _window : owner.ClientRectangle);
                }
                copy.Dispose();
            });
        }
    }

    /// <summary>
    /// The stand-in camera's capture filter; its one output pin carries the format.
    /// </summary>
    internal class CameraFilter : IBaseFilter
    {
        public readonly CameraPin Output;
        public int Width = 640;
        public int Height = 480;

        public CameraFilter()
        {
            Output = new CameraPin(this);
        }

        public Bitmap DrawFrame()
        {
            Bitmap frame = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(frame))
            {
                string file = Environment.GetEnvironmentVariable("DIRECTSHOW_STANDIN_IMAGE");
                if (!string.IsNullOrEmpty(file))
                {
                    using (Image image = Image.FromFile(file))
                        g.DrawImage(image, 0, 0, Width, Height);
                }
                else
                {
                    using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), Color.SteelBlue, Color.Wheat, 45f))
                        g.FillRectangle(brush, 0, 0, Width, Height);
                    using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(8, Height / 16)))
                        g.DrawString(DateTime.Now.ToString("HH:mm:ss.f"), font, Brushes.Black, 10, 10);
                }
            }
            return frame;
        }
    }

    internal class CameraPin : IPin, IAMStreamConfig
    {
        public readonly CameraFilter Camera;

        public CameraPin(CameraFilter camera)
        {
            Camera = camera;
        }

        public int GetFormat(out AMMediaType pmt)
        {
            pmt = MediaTypes.Rgb24(Camera.Width, Camera.Height);
            return 0;
        }

        /// <summary>
        /// Unlike a real capture pin, this takes any format without a check: only the width and the
        /// absolute height are read, and the camera keeps drawing RGB24.
        /// </summary>
        public int SetFormat(AMMediaType pmt)
        {
            VideoInfoHeader format = new VideoInfoHeader();
            Marshal.PtrToStructure(pmt.formatPtr, format);
            Camera.Width = format.BmiHeader.Width;
            Camera.Height = Math.Abs(format.BmiHeader.Height);
            return 0;
        }
    }

    /// <summary>
    /// Hands each frame to the callback as a bottom-up RGB24 DIB, the layout DirectShow delivers.
    /// </summary>
    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        internal readonly GrabberPin Input;
        internal readonly GrabberPin Output;
        internal CameraFilter Source;
        private ISampleGrabberCB _callback;

        public SampleGrabber()
        {
            Input = new GrabberPin(this);
            Output = new GrabberPin(this);
        }

        public int SetMediaType(AMMediaType pmt)
        {
            // The stand-in camera only ever delivers RGB24, the type the callers ask for.
            return 0;
        }

        public int GetConnectedMediaType(AMMediaType pmt)
        {
            if (Source == null)
                return VFW_E_NOT_CONNECTED;
            AMMediaType connected = MediaTypes.Rgb24(Source.Width, Source.Height);
            pmt.majorType = connected.majorType;
            pmt.subType = connected.subType;
            pmt.formatType = connected.formatType;
            pmt.formatSize = connected.formatSize;
            pmt.formatPtr = connected.formatPtr;
            return 0;
        }

        /// <summary>
        /// DirectShow calls SampleCB when WhichMethodToCallback is 0 and BufferCB when it is 1;
        /// this stub ignores the argument and always calls BufferCB.
        /// </summary>
        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            _callback = pCallback;
            return 0;
        }

        private const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);

        internal void Deliver(Bitmap frame, double sampleTime)
        {
            if (_callback == null)
                return;
            int stride = (frame.Width * 3 + 3) & ~3;
            int length = stride * frame.Height;
            byte[] dib = new byte[length];
            byte[] row = new byte[frame.Width * 4];
            // Read as 32-bit pixels (BGRA), which every GDI+ implementation locks the same way.
            BitmapData data = frame.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < frame.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                int offset = (frame.Height - 1 - y) * stride;
                for (int x = 0; x < frame.Width; x++)
                {
                    dib[offset + x * 3] = row[x * 4];
                    dib[offset + x * 3 + 1] = row[x * 4 + 1];
                    dib[offset + x * 3 + 2] = row[x * 4 + 2];
                }
            }
            frame.UnlockBits(data);

            IntPtr buffer = Marshal.AllocCoTaskMem(length);
            try
            {
                Marshal.Copy(dib, 0, buffer, length);
                _callback.BufferCB(sampleTime, buffer, length);
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }
    }

    internal class GrabberPin : IPin
    {
        public readonly SampleGrabber Grabber;

        public GrabberPin(SampleGrabber grabber)
        {
            Grabber = grabber;
        }
    }

    internal static class MediaTypes
    {
        public static AMMediaType Rgb24(int width, int height)
        {
            VideoInfoHeader format = new VideoInfoHeader();
            format.BmiHeader.Width = width;
            format.BmiHeader.Height = height;
            format.BmiHeader.BitCount = 24;
            AMMediaType mediaType = new AMMediaType { majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo };
            mediaType.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            Marshal.StructureToPtr(format, mediaType.formatPtr, false);
            return mediaType;
        }
    }
}
