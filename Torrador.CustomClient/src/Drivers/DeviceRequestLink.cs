using System;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// A class to hold the identifier used to determine the request for a particular
    /// device and how long the identifier is valid for. 
    /// </summary>
    public class DeviceRequestLink
    {
        /// <summary>
        /// The identifier of the device
        /// </summary>
        public string DeviceId { get; set; }
        /// <summary>
        /// The unique identifier of the request most recently received from the device identified in this link.
        /// </summary>
        public Guid RequestId { get; set; }
        /// <summary>
        /// When this link is due to expire
        /// </summary>
        public TimeSpan ExpiresAt { get; set; }
    }
}
