namespace Torrador.Win.DeviceHandling.Gantner.Enums
{
    /// <summary>
    /// The first three come from the server and the last two from this client.
    /// </summary>
    public enum CommandType
    {
        ServerRequest,  //server sends request, client responds.
        ServerResponse, //server sends response to a previous request from a client
        ServerNotification, //server sends notification independent from clients

        ClientRequest, //client sends request, server responds.
        ClientResponse, //client sends response to a precedent request from a server
    }
}
