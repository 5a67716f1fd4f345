using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    /// <summary>
    /// The service the pinpad connects to over the local network: a TCP listener on IpPort that takes one
    /// pinpad at a time. Every message either way is framed as a 2-byte big-endian length followed by that
    /// many bytes of UTF-8 text. Events are raised on the thread that started the host (the UI thread, which the
    /// tray's windows need), not on the socket threads. Every message is logged to the log file.
    /// </summary>
    public class GlobalPaymentsUKServiceHost
    {
        private static readonly Encoding TextEncoding = Encoding.UTF8;

        private readonly string _logFile;
        private readonly int _ipPort;
        private readonly object _sendLock = new object();
        private TcpListener _listener;
        private Socket _client;
        private string _clientAddress;
        private SynchronizationContext _context;

        public event HostListeningHandler HostListening;
        public event HostErrorHandler HostError;
        public event ClientConnectedHandler ClientConnected;
        public event ClientDisconnectedHandler ClientDisconnected;
        public event MessageRecievedHandler MessageRecieved;

        public GlobalPaymentsUKServiceHost(string logFile, int ipPort)
        {
            _logFile = logFile;
            _ipPort = ipPort;
        }

        /// <summary>
        /// Opens the port and waits for the pinpad; throws when the port cannot be opened.
        /// </summary>
        public void Start()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _listener = new TcpListener(IPAddress.Any, _ipPort);
            _listener.Start();
            StartListening();
        }

        /// <summary>
        /// Waits for the next pinpad connection (call again after a disconnect).
        /// </summary>
        public void StartListening()
        {
            _listener.BeginAcceptSocket(OnAccept, _listener);
            AddLog("Listening on port " + _ipPort);
            Raise(() => HostListening?.Invoke(this, new HostInfoEventArgs()));
        }

        public void Close()
        {
            TcpListener listener = _listener;
            Socket client = _client;
            _listener = null;
            _client = null;
            if (client != null)
                client.Close();
            if (listener != null)
                listener.Stop();
        }

        public bool IsClientConnected()
        {
            Socket client = _client;
            return client != null && client.Connected;
        }

        /// <summary>
        /// Throws when no pinpad is connected or the send fails.
        /// </summary>
        public void SendMessage(string message)
        {
            Socket client = _client;
            if (client == null)
                throw new InvalidOperationException("The pinpad is not connected.");
            byte[] body = TextEncoding.GetBytes(message);
            byte[] frame = new byte[body.Length + 2];
            frame[0] = (byte)(body.Length >> 8);
            frame[1] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 2, body.Length);
            lock (_sendLock)
            {
                client.Send(frame);
            }
            AddLog(">> " + message);
        }

        private void OnAccept(IAsyncResult ar)
        {
            var listener = (TcpListener)ar.AsyncState;
            Socket socket;
            try
            {
                socket = listener.EndAcceptSocket(ar);
            }
            catch (Exception ex)
            {
                if (_listener != null)
                    RaiseHostError(ex);
                return;
            }
            if (_listener == null)
            {
                socket.Close();
                return;
            }
            _clientAddress = socket.RemoteEndPoint.ToString();
            _client = socket;
            AddLog("Client connected " + _clientAddress);
            string address = _clientAddress;
            Raise(() => ClientConnected?.Invoke(this, new ClientConnectionEventArgs(address)));
            var packet = new GlobalPaymentsUKPacket();
            packet.thisSocket = socket;
            Receive(packet);
        }

        /// <summary>
        /// Asks for the rest of the header, then for the rest of the message body the header announced.
        /// </summary>
        private void Receive(GlobalPaymentsUKPacket packet)
        {
            int wanted = packet.FirstBlockRecieved ? packet.MessageSizeHeader : packet.HeaderBytesLength;
            try
            {
                packet.thisSocket.BeginReceive(packet.dataBuffer, packet.MessageLength, wanted - packet.MessageLength, SocketFlags.None, OnReceive, packet);
            }
            catch (Exception)
            {
                Disconnected(packet);
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            var packet = (GlobalPaymentsUKPacket)ar.AsyncState;
            int read;
            try
            {
                read = packet.thisSocket.EndReceive(ar);
            }
            catch (Exception)
            {
                read = 0;
            }
            if (read == 0)
            {
                Disconnected(packet);
                return;
            }

            packet.MessageLength += read;
            if (!packet.FirstBlockRecieved && packet.MessageLength == packet.HeaderBytesLength)
            {
                packet.MessageSizeHeader = (packet.dataBuffer[0] << 8) | packet.dataBuffer[1];
                packet.FirstBlockRecieved = packet.MessageSizeHeader > 0;
                packet.MessageLength = 0;
            }
            else if (packet.FirstBlockRecieved && packet.MessageLength == packet.MessageSizeHeader)
            {
                packet.szData = TextEncoding.GetString(packet.dataBuffer, 0, packet.MessageLength);
                packet.ResetBuffer();
                packet.FirstBlockRecieved = false;
                packet.MessageLength = 0;
                AddLog("<< " + packet.szData);
                string message = packet.szData;
                Raise(delegate
                {
                    try
                    {
                        MessageRecieved?.Invoke(this, new RawMessageEventArgs(message));
                    }
                    catch (Exception ex)
                    {
                        RaiseHostError(ex);
                    }
                });
            }
            Receive(packet);
        }

        /// <summary>
        /// Reports the loss of the pinpad unless the host itself closed it.
        /// </summary>
        private void Disconnected(GlobalPaymentsUKPacket packet)
        {
            packet.thisSocket.Close();
            if (_client != packet.thisSocket)
                return;
            _client = null;
            AddLog("Client disconnected " + _clientAddress);
            string address = _clientAddress;
            Raise(() => ClientDisconnected?.Invoke(this, new ClientConnectionEventArgs(address)));
        }

        private void RaiseHostError(Exception ex)
        {
            AddLog("Error " + ex.Message);
            Raise(() => HostError?.Invoke(this, new HostErrorEventArgs(ex)));
        }

        private void Raise(Action raise)
        {
            _context.Post(delegate { raise(); }, null);
        }

        private void AddLog(string message)
        {
            if (string.IsNullOrEmpty(_logFile))
                return;
            try
            {
                File.AppendAllText(_logFile, DateTime.Now.ToString() + ": " + message + Environment.NewLine);
            }
            catch
            {
            }
        }
    }
}
