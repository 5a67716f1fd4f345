using System;
using System.Net.Sockets;
using System.Threading;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers.TcpIp
{
    /// <summary>
    /// TCP connection with its own reader thread. Received bytes are passed on as they arrive,
    /// without framing; DataReceived, Disconnected and Error are raised on the reader thread.
    /// </summary>
    public class TCP_Client
    {
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private Thread _readThread;
        /// <summary>
        /// Set by Disconnect, so that a connection closed on purpose does not raise Disconnected.
        /// </summary>
        private volatile bool _closing;
        private volatile bool _isConnected;
        private object _writeLock = new object();
        private object _stateLock = new object();

        #region Events

        public event Action<byte[]> DataReceived;
        public event EventHandler Disconnected;
        public event Action<string> Error;
        #endregion

        /// <summary>
        /// Milliseconds to wait for the connection to open.
        /// </summary>
        public int OpenTimeout { get; set; }

        /// <summary>
        /// Milliseconds the reader thread waits for data before it checks again whether it should stop.
        /// </summary>
        public int ReadTimeout { get; set; }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        /// <summary>
        /// Closes any open connection first. A failure is reported through Error and leaves
        /// IsConnected false.
        /// </summary>
        public void Open(string remoteLocation, int port)
        {
            Disconnect();

            TcpClient tcpClient = new TcpClient();
            try
            {
                IAsyncResult result = tcpClient.BeginConnect(remoteLocation, port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(OpenTimeout > 0 ? OpenTimeout : Timeout.Infinite))
                {
                    tcpClient.Close();
                    raiseError(string.Format("Timeout connecting to {0}:{1}", remoteLocation, port));
                    return;
                }
                tcpClient.EndConnect(result);
            }
            catch (Exception ex)
            {
                tcpClient.Close();
                raiseError(string.Format("Error connecting to {0}:{1}. {2}", remoteLocation, port, ex.Message));
                return;
            }

            lock (_stateLock)
            {
                _tcpClient = tcpClient;
                _stream = tcpClient.GetStream();
                _closing = false;
                _isConnected = true;
            }

            _readThread = new Thread(() => readLoop(tcpClient));
            _readThread.IsBackground = true;
            _readThread.Name = "GAT TCP reader";
            _readThread.Start();
        }

        public void Disconnect()
        {
            _closing = true;
            closeConnection();

            Thread readThread = _readThread;
            _readThread = null;
            if (readThread != null && readThread != Thread.CurrentThread)
                readThread.Join(ReadTimeout + 1000);
        }

        /// <summary>
        /// A failed write is reported through Error and closes the connection.
        /// </summary>
        public void Write(byte[] data)
        {
            TcpClient tcpClient = _tcpClient;
            try
            {
                lock (_writeLock)
                {
                    _stream.Write(data, 0, data.Length);
                    _stream.Flush();
                }
            }
            catch (Exception ex)
            {
                raiseError("Error sending data. " + ex.Message);
                connectionLost(tcpClient);
            }
        }

        private void readLoop(TcpClient tcpClient)
        {
            NetworkStream stream = tcpClient.GetStream();
            byte[] buffer = new byte[8192];
            try
            {
                // Stops when Disconnect is called or when Open has replaced this connection.
                while (!_closing && tcpClient == _tcpClient)
                {
                    // Poll returns true when data is waiting and also when the other side closed;
                    // Read then returns 0.
                    if (!tcpClient.Client.Poll((ReadTimeout > 0 ? ReadTimeout : 1000) * 1000, SelectMode.SelectRead))
                        continue;

                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                        break;

                    byte[] data = new byte[read];
                    Array.Copy(buffer, data, read);
                    if (DataReceived != null)
                        DataReceived(data);
                }
            }
            catch (Exception ex)
            {
                if (!_closing && tcpClient == _tcpClient)
                    raiseError("Error reading data. " + ex.Message);
            }

            connectionLost(tcpClient);
        }

        /// <summary>
        /// Closes the socket and raises Disconnected once, unless Disconnect was called or the
        /// connection has already been replaced by a newer one.
        /// </summary>
        private void connectionLost(TcpClient tcpClient)
        {
            bool wasConnected;
            lock (_stateLock)
            {
                if (tcpClient != _tcpClient)
                {
                    if (tcpClient != null)
                        tcpClient.Close();
                    return;
                }
                wasConnected = _isConnected;
                closeConnection();
            }
            if (wasConnected && !_closing && Disconnected != null)
                Disconnected(this, EventArgs.Empty);
        }

        private void closeConnection()
        {
            lock (_stateLock)
            {
                _isConnected = false;
                if (_tcpClient != null)
                    _tcpClient.Close();
            }
        }

        private void raiseError(string message)
        {
            if (Error != null)
                Error(message);
        }
    }
}
