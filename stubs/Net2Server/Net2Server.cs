// STAND-IN for a Paxton Net2 server (the access-control server that commands door controllers), which
// can't be had here. Loopback only. It holds operators, passwords and doors given to it, answers the
// line protocol of the OemClient stand-in, records the doors it was asked to open and monitor, and
// pushes an access event to every client monitoring that door's controller when PresentCard is
// called (or "card <address> <number>" is typed on its console).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Net2Server
{
    public class Net2Server
    {
        public const int AccessDeniedInvalidCard = 23;

        private readonly TcpListener _listener;
        /// <summary>Each connection with the controller addresses it monitors.</summary>
        private readonly Dictionary<StreamWriter, HashSet<int>> _clients = new Dictionary<StreamWriter, HashSet<int>>();
        public Dictionary<int, string> Operators = new Dictionary<int, string>();
        public Dictionary<int, string> Passwords = new Dictionary<int, string>();
        public Dictionary<int, string> Doors = new Dictionary<int, string>();
        public List<string> Opened = new List<string>();
        public List<int> Monitored = new List<int>();

        public Net2Server(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient c = _listener.AcceptTcpClient();
                        new Thread(() => Serve(c)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { _listener.Stop(); }

        public void PresentCard(int address, int cardNumber, int eventType = AccessDeniedInvalidCard)
        {
            lock (_clients)
                foreach (var c in _clients.Where(c => c.Value.Contains(address)))
                    c.Key.WriteLine("EVENT " + eventType + " " + address + " " + cardNumber);
        }

        private void Serve(TcpClient client)
        {
            StreamWriter w = new StreamWriter(client.GetStream()) { AutoFlush = true };
            HashSet<int> monitored = new HashSet<int>();
            lock (_clients) _clients.Add(w, monitored);
            try
            {
                StreamReader r = new StreamReader(client.GetStream());
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    string answer = Answer(line.Split(new[] { ' ' }, 3), monitored);
                    lock (_clients) w.WriteLine(answer);
                }
            }
            catch (IOException) { }
            lock (_clients) _clients.Remove(w);
        }

        private string Answer(string[] f, HashSet<int> monitored)
        {
            switch (f[0])
            {
                case "OPERATORS": return string.Join(";", Operators.Select(o => o.Key + "=" + o.Value));
                case "DOORS": return string.Join(";", Doors.Select(d => d.Key + "=" + d.Value));
                case "AUTH":
                    string password;
                    return Passwords.TryGetValue(int.Parse(f[1]), out password) && password == (f.Length > 2 ? f[2] : "") ? "OK" : "FAIL";
                case "MONITOR":
                    if (!Doors.ContainsKey(int.Parse(f[1]))) return "FAIL";
                    lock (Monitored) Monitored.Add(int.Parse(f[1]));
                    lock (_clients) monitored.Add(int.Parse(f[1]));
                    return "OK";
                case "OPEN":
                    if (!Doors.ContainsKey(int.Parse(f[1]))) return "FAIL";
                    lock (Opened) Opened.Add(f[1] + " " + f[2]);
                    Console.WriteLine("door " + f[1] + " opened for " + f[2]);
                    return "OK";
                default: return "ERROR";
            }
        }

        /// <summary>Net2Server port operator:password door=address ...</summary>
        public static void Main(string[] args)
        {
            Net2Server server = new Net2Server(int.Parse(args[0]));
            string[] op = args[1].Split(':');
            server.Operators[1] = op[0];
            server.Passwords[1] = op[1];
            foreach (string d in args.Skip(2))
                server.Doors[int.Parse(d.Split('=')[1])] = d.Split('=')[0];
            server.Start();
            Console.WriteLine("Net2 stand-in listening on 127.0.0.1:" + server.Port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] f = line.Split(' ');
                if (f[0] == "card" && f.Length == 3)
                    server.PresentCard(int.Parse(f[1]), int.Parse(f[2]));
            }
            // No console input (started in the background): serve until killed.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
