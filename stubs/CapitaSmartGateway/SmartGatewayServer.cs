// STAND-IN for the Capita SmartGateway web service (SOAP 1.1, namespace urn:CapitaSmartGateway),
// which can't be had here. Loopback only. It answers CardPayment, ReferenceCard and StatusCheck by
// passing each call on to the smart client named in the call (address and port) and wrapping the
// smart client's answer in the SOAP reply; a smart client that cannot be reached gives a SOAP fault.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;

namespace CapitaSmartGateway
{
    public class SmartGatewayServer : IDisposable
    {
        public const string Ns = "urn:CapitaSmartGateway";
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<string> Calls = new List<string>();

        public SmartGatewayServer(int port)
        {
            Port = port;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public int Port { get; private set; }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string reply;
            int status = 200;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(context.Request.InputStream);
                XmlElement call = (XmlElement)doc.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                Func<string, string> arg = name => call[name, Ns] == null ? "" : call[name, Ns].InnerText;
                lock (Calls) Calls.Add(call.LocalName + " " + arg("merchantReference") + " " + arg("amount"));
                string line;
                if (call.LocalName == "CardPayment")
                    line = string.Join(" ", "PAY", arg("merchantReference"), arg("amount"), arg("refund"), arg("cardholderNotPresent"), arg("accountId"));
                else if (call.LocalName == "ReferenceCard")
                    line = string.Join(" ", "TOKEN", arg("merchantReference"), arg("cardholderNotPresent"), arg("accountId"));
                else if (call.LocalName == "StatusCheck")
                    line = "STATUS";
                else
                    throw new InvalidOperationException("Unknown operation " + call.LocalName);
                var result = AskSmartClient(arg("smartClientAddress"), int.Parse(arg("smartClientPort")), line);
                StringBuilder fields = new StringBuilder();
                foreach (var pair in result)
                    fields.AppendFormat("<{0}>{1}</{0}>", pair.Key, SecurityElement.Escape(pair.Value));
                reply = string.Format("<{0}Response xmlns=\"{1}\"><{0}Result>{2}</{0}Result></{0}Response>", call.LocalName, Ns, fields);
            }
            catch (Exception ex)
            {
                status = 500;
                reply = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + reply + "</soap:Body></soap:Envelope>");
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>One line out, one JSON object back, on a fresh connection to the smart client.</summary>
        private static Dictionary<string, string> AskSmartClient(string address, int port, string line)
        {
            try
            {
                using (TcpClient client = new TcpClient(address, port))
                using (StreamReader reader = new StreamReader(client.GetStream()))
                using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
                {
                    writer.WriteLine(line);
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadLine());
                }
            }
            catch (SocketException ex)
            {
                throw new InvalidOperationException(string.Format("Smart client {0}:{1} is not reachable: {2}", address, port, ex.Message));
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
