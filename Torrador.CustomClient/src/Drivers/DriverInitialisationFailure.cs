using System;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Raised when a device driver fails to initialise.
    /// </summary>
    public class DriverInitialisationFailure : Exception
    {
        /// <summary>
        /// Thrown with a message saying which driver failed to initialise.
        /// </summary>
        public DriverInitialisationFailure(string message) : base(message)
        {
        }
    }
}
