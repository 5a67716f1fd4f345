/*
 * Describes a camera device that supplies photos through IProvidesPhotos. It holds which video
 * device to use, the capture resolution and the colour depth. RequestPhoto has an empty virtual
 * body.
 */
using System;
using System.Drawing;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class DirectShow : Device, IProvidesPhotos
    {
        #region Private Member Variables
        private int m_VideoDeviceNumber;
        /// <summary>
        /// Size is a struct held in this field, so the width and height setters change it in place.
        /// The default is 640 by 480.
        /// </summary>
        private Size _resolution = new Size(640, 480);
        private short m_VideoBitsPerPixel;
        #endregion

        #region Constructor(s)
        public DirectShow()
        {
            DeviceName = "Camera";
            DeviceDriver = "DirectShow";
            // Sets the colour depth in the constructor rather than in a field initializer, so a
            // new instance starts at 24.
            m_VideoBitsPerPixel = 24;
        }
        #endregion

        #region Properties
        public int VideoDeviceNumber
        {
            get { return m_VideoDeviceNumber; }
            set { m_VideoDeviceNumber = value; }
        }

        public int ResolutionWidth
        {
            get { return _resolution.Width; }
            set { _resolution.Width = value; }
        }

        public int ResolutionHeight
        {
            get { return _resolution.Height; }
            set { _resolution.Height = value; }
        }

        public Int16 VideoBitsPerPixel
        {
            get { return m_VideoBitsPerPixel; }
            set { m_VideoBitsPerPixel = value; }
        }
        #endregion

        public virtual event PhotoReceivedHandler OnPhotoReceived;
        public virtual event PhotoCancelledHandler OnPhotoCancelled;
        public virtual event PhotoErrorHandler OnPhotoError;

        /// <summary>
        /// The width and height arguments are separate from the stored resolution, and the base
        /// body reads neither.
        /// </summary>
        public virtual void RequestPhoto(int width, int height)
        {
        }
    }
}
