/*
 * Base for notifications: its getters always return IsNotification true and IsResponse false,
 * whatever is assigned.
 */
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class NotificationBase : CommandBase
    {
        public override bool IsNotification
        {
            get { return true; }
        }

        public override bool IsResponse
        {
            get { return false; }
        }
    }
}
