using System;
using System.Collections.Generic;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// A collection of device-request links. 
    /// </summary>
    public class DeviceRequestLinkCollection: List<DeviceRequestLink>
    {
        private object _lockMe = new object();
        /// <summary>
        /// Get the link for a particular device. If a link does not exist, one will be created.
        /// </summary>
        /// <param name="deviceId">The identifier of the device to obtain request information for</param>
        /// <returns>the request link for the specified device</returns>
        public DeviceRequestLink GetLink(string deviceId)
        {
            // GetLink and SetLastRequest share this lock, so two callers for one new device cannot
            // each add a link.
            lock(_lockMe)
            {
                DeviceRequestLink link = null;
                // Locate the link
                foreach (DeviceRequestLink item in this)
                {
                    // The first link found for the device wins, and device ids are compared by
                    // ordinal string equality.
                    if (item.DeviceId == deviceId)
                    {
                        link = item;
                        break;
                    }
                }
                // Create the link if one wasn't found
                if (link == null)
                {
                    link = new DeviceRequestLink();
                    link.DeviceId = deviceId;
                    link.RequestId = Guid.Empty;
                    // A new link starts with an empty request id and the smallest expiry, so it is
                    // already expired.
                    link.ExpiresAt = TimeSpan.MinValue;
                    Add(link);
                }
                return link;
            }
        }
        /// <summary>
        /// Get the link holding the last request the specified device was involved with.
        /// </summary>
        /// <param name="deviceId">The identifier of the device to obtain request information for</param>
        /// <returns>The request link for the specified device</returns>
        public DeviceRequestLink GetLastRequest(string deviceId) { return GetLink(deviceId); }

        /// <summary>
        /// Update a link with the identified request of a device and when that identifier expires
        /// </summary>
        /// <param name="deviceId">The device to update the last request information for</param>
        /// <param name="requestId">The request identifier</param>
        /// <param name="expiresAt">When the request will expire</param>
        public void SetLastRequest(string deviceId, Guid requestId, TimeSpan expiresAt)
        {
            // The lock covers only the lookup, so the two writes below happen outside it, and a
            // reader can see the new RequestId with the old ExpiresAt.
            DeviceRequestLink link = GetLink(deviceId);
            link.RequestId = requestId; link.ExpiresAt = expiresAt;
        }
    }
}
