/*
 * Photo source: RequestPhoto takes a width and height, with separate events for received,
 * cancelled and failed photos.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IProvidesPhotos
    {
        event PhotoReceivedHandler OnPhotoReceived;
        event PhotoCancelledHandler OnPhotoCancelled;
        event PhotoErrorHandler OnPhotoError;

        void RequestPhoto(int width, int height);
    }
}
