/*
 * Carries the progress message of each timed post-initialization step in GantnerClient.
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class InitializationStepEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
