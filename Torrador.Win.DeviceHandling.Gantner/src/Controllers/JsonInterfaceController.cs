/*
 * Frames JSON text over a TCP connection and cuts incoming bytes back into JSON strings. Open
 * stores the start and end frame bytes and then connects. Send wraps a one-line UTF-8 copy of the
 * JSON in those bytes. Received chunks collect in a buffer that is split into frames,
 * gzip-decompressed when marked, and raised through DataReceived. Disconnects and errors from the
 * client are passed on as ClientDisconnected and ClientError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public class JsonInterfaceController
    {
        private TcpIp.TCP_Client _client;
        /// <summary>
        /// Bytes received but not yet consumed; a frame split over several reads waits here until
        /// its end byte arrives.
        /// </summary>
        private List<byte> _datagramReceived;

        public string ClientName { get; private set; }
        public byte EndOfFrame { get; private set; }
        public string Password { get; private set; }
        public byte StartOfFrame { get; private set; }

        #region Events 

        public event EventHandler ClientDisconnected;
        public event ErrorEventHandler ClientError;
        public event DataReceivedEventHandler DataReceived;
        public delegate void DataReceivedEventHandler(string json);
        public delegate void ErrorEventHandler(string message);
        #endregion

        public JsonInterfaceController()
        {
            _client = new TcpIp.TCP_Client
            {
                OpenTimeout = 5000,
                ReadTimeout = 1000
            };

            _client.DataReceived += Client_DataReceived;
            _client.Disconnected += Client_Disconnected;
            _client.Error += Client_Error;

            _datagramReceived = new List<byte>();
        }

        void Client_DataReceived(byte[] data)
        {
            ProcessReceivedData(data);
        }

        void Client_Disconnected(object Sender, EventArgs Args)
        {
            if (ClientDisconnected != null)
                ClientDisconnected(this, EventArgs.Empty);
        }

        void Client_Error(string message)
        {
            if (ClientError != null)
                ClientError(message);
        }

        public bool Close()
        {
            _client.Disconnect();
            // Success means the client is no longer connected after Disconnect.
            return !_client.IsConnected;
        }

        /// <summary>
        /// Reverses base64 and then gzip, and reads the result as UTF-8; null or empty input gives
        /// an empty string, and malformed base64 throws FormatException.
        /// </summary>
        private static string DecompressString(string inputString)
        {
            var decompressedString = string.Empty;
            if (!string.IsNullOrEmpty(inputString))
            {
                using (var decompressedStream = new MemoryStream())
                {
                    using (var inputStream = new MemoryStream(Convert.FromBase64String(inputString), false))
                    {
                        using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                        {
                            Utils.CopyTo(gZipStream, decompressedStream);
                        }
                    }

                    decompressedString = Encoding.UTF8.GetString(decompressedStream.ToArray());
                }
            }

            return decompressedString;
        }

        private byte[] GetCommandData(string request)
        {
            // Only the exact Environment.NewLine sequence is removed; indentation spaces stay.
            var removedLineBreaks = request.Replace(Environment.NewLine, string.Empty);

            // Example with start byte 0x02 and end byte 0x03: "{}" becomes the bytes 02 7B 7D 03.
            var frame = new List<byte> { StartOfFrame };
            frame.AddRange(Encoding.UTF8.GetBytes(removedLineBreaks));
            frame.Add(EndOfFrame);

            return frame.ToArray();
        }

        public bool Open(string remoteLocation, int port, byte startOfFrame, byte endOfFrame,
                         string password, string clientName)
        {
            // Frame bytes are stored before connecting, because incoming data is split on them as
            // soon as it arrives.
            StartOfFrame = startOfFrame;
            EndOfFrame = endOfFrame;
            Password = password;
            ClientName = clientName;

            _client.Open(remoteLocation, port);
            return _client.IsConnected;
        }


        private void ProcessReceivedData(byte[] receivedData)
        {
            try
            {
                _datagramReceived.AddRange(receivedData);
                // Example with start 0x02 and end 0x03: the buffer 02 61 62 63 03 02 78 gives
                // responseBeginning 1 and responseEnd 4, decodes "abc", and keeps 02 78; the loop
                // then stops because no end byte remains.
                while (_datagramReceived.Contains(EndOfFrame) && _datagramReceived.Contains(StartOfFrame)
                       || EndOfFrame == 0 && StartOfFrame == 0 && _datagramReceived.Count > 0)
                {
                    // The frame bytes are found among the bytes, so multi-byte UTF-8 text does not
                    // shift them, and only the frame between them is decoded.
                    var responseBeginning = StartOfFrame == 0 ? 0 : _datagramReceived.IndexOf(StartOfFrame) + 1;
                    var responseEnd = EndOfFrame == 0 ? _datagramReceived.Count : _datagramReceived.IndexOf(EndOfFrame, responseBeginning);

                    // If the end byte only appears before the start byte, IndexOf returns -1 and
                    // GetString throws; the catch below reports it as a ClientError.
                    var response = Encoding.UTF8.GetString(_datagramReceived.ToArray(), responseBeginning, responseEnd - responseBeginning);
                    // The seven-character marker is cut off, and the rest is decompressed before
                    // the length check.
                    if (response.StartsWith("*ziped*"))
                        response = DecompressString(response.Substring(7));

                    // Text of two characters or fewer, such as "{}", is dropped.
                    if (!string.IsNullOrEmpty(response) && response.Length > 2)
                        DataReceived?.Invoke(response);

                    // Bytes up to and including the end byte are consumed; with both frame bytes
                    // zero, responseEnd is the buffer length, so the whole buffer goes.
                    _datagramReceived = Utils.Skip(_datagramReceived, responseEnd + 1);
                }
            }
            catch (Exception e)
            {
                ClientError?.Invoke(string.Format("{0} Details:{1}", e.Message, e.StackTrace));
            }
        }

        public void Send(string json)
        {
            // When not connected, nothing is sent and nothing is reported.
            if (_client.IsConnected)
            {
                _client.Write(GetCommandData(json));
            }
        }

        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }
    }


}
