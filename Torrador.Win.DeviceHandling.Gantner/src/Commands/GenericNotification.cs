/*
 * Notification that adds only a UniqueDeviceId to the base message fields.
 */
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public sealed class GenericNotification : NotificationBase
    {
        public string UniqueDeviceId { get; set; }
    }
}
