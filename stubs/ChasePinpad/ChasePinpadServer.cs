// Stand-in for the Chase pinpad reached over TCP (the pinpad can't be had here). It listens on
// 127.0.0.1, reads the request frames the driver writes - the transaction code, then fields
// separated by 0x1C, each a three-digit tag and its value (001 amount in minor units, 010
// reference) - and keeps each one decoded. Like the pinpad it sends the heartbeat byte 0x11: at
// once for every frame received and then every HeartbeatMs while connected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ChaseStub
{
    public class ChasePinpadServer : IDisposable
    {
        public const byte Heartbeat = 0x11;
        public const byte FieldSeparator = 0x1C;

        private readonly int _requestedPort;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private int _heartbeats;

        public ChasePinpadServer(int port)
        {
            _requestedPort = port;
            HeartbeatMs = 15000;
            Frames = new List<Frame>();
        }

        public int Port { get; private set; }
        public int HeartbeatMs { get; set; }
        public List<Frame> Frames { get; private set; }
        public int HeartbeatsSent { get { return _heartbeats; } }
        public event Action<Frame> FrameReceived;

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _requestedPort);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(accept) { IsBackground = true, Name = "Chase stand-in" }.Start();
        }

        public void Dispose()
        {
            if (_listener != null) _listener.Stop();
            lock (_clients) foreach (TcpClient c in _clients) c.Close();
        }

        private void accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                new Thread(() => read(client)) { IsBackground = true }.Start();
                new Thread(() => { while (beat(client)) Thread.Sleep(HeartbeatMs); }) { IsBackground = true }.Start();
            }
        }

        private void read(TcpClient client)
        {
            byte[] buffer = new byte[4096];
            try
            {
                int n;
                while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    // The driver writes one request per write and no end marker, so each read is one frame.
                    Frame frame = Frame.Parse(buffer.Take(n).ToArray());
                    lock (Frames) Frames.Add(frame);
                    FrameReceived?.Invoke(frame);
                    beat(client);
                }
            }
            catch (Exception) { }
            lock (_clients) _clients.Remove(client);
            client.Close();
        }

        private bool beat(TcpClient client)
        {
            try
            {
                lock (client) client.GetStream().Write(new[] { Heartbeat }, 0, 1);
                Interlocked.Increment(ref _heartbeats);
                return true;
            }
            catch (Exception) { return false; }
        }

        public class Frame
        {
            public byte[] Raw { get; private set; }
            /// <summary>"00" sale, "03" refund.</summary>
            public string TransactionCode { get; private set; }
            /// <summary>Tag ("001", "010", ...) -> value.</summary>
            public Dictionary<string, string> Fields { get; private set; }
            public string Amount { get { return Fields.ContainsKey("001") ? Fields["001"] : null; } }
            public string Reference { get { return Fields.ContainsKey("010") ? Fields["010"] : null; } }

            public static Frame Parse(byte[] raw)
            {
                string[] parts = Encoding.ASCII.GetString(raw).Split((char)FieldSeparator);
                return new Frame
                {
                    Raw = raw,
                    TransactionCode = parts[0],
                    Fields = parts.Skip(1).Where(p => p.Length >= 3).GroupBy(p => p.Substring(0, 3)).ToDictionary(g => g.Key, g => g.First().Substring(3))
                };
            }

            public override string ToString()
            {
                return "code " + TransactionCode + string.Concat(Fields.Select(f => " " + f.Key + "=" + f.Value));
            }
        }
    }
}
