/*
 * Contract for gate access plugins created by PaxtonBuilder: callers connect, choose gates to
 * monitor, open gates and receive card swipes through the event.
 */
using System;

namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    /// <summary>
    /// Passes the sender, unlike the payment handlers.
    /// </summary>
    public delegate void PaxtonCardSwippedHandler(Object sender, PaxtonCardSwippedEventArgs args);

    public interface IPaxton
    {
        event PaxtonCardSwippedHandler OnPaxtonCardSwipped;

        bool Connect(string host, int port, string userName, string password, string logFile);

        bool MonitorGate(int gateId);

        bool OpenGate(int gateId, int openTime);

        void CleanUp();

    }
}
