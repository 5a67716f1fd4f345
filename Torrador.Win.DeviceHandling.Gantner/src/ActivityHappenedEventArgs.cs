/*
 * Carries one JSON message text for the ActivityHappened event, and IsResponse tells sent commands
 * (false) from received notifications (true).
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class ActivityHappenedEventArgs : EventArgs
    {
        public string Activity { get; set; }
        public bool IsResponse { get; set; }
        
    }
}
