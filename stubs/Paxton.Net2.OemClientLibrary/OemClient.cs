// STAND-IN for the Paxton Net2 OEM client library (Paxton.Net2.OemClientLibrary.dll), a vendor SDK that
// can't be had here. Only the members the Paxton plug-in calls. It talks to a Net2 server at host:port
// over one TCP connection with a line protocol (see stubs/Net2Server): requests are answered in order,
// and lines starting with EVENT are access events pushed by the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace Paxton.Net2.OemClientLibrary
{
    public interface IOperators { Dictionary<int, string> UsersDictionary(); }

    public interface IDoorView { string Name { get; } int Address { get; } }

    public interface IDoors { IEnumerable<IDoorView> DoorsList(); }

    public interface IEventView
    {
        int AcuStatus { get; } int Address { get; } int CardNumber { get; } string Details { get; } string DeviceName { get; }
        string EventDate { get; } DateTime EventDateTime { get; } string EventDescription { get; } int EventId { get; }
        string EventSubDescription { get; } int EventSubType { get; } object EventSubTypeEnumerated { get; } string EventTime { get; }
        int EventType { get; } string EventTypeDescription { get; } object EventTypeEnumerated { get; } int InputId { get; }
        int IoBoardId { get; } int LinkedEvent { get; } int OnLineInd { get; } int OutputId { get; } int SubAddress { get; }
        int UserId { get; } string Username { get; }
    }

    public class OemClient : IDisposable
    {
        public delegate void Net2AcuEventHandler(object sender, IEventView e);
        public event Net2AcuEventHandler Net2AccessEvent;

        private readonly TcpClient _client;
        private readonly StreamWriter _writer;
        private readonly BlockingCollection<string> _answers = new BlockingCollection<string>();

        public string LastErrorMessage { get; private set; }

        public OemClient(string host, int port)
        {
            try
            {
                _client = new TcpClient(host, port);
                _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
                StreamReader reader = new StreamReader(_client.GetStream());
                new Thread(() => Read(reader)) { IsBackground = true }.Start();
            }
            catch (SocketException e)
            {
                LastErrorMessage = "Net2 server not reachable: " + e.Message;
            }
        }

        private void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("EVENT "))
                    {
                        string[] f = line.Split(' ');
                        Net2AccessEvent?.Invoke(this, new EventView(int.Parse(f[1]), int.Parse(f[2]), int.Parse(f[3])));
                    }
                    else
                        _answers.Add(line);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            _answers.CompleteAdding();
        }

        private string Ask(string request)
        {
            _writer.WriteLine(request);
            string answer;
            if (!_answers.TryTake(out answer, 10000))
                throw new IOException("Net2 server did not answer " + request);
            return answer;
        }

        private static Dictionary<int, string> Pairs(string answer)
        {
            return answer.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => int.Parse(p[0]), p => p[1]);
        }

        public IOperators GetListOfOperators() { return new Operators(Pairs(Ask("OPERATORS"))); }

        /// <summary>null when the password is refused</summary>
        public object AuthenticateUser(int operatorId, string password)
        {
            string answer = Ask("AUTH " + operatorId + " " + password);
            return answer == "OK" ? (object)operatorId : null;
        }

        public bool MonitorAcu(int acuAddress) { return Ask("MONITOR " + acuAddress) == "OK"; }

        public bool OpenDoor(int acuAddress, int openTime) { return Ask("OPEN " + acuAddress + " " + openTime) == "OK"; }

        public IDoors ViewDoors()
        {
            return new Doors(Pairs(Ask("DOORS")).Select(p => (IDoorView)new DoorView(p.Value, p.Key)).ToList());
        }

        public void Dispose() { _client?.Close(); }

        private class Operators : IOperators
        {
            private readonly Dictionary<int, string> _users;
            public Operators(Dictionary<int, string> users) { _users = users; }
            public Dictionary<int, string> UsersDictionary() { return _users; }
        }

        private class Doors : IDoors
        {
            private readonly List<IDoorView> _doors;
            public Doors(List<IDoorView> doors) { _doors = doors; }
            public IEnumerable<IDoorView> DoorsList() { return _doors; }
        }

        private class DoorView : IDoorView
        {
            public DoorView(string name, int address) { Name = name; Address = address; }
            public string Name { get; }
            public int Address { get; }
        }

        private class EventView : IEventView
        {
            public EventView(int eventType, int address, int cardNumber)
            {
                EventType = eventType; Address = address; CardNumber = cardNumber; EventDateTime = DateTime.Now;
            }
            public int AcuStatus => 0; public int Address { get; } public int CardNumber { get; } public string Details => "";
            public string DeviceName => "ACU " + Address; public string EventDate => EventDateTime.ToShortDateString();
            public DateTime EventDateTime { get; } public string EventDescription => ""; public int EventId => 0;
            public string EventSubDescription => ""; public int EventSubType => 0; public object EventSubTypeEnumerated => 0;
            public string EventTime => EventDateTime.ToLongTimeString(); public int EventType { get; }
            public string EventTypeDescription => ""; public object EventTypeEnumerated => EventType; public int InputId => 0;
            public int IoBoardId => 0; public int LinkedEvent => 0; public int OnLineInd => 1; public int OutputId => 0;
            public int SubAddress => 0; public int UserId => 0; public string Username => "";
        }
    }
}
