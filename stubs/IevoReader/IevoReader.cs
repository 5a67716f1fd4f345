// STAND-IN for an ievo fingerprint reader controller (two readers, one per gate direction), which
// can't be had here. Loopback only. The program connects to it as a TCP client; each finger that
// a reader identifies is sent to every connected client as one ASCII line "reader,userId", where
// reader is 1 or 2. A finger is presented with Identify (or "finger <reader> <userId>" typed on
// the console); the user id is what the reader was enrolled with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace IevoStub
{
    public class IevoReader : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <param name="port">Port on 127.0.0.1; 0 picks a free one (see Port).</param>
        public IevoReader(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "ievo stand-in accept" }.Start();
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public int ClientCount { get { lock (_clients) return _clients.Count; } }

        /// <summary>Reader 1 or 2 identified the finger of userId: tells every connected client.</summary>
        public void Identify(int reader, string userId)
        {
            if (reader != 1 && reader != 2)
                throw new ArgumentException("reader must be 1 or 2");
            byte[] line = Encoding.ASCII.GetBytes(reader + "," + userId + "\r\n");
            lock (_clients)
                foreach (TcpClient client in _clients.ToArray())
                {
                    try { client.GetStream().Write(line, 0, line.Length); }
                    catch (IOException) { client.Close(); _clients.Remove(client); }
                }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
                _clients.ForEach(c => c.Close());
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    Console.WriteLine("client connected");
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>IevoReader.exe port   Console: finger READER USERID</summary>
        public static void Main(string[] args)
        {
            IevoReader reader = new IevoReader(int.Parse(args[0]));
            Console.WriteLine("ievo stand-in listening on 127.0.0.1:" + reader.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int number;
                if (f.Length == 3 && f[0] == "finger" && int.TryParse(f[1], out number) && (number == 1 || number == 2))
                    reader.Identify(number, f[2]);
                else if (f.Length > 0)
                    Console.WriteLine("finger 1|2 USERID");
            }
            // No console input (started in the background): serve until killed.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
