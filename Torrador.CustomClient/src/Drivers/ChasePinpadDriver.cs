/*
 * Defines how received frames are classified, and a minimal client contract for connecting and
 * sending a payment request as a string.
 */
using Torrador.CustomClient.Drivers;
using System.Net.Sockets;
using System.Management;
using System.ServiceProcess;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// No explicit values, so E_NONE is 0 and the default.
    /// </summary>
    internal enum ChasePinpadMessageType
    {
        E_NONE,
        E_ERRORFRAME,
        E_FRAGMENT,
        E_CORRECTFRAME,
        E_HEARTBEAT,
        E_NACK,
        E_ACK,
        E_TO_ACK,
        E_RETRY_RESP_TO,
        E_HB_ABSCENCE,
        E_NO_ACK
    };

    public interface IChasePinpadClient
    {
        void Connect();
        void SendPaymentRequest(string data);
    }
}
