// Stands in for DirectShowLib (the .NET wrapper of Windows DirectShow) together with the DirectShow runtime behind it:
// one stand-in camera whose capture pin yields RGB24 frames at the size set through IAMStreamConfig. A frame is the
// image file named by the DIRECTSHOW_STANDIN_IMAGE environment variable scaled to that size, or else a drawn gradient
// with the time on it. Only the members the client's Capture class calls exist.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    /// <summary>
    /// A video input device. Mon is the moniker AddSourceFilterForMoniker binds to.
    /// </summary>
    public class DsDevice
    {
        public object Mon { get; private set; }
        public string Name { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            if (filterCategory != FilterCategory.VideoInputDevice)
                return new DsDevice[0];
            // DirectShowLib lists the system's devices, each with a COM moniker in Mon; here the
            // video input category always gives this one device, and its Mon is the capture filter
            // itself.
            return new[] { new DsDevice { Name = "Stand-in Camera", Mon = new CameraFilter() } };
        }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
        }
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
            mediaType.formatPtr = IntPtr.Zero;
            mediaType.formatSize = 0;
        }
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter filter, Guid category, int index)
        {
            CameraFilter camera = filter as CameraFilter;
            return camera != null && category == PinCategory.Capture && index == 0 ? camera.Output : null;
        }

        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            SampleGrabber grabber = filter as SampleGrabber;
            if (grabber == null || index != 0)
                return null;
            return direction == PinDirection.Input ? grabber.Input : grabber.Output;
        }
    }

    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class BitmapInfoHeader
    {
        public int Width;
        public int Height;
        public short BitCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
    }

    public interface IPin { }

    public interface IBaseFilter { }

    public interface IMediaSample { }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(object pMoniker, object pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
        int AddFilter(IBaseFilter pFilter, string pName);
        int Connect(IPin ppinOut, IPin ppinIn);
        int Render(IPin ppinOut);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
    }

    public interface IVideoWindow
    {
        int put_Owner(IntPtr owner);
        int put_WindowStyle(WindowStyle windowStyle);
        int SetWindowPosition(int left, int top, int width, int height);
    }

    public interface IAMStreamConfig
    {
        int GetFormat(out AMMediaType pmt);
        int SetFormat(AMMediaType pmt);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pmt);
        int GetConnectedMediaType(AMMediaType pmt);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }
}
