/*
 * Declares event callback types for receipts, client connections, raw messages sent and received,
 * and host state; each takes the sender and an event-args object.
 */
using Torrador.CustomClient.Drivers;
using System.Xml.XPath;
using System.Net.Sockets;


namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    #region Events
    /// <summary>
    /// Receipt Ready Event Handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void GlobalPaymentsUKReceiptReadyHandler(object sender, GlobalPaymentsUKReceiptReadyEventArgs e);
    #endregion

    /// <summary>
    /// Connect and disconnect share ClientConnectionEventArgs, as stopped and listening share
    /// HostInfoEventArgs, so one handler method can serve both events of a pair.
    /// </summary>
    public delegate void ClientConnectedHandler(object sender, ClientConnectionEventArgs args);
    public delegate void ClientDisconnectedHandler(object sender, ClientConnectionEventArgs args);
    public delegate void MessageRecievedHandler(object sender, RawMessageEventArgs args);
    public delegate void MessageSentHandler(object sender, RawMessageEventArgs args);
    public delegate void HostStoppedHandler(object sender, HostInfoEventArgs args);
    public delegate void HostErrorHandler(object sender, HostErrorEventArgs args);
    public delegate void HostListeningHandler(object sender, HostInfoEventArgs args);
}
