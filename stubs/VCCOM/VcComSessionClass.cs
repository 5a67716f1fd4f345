// STAND-IN for the VCCOM (VisionComms) COM server's session coclass, which is a Windows COM server
// that can't be had here. Sessions on this machine reach each other by name over loopback TCP:
// each session listens on 127.0.0.1 and publishes its name and port in a folder under the temp
// directory; SendToName delivers to the session of that name, which raises VcComReceive.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VCCOMLib
{
    public class VcComSessionClass : IDisposable
    {
        public event _IVcComSessionEvents_VcComReceiveEventHandler VcComReceive;

        private readonly TcpListener _listener;
        private readonly string _id = Guid.NewGuid().ToString("N");
        private string _name = "";

        public static string Directory
        {
            get { return Path.Combine(Path.GetTempPath(), "vccom"); }
        }

        public VcComSessionClass()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Thread t = new Thread(Listen) { IsBackground = true, Name = "VCCOM session" };
            t.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public string GetId() { return _id; }

        public string GetName() { return _name; }

        public void SetName(string newName)
        {
            System.IO.Directory.CreateDirectory(Directory);
            if (!string.IsNullOrEmpty(_name))
                File.Delete(Path.Combine(Directory, _name));
            _name = newName;
            File.WriteAllText(Path.Combine(Directory, _name), Port.ToString());
        }

        /// <summary>
        /// Delivers the message to the session registered under toName; a name nobody holds drops it.
        /// </summary>
        public void SendToName(string toName, string message)
        {
            string file = Path.Combine(Directory, toName);
            if (!File.Exists(file))
                return;
            int port = int.Parse(File.ReadAllText(file).Trim());
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    using (BinaryWriter w = new BinaryWriter(client.GetStream(), Encoding.UTF8))
                    {
                        w.Write(_name);
                        w.Write(_id);
                        w.Write(message);
                    }
                }
            }
            catch (SocketException)
            {
                // the named session has gone: VCCOM drops messages to absent names
            }
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                using (client)
                using (BinaryReader r = new BinaryReader(client.GetStream(), Encoding.UTF8))
                {
                    try
                    {
                        string fromName = r.ReadString(), fromId = r.ReadString(), message = r.ReadString();
                        VcComReceive?.Invoke(fromName, fromId, message);
                    }
                    catch (IOException) { }
                    // as with COM: a sink's exception goes back to the server that raised the event
                    catch (Exception) { }
                }
            }
        }

        public void Dispose()
        {
            string file = Path.Combine(Directory, _name);
            if (!string.IsNullOrEmpty(_name) && File.Exists(file) && File.ReadAllText(file).Trim() == Port.ToString())
                File.Delete(file);
            _listener.Stop();
        }
    }
}
