namespace Torrador.Win.DeviceHandling.Gantner.Entities
{
    /// <summary>
    /// Outcome of a request as reported by the server in a response's RequestStatus.
    /// </summary>
    public class ResultInformationEntity
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
