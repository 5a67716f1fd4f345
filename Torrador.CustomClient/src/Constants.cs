namespace Torrador.CustomClient
{
    /// <summary>
    /// Values of the CommunicationMethod setting in App.config, and this program's name on the
    /// message bus. Any other CommunicationMethod means the file link.
    /// </summary>
    public static class Constants
    {
        public const string MessagingService = "MessagingService";
        public const string VcCom = "VCCOM";
        public const string Identifer = "CustomClient";
    }
}
