/*
 * Describes a photo-providing device. It uses the same DeviceName as the camera class but a driver
 * name of its own. RequestPhoto has an empty virtual body and ignores the requested size.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class PhotoSelector : Device, IProvidesPhotos
    {
        public virtual event PhotoReceivedHandler OnPhotoReceived;
        public virtual event PhotoCancelledHandler OnPhotoCancelled ;
        public virtual event PhotoErrorHandler OnPhotoError;

        public PhotoSelector()
        {
            DeviceName = "Camera";
            DeviceDriver = "PhotoSelector";
        }
        /// <summary>
        /// The display name is read from Strings.
        /// </summary>
        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_PHOTOSELECTOR;
        }

        public virtual void RequestPhoto(int width, int height)
        {
        }
    }
}
