/*
 * Carries the device that took a photo and the System.Drawing Image it produced. The constructor
 * keeps the Image reference itself, not a copy, so disposing that image elsewhere also affects
 * every handler holding these arguments.
 */
using System.Drawing;
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class PhotoReceivedEventArgs : EventArgs
    {
        private Device m_Device;
        private Image m_Image;


        public PhotoReceivedEventArgs(Device device, Image image)
        {
            m_Device = device;
            m_Image = image;
        }


        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }

        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; }
        }
    }
}
