using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Entities
{
    /// <summary>
    /// One terminal known to the GAT server. The property names are also the JSON field names of
    /// each entry in the GetDevices response.
    /// </summary>
    public class DeviceEntity
    {
        public string DeviceId { get; set; }
        public string RemoteLocation { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Read from JSON either by name ("GATAccess") or by number.
        /// </summary>
        public ManagedDeviceType DeviceType { get; set; }
        /// <summary>
        /// Free text reported by the server, for example "Started". Not stored in the config file.
        /// </summary>
        public string State { get; set; }
    }
}
