using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace Torrador.CustomClient.Drivers
{
    public class WebCam
    {
        private Capture _cam;
        private IntPtr m_ip = IntPtr.Zero;      // The pointer to the image

        public WebCam(int iDeviceNum, int iWidth, int iHeight, short iBPP, Control hControl)
        {         
            _cam = new Capture(iDeviceNum, iWidth, iHeight, iBPP, hControl);
        }

        public void Disconnect()
        {
            if (_cam != null)
            {
                _cam.Dispose();
                _cam = null;
            }
            // Frees the buffer from the last Snap, so a bitmap from that call must not be used
            // after this.
            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip); m_ip = IntPtr.Zero;
            }
        }

        public Bitmap Snap()
        {
            // If already got something, free it
            if (m_ip != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_ip); m_ip = IntPtr.Zero;
            }
            m_ip = _cam.Click();
            // The bitmap is a copy of the frame at m_ip; the buffer stays allocated until the next
            // Snap or Disconnect frees it.
            Bitmap b = Capture.ToBitmap(m_ip, _cam.Width, _cam.Height, _cam.Stride);
            // The frame arrives upside down, and this flip turns it upright.
            b.RotateFlip(RotateFlipType.Rotate180FlipX);
            return b;
        }
    }
}
