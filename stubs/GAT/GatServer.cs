// Stand-in for the GAT server (GAT.exe), which commands the door and locker hardware and cannot be
// had here. It listens on 127.0.0.1 only and speaks the same framed JSON: each message is UTF-8
// JSON between 0x02 and 0x03. It checks the login, keeps its device list in memory and answers
// from what it is sent; card requests and card notifications are sent when a caller asks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GatStub
{
    public class GatServer : IDisposable
    {
        private const byte StartOfFrame = 0x02;
        private const byte EndOfFrame = 0x03;

        private readonly int _requestedPort;
        private readonly string _password;
        private readonly object _lock = new object();
        private readonly List<Connection> _connections = new List<Connection>();
        /// <summary>Devices by id, each as the JSON object sent in the device list.</summary>
        private readonly Dictionary<string, JObject> _devices = new Dictionary<string, JObject>();
        private TcpListener _listener;

        /// <summary>Raised on a connection's thread for every message received, after it was answered.</summary>
        public event Action<JObject> CommandReceived;

        /// <param name="port">Port on 127.0.0.1; 0 picks a free one (see Port after Start).</param>
        /// <param name="password">The password a client must log in with.</param>
        public GatServer(int port, string password)
        {
            _requestedPort = port;
            _password = password;
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, _requestedPort);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(acceptLoop) { IsBackground = true, Name = "GAT stand-in accept" }.Start();
        }

        public void Stop()
        {
            if (_listener != null)
                _listener.Stop();
            lock (_lock)
            {
                foreach (Connection connection in _connections)
                    connection.Client.Close();
                _connections.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Client names of the connections that are logged in.</summary>
        public List<string> LoggedInClients
        {
            get { lock (_lock) return _connections.Where(c => c.LoggedIn).Select(c => c.ClientName).ToList(); }
        }

        /// <summary>A copy of the device list.</summary>
        public List<JObject> Devices
        {
            get { lock (_lock) return _devices.Values.Select(d => (JObject)d.DeepClone()).ToList(); }
        }

        /// <summary>
        /// Sends a card-identification request for a known device to every logged-in client, as the
        /// real server does when a card is held to a locker or gate. Returns the request's Id, which
        /// the client's FL_CardIdentificationResponse carries back as RequestId.
        /// </summary>
        public Guid SendCardIdentificationRequest(string deviceId, string cardNumber, bool lockerInUse, string antennaNumber)
        {
            checkDevice(deviceId);
            Guid id = Guid.NewGuid();
            // The card number, antenna and in-use flag come from the caller here, not from a card
            // held to a reader.
            JObject request = new JObject
            {
                ["Caption"] = "FL_CardIdentificationRequest",
                ["Id"] = id,
                ["IsNotification"] = false,
                ["IsResponse"] = false,
                ["UniqueDeviceId"] = deviceId,
                ["Parameters"] = new JObject
                {
                    ["CardUniqueNumber"] = cardNumber,
                    ["LockerInUse"] = lockerInUse,
                    ["AntennaNumber"] = antennaNumber
                }
            };
            sendToLoggedIn(request);
            return id;
        }

        /// <summary>Sends a card-detected notification for a known device to every logged-in client.</summary>
        public void SendCardDetectedNotification(string deviceId, string cardNumber)
        {
            checkDevice(deviceId);
            JObject notification = new JObject
            {
                ["Caption"] = "CR_CardDetectedNotification",
                ["Id"] = Guid.NewGuid(),
                ["IsNotification"] = true,
                ["IsResponse"] = false,
                ["UniqueDeviceId"] = deviceId,
                ["Parameters"] = new JObject { ["CardUniqueNumber"] = cardNumber }
            };
            sendToLoggedIn(notification);
        }

        private void checkDevice(string deviceId)
        {
            lock (_lock)
            {
                if (!_devices.ContainsKey(deviceId))
                    throw new ArgumentException("Unknown device " + deviceId);
            }
        }

        private void sendToLoggedIn(JObject message)
        {
            List<Connection> connections;
            lock (_lock)
                connections = _connections.Where(c => c.LoggedIn).ToList();
            foreach (Connection connection in connections)
                send(connection, message);
        }

        private void acceptLoop()
        {
            try
            {
                while (true)
                {
                    Connection connection = new Connection { Client = _listener.AcceptTcpClient() };
                    lock (_lock)
                        _connections.Add(connection);
                    new Thread(() => readLoop(connection)) { IsBackground = true, Name = "GAT stand-in connection" }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void readLoop(Connection connection)
        {
            List<byte> buffer = new List<byte>();
            byte[] chunk = new byte[8192];
            try
            {
                NetworkStream stream = connection.Client.GetStream();
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(read));
                    int end;
                    while ((end = buffer.IndexOf(EndOfFrame)) >= 0)
                    {
                        int start = buffer.LastIndexOf(StartOfFrame, end);
                        if (start >= 0)
                            handleFrame(connection, Encoding.UTF8.GetString(buffer.GetRange(start + 1, end - start - 1).ToArray()));
                        buffer.RemoveRange(0, end + 1);
                    }
                }
            }
            catch (Exception)
            {
                // Connection closed or broken.
            }
            lock (_lock)
                _connections.Remove(connection);
            connection.Client.Close();
        }

        private void handleFrame(Connection connection, string json)
        {
            JObject command;
            try
            {
                command = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException)
            {
                return;
            }
            if (command == null)
                return;

            JObject reply = answer(connection, command);
            if (reply != null)
                send(connection, reply);
            if (CommandReceived != null)
                CommandReceived(command);
        }

        /// <summary>Returns the response to send, or null for messages that are themselves responses.</summary>
        private JObject answer(Connection connection, JObject command)
        {
            string caption = (string)command["Caption"] ?? "";
            if ((bool?)command["IsResponse"] == true)
                return null;

            JObject parameters = command["Parameters"] as JObject ?? new JObject();
            string deviceId = (string)command["UniqueDeviceId"];

            if (caption == "AuthenticationRequestA")
            {
                connection.ClientName = (string)parameters["ClientName"];
                connection.Challenge = Guid.NewGuid().ToString("N");
                JObject challenge = response(connection, command, "AuthenticationResponseA", null);
                challenge["AuthenticationString"] = connection.Challenge;
                return challenge;
            }
            if (caption == "AuthenticationRequestB")
            {
                bool ok = connection.Challenge != null
                          && string.Equals((string)command["AuthenticationString"], hash(connection.Challenge + _password), StringComparison.OrdinalIgnoreCase);
                connection.Challenge = null;
                connection.LoggedIn = ok;
                return response(connection, command, "AuthenticationResponseB", ok ? null : "Wrong password");
            }

            string responseCaption = caption.EndsWith("Request") ? caption.Substring(0, caption.Length - "Request".Length) + "Response" : caption + "Response";
            if (!connection.LoggedIn)
                return response(connection, command, responseCaption, "Not logged in");

            lock (_lock)
            {
                switch (caption)
                {
                    case "DC_GetDevicesRequest":
                        JObject list = response(connection, command, responseCaption, null);
                        JObject devices = new JObject();
                        foreach (KeyValuePair<string, JObject> device in _devices)
                            devices[device.Key] = device.Value.DeepClone();
                        list["Parameters"] = devices;
                        return list;

                    case "DC_AddFunlineDeviceRequest":
                    case "DC_AddCardReaderDeviceRequest":
                        if (string.IsNullOrEmpty(deviceId))
                            return response(connection, command, responseCaption, "UniqueDeviceId missing");
                        if (_devices.ContainsKey(deviceId))
                            return deviceResponse(connection, command, responseCaption, deviceId, "Device already added");
                        _devices[deviceId] = new JObject
                        {
                            ["DeviceId"] = deviceId,
                            ["RemoteLocation"] = parameters["remoteLocation"],
                            ["Port"] = parameters["tcpPort"],
                            ["DeviceType"] = parameters["deviceType"],
                            ["State"] = "Stopped"
                        };
                        return deviceResponse(connection, command, responseCaption, deviceId, null);

                    case "DC_RemoveDeviceRequest":
                        if (deviceId == null || !_devices.Remove(deviceId))
                            return deviceResponse(connection, command, responseCaption, deviceId, "Unknown device");
                        return deviceResponse(connection, command, responseCaption, deviceId, null);

                    case "FL_StartRequest":
                    case "FL_StopRequest":
                        if (deviceId == null || !_devices.ContainsKey(deviceId))
                            return deviceResponse(connection, command, responseCaption, deviceId, "Unknown device");
                        // Start and stop only change the stored State here and contact no device,
                        // unlike the real server, which commands the door and locker hardware.
                        _devices[deviceId]["State"] = caption == "FL_StartRequest" ? "Started" : "Stopped";
                        return deviceResponse(connection, command, responseCaption, deviceId, null);

                    default:
                        return response(connection, command, responseCaption, "Unknown command " + caption);
                }
            }
        }

        private static JObject deviceResponse(Connection connection, JObject command, string caption, string deviceId, string error)
        {
            JObject result = response(connection, command, caption, error);
            result["Parameters"]["UniqueDeviceId"] = deviceId;
            return result;
        }

        /// <param name="error">Null for success, else the failure text put in RequestStatus.</param>
        private static JObject response(Connection connection, JObject command, string caption, string error)
        {
            return new JObject
            {
                ["Caption"] = caption,
                ["Id"] = Guid.NewGuid(),
                ["IsNotification"] = false,
                ["IsResponse"] = true,
                ["LoggedIn"] = connection.LoggedIn,
                ["RequestId"] = command["Id"],
                ["RequestStatus"] = new JObject { ["Success"] = error == null, ["Message"] = error ?? "" },
                ["Parameters"] = new JObject()
            };
        }

        private static string hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static void send(Connection connection, JObject message)
        {
            byte[] json = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            byte[] frame = new byte[json.Length + 2];
            frame[0] = StartOfFrame;
            json.CopyTo(frame, 1);
            frame[frame.Length - 1] = EndOfFrame;
            try
            {
                lock (connection)
                    connection.Client.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                // The read loop notices the broken connection and drops it.
            }
        }

        private class Connection
        {
            public TcpClient Client;
            public string ClientName;
            public string Challenge;
            public volatile bool LoggedIn;
        }
    }
}
