/*
 * Event signature carrying CustomCommandCallBackEventArgs with the sender.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void CustomCommandCallBackHandler(object sender, CustomCommandCallBackEventArgs e);
}
