/*
 * Static relay for log entries: LogAction raises ActionOccured with a null sender, and does
 * nothing when no handler is attached.
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public static class LoggingController
    {
        public static event EventHandler<ActionOccuredArgs> ActionOccured;

        public static void LogAction(string name, object content, ActionType actionType)
        {
            if (ActionOccured != null)
                ActionOccured(null, new ActionOccuredArgs(name, content, actionType));
        }
    }
}
