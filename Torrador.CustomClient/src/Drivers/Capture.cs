/*
 * Builds a DirectShow graph in which a video input device's capture pin feeds a sample grabber set
 * to RGB24, and the grabber's output is rendered into a caller's control as a live preview. The
 * constructor does the whole setup and starts the graph; if any step fails, the partly built graph
 * is released and the error is rethrown. Click and BufferCB share m_WantOne, m_ipBuffer and
 * m_PictureReady. Click allocates the buffer and raises the flag, the grabber thread fills the
 * buffer on the next frame and signals, and then Click hands the buffer to the caller. Width,
 * Height and Stride describe that buffer for ToBitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using DirectShowLib;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// DirectShow still grabber: the camera's capture pin feeds a sample grabber whose output is
    /// rendered into hControl as the preview. Click copies the next frame (a bottom-up RGB24 DIB)
    /// into a buffer the caller frees with Marshal.FreeCoTaskMem.
    /// </summary>
    public class Capture : ISampleGrabberCB, IDisposable
    {
        private IFilterGraph2 m_FilterGraph;
        private ManualResetEvent m_PictureReady = new ManualResetEvent(false);
        private volatile bool m_WantOne;
        private IntPtr m_ipBuffer = IntPtr.Zero;
        private int m_bufferSize;
        private int m_videoWidth;
        private int m_videoHeight;
        private int m_stride;

        public Capture(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            // An index past the end, e.g. 2 with two devices (3 > 2), is refused before any graph
            // is built.
            if (iDeviceNum + 1 > capDevices.Length)
            {
                throw new Exception("No video capture devices found at that index!");
            }

            try
            {
                SetupGraph(capDevices[iDeviceNum], iWidth, iHeight, iBPP, hControl);
            }
            catch
            {
                // Dispose copes with a graph that was never created or only partly built, so
                // nothing is left running when the error is rethrown.
                Dispose();
                throw;
            }
        }

        public int Width { get { return m_videoWidth; } }
        public int Height { get { return m_videoHeight; } }
        public int Stride { get { return m_stride; } }

        /// <summary>
        /// Waits up to 9 seconds for the next frame.
        /// </summary>
        public IntPtr Click()
        {
            // The event is reset and the buffer allocated before m_WantOne is raised, so BufferCB
            // never sees the flag without a buffer to fill.
            m_PictureReady.Reset();
            // Example: 640x480 RGB24 has a stride of 1920, which gives 921600 bytes.
            m_bufferSize = Math.Abs(m_stride) * m_videoHeight;
            m_ipBuffer = Marshal.AllocCoTaskMem(m_bufferSize);
            m_WantOne = true;
            // On timeout the flag is dropped and the buffer is freed here, so the caller gets an
            // exception and has nothing to free.
            if (!m_PictureReady.WaitOne(9000, false))
            {
                m_WantOne = false;
                Marshal.FreeCoTaskMem(m_ipBuffer);
                m_ipBuffer = IntPtr.Zero;
                throw new Exception("Timeout waiting to get picture");
            }
            // Ownership passes to the caller, who frees the buffer with Marshal.FreeCoTaskMem; the
            // field is cleared so this object keeps no pointer to it.
            IntPtr picture = m_ipBuffer;
            m_ipBuffer = IntPtr.Zero;
            return picture;
        }

        /// <summary>
        /// Copies a buffer from Click into a new 24-bit bitmap, row by row. (A Bitmap wrapped
        /// straight round the buffer is read as 32-bit pixels by Mono's libgdiplus.)
        /// </summary>
        public static Bitmap ToBitmap(IntPtr buffer, int width, int height, int stride)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            // Only width * 3 bytes are copied per row, so the source's row padding is dropped; the
            // rows keep their buffer order and are not flipped here.
            byte[] row = new byte[width * 3];
            for (int y = 0; y < height; y++)
            {
                // Source rows step by the buffer's stride and destination rows by the bitmap's own
                // stride, and the two can differ.
                Marshal.Copy(buffer + y * stride, row, 0, row.Length);
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        public void Dispose()
        {
            CloseInterfaces();
            // The null check makes a second Dispose harmless.
            if (m_PictureReady != null)
            {
                m_PictureReady.Close();
                m_PictureReady = null;
            }
        }

        private void SetupGraph(DsDevice dev, int iWidth, int iHeight, short iBPP, Control hControl)
        {
            int hr;
            IBaseFilter capFilter;
            m_FilterGraph = (IFilterGraph2)new FilterGraph();

            hr = m_FilterGraph.AddSourceFilterForMoniker(dev.Mon, null, dev.Name, out capFilter);
            DsError.ThrowExceptionForHR(hr);

            IPin pCaptureOut = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0);
            // The format changes only if a size or bit depth was given; with all three at zero the
            // device keeps its default. It is set before the pin is connected.
            if (iHeight + iWidth + iBPP > 0)
            {
                SetConfigParms(pCaptureOut, iWidth, iHeight, iBPP);
            }

            ISampleGrabber sampGrabber = (ISampleGrabber)new SampleGrabber();
            IBaseFilter baseGrabFlt = (IBaseFilter)sampGrabber;
            ConfigureSampleGrabber(sampGrabber);

            hr = m_FilterGraph.AddFilter(baseGrabFlt, "Ds.NET Grabber");
            DsError.ThrowExceptionForHR(hr);
            // The graph may insert converters between the pin and the grabber to reach the RGB24
            // that the grabber accepts.
            hr = m_FilterGraph.Connect(pCaptureOut, DsFindPin.ByDirection(baseGrabFlt, PinDirection.Input, 0));
            DsError.ThrowExceptionForHR(hr);
            // The grabber passes the frames on to the default renderer, which is the preview.
            hr = m_FilterGraph.Render(DsFindPin.ByDirection(baseGrabFlt, PinDirection.Output, 0));
            DsError.ThrowExceptionForHR(hr);

            // The size can be read only after connection, since it comes from the grabber's
            // connected media type.
            SaveSizeInfo(sampGrabber);
            // The graph's IVideoWindow needs the renderer that Render added, so this comes after
            // Render.
            ConfigVideoWindow(hControl);

            hr = ((IMediaControl)m_FilterGraph).Run();
            DsError.ThrowExceptionForHR(hr);
        }

        private void SetConfigParms(IPin pStill, int iWidth, int iHeight, short iBPP)
        {
            AMMediaType media;
            IAMStreamConfig videoStreamConfig = (IAMStreamConfig)pStill;
            int hr = videoStreamConfig.GetFormat(out media);
            DsError.ThrowExceptionForHR(hr);
            try
            {
                VideoInfoHeader v = new VideoInfoHeader();
                Marshal.PtrToStructure(media.formatPtr, v);
                // Only positive arguments replace the device's current values; zero keeps the
                // device's value for that field.
                if (iWidth > 0)
                    v.BmiHeader.Width = iWidth;
                if (iHeight > 0)
                    v.BmiHeader.Height = iHeight;
                if (iBPP > 0)
                    v.BmiHeader.BitCount = iBPP;
                // The edited header is written back into the same format block before SetFormat,
                // and the finally frees that block whether or not the call succeeds.
                Marshal.StructureToPtr(v, media.formatPtr, false);
                hr = videoStreamConfig.SetFormat(media);
                DsError.ThrowExceptionForHR(hr);
            }
            finally
            {
                DsUtils.FreeAMMediaType(media);
            }
        }

        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            media.majorType = MediaType.Video;
            media.subType = MediaSubType.RGB24;
            media.formatType = FormatType.VideoInfo;
            int hr = sampGrabber.SetMediaType(media);
            DsError.ThrowExceptionForHR(hr);
            // Mode 1 makes the grabber call BufferCB with each frame's bytes; SampleCB is then not
            // used.
            hr = sampGrabber.SetCallback(this, 1);
            DsError.ThrowExceptionForHR(hr);
        }

        private void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            AMMediaType media = new AMMediaType();
            int hr = sampGrabber.GetConnectedMediaType(media);
            DsError.ThrowExceptionForHR(hr);
            // Only a VideoInfo header supplies the width, height and bit count that the stride is
            // built from.
            if (media.formatType != FormatType.VideoInfo || media.formatPtr == IntPtr.Zero)
            {
                throw new NotSupportedException("Unknown Grabber Media Format");
            }
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_videoWidth = videoInfoHeader.BmiHeader.Width;
            m_videoHeight = videoInfoHeader.BmiHeader.Height;
            // DIB rows are padded to a multiple of 4 bytes.
            m_stride = (m_videoWidth * videoInfoHeader.BmiHeader.BitCount + 31) / 32 * 4;
            DsUtils.FreeAMMediaType(media);
        }

        private void ConfigVideoWindow(Control hControl)
        {
            IVideoWindow ivw = (IVideoWindow)m_FilterGraph;
            int hr = ivw.put_Owner(hControl.Handle);
            DsError.ThrowExceptionForHR(hr);
            hr = ivw.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren | WindowStyle.ClipSiblings);
            DsError.ThrowExceptionForHR(hr);
            // The preview fills the control at the size it has at setup.
            hr = ivw.SetWindowPosition(0, 0, hControl.Width, hControl.Height);
            DsError.ThrowExceptionForHR(hr);
        }

        private void CloseInterfaces()
        {
            // The graph is stopped before it is released so no more frames stream through it.
            if (m_FilterGraph != null)
            {
                ((IMediaControl)m_FilterGraph).Stop();
                // The preview window must let go of its owner before the control goes away.
                ((IVideoWindow)m_FilterGraph).put_Owner(IntPtr.Zero);
                // Releases this object's reference to the graph; the field is then cleared so
                // CloseInterfaces can safely run again.
                if (Marshal.IsComObject(m_FilterGraph))
                    Marshal.ReleaseComObject(m_FilterGraph);
                m_FilterGraph = null;
            }
        }

        int ISampleGrabberCB.SampleCB(double SampleTime, IMediaSample pSample)
        {
            // In mode 1 this is not called; it returns 0 all the same.
            return 0;
        }

        /// <summary>
        /// Runs on the graph's streaming thread; only the frame Click asked for is kept.
        /// </summary>
        int ISampleGrabberCB.BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            // m_WantOne is volatile so the flag Click sets on its own thread is seen here; it is
            // cleared first so only one frame is taken per Click.
            if (m_WantOne)
            {
                m_WantOne = false;
                // At most m_bufferSize bytes are copied, so a frame larger than the buffer Click
                // allocated cannot overrun it.
                byte[] frame = new byte[Math.Min(BufferLen, m_bufferSize)];
                Marshal.Copy(pBuffer, frame, 0, frame.Length);
                Marshal.Copy(frame, 0, m_ipBuffer, frame.Length);
                // Wakes Click, which then returns the filled buffer.
                m_PictureReady.Set();
            }
            return 0;
        }
    }
}
