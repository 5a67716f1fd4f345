// STAND-IN for the Global Payments UK pinpad (a network pinpad that connects to the till's service),
// which can't be had here. Loopback only. It connects to 127.0.0.1:port and reads the till's
// requests (2-byte big-endian length + text: EPOS no, amount in pence, ..., ten characters of private
// data). A report command (XBAL, ZBAL, BANKING, EOD, REPORT) is answered with a <Command> result and
// then a <Receipt> whose auxiliary receipt is the report, built from the command, the EPOS number
// and the commands run since the last Z balance or end of day; a "TICKET" request returns the last
// report again. Other private data is not understood and answered with a failed <Command>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;

namespace GlobalPaymentsUKPinpad
{
    public class Pinpad : IDisposable
    {
        private static readonly Dictionary<string, string> Reports = new Dictionary<string, string>
        {
            { "XBAL", "X BALANCE" }, { "ZBAL", "Z BALANCE" }, { "BANKING", "BANKING" }, { "EOD", "END OF DAY" }, { "REPORT", "REPORT" }
        };
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly List<string> _sinceReset = new List<string>();
        private string _lastReport = "";
        /// <summary>Called with each request read from the till.</summary>
        public Action<string> Received = delegate { };

        public Pinpad(int port)
        {
            _client = new TcpClient("127.0.0.1", port);
            _stream = _client.GetStream();
        }

        /// <summary>Answers requests until the till closes the connection.</summary>
        public void Run()
        {
            string request;
            while ((request = Read()) != null)
            {
                Received(request);
                string epos = request.Substring(0, 2);
                string command = request.Length >= 26 ? request.Substring(16, 10).TrimEnd('0') : "";
                string title;
                if (command == "TICKET")
                    Send(Receipt(_lastReport));
                else if (Reports.TryGetValue(command, out title))
                {
                    _sinceReset.Add(DateTime.Now.ToString("HH:mm:ss") + " " + title);
                    _lastReport = "EPOS " + epos + "  " + title + "\n" + DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "\n"
                        + string.Join("\n", _sinceReset) + "\n" + _sinceReset.Count + " COMMAND(S) SINCE LAST RESET";
                    if (command == "ZBAL" || command == "EOD")
                        _sinceReset.Clear();
                    Send("<Command><Result>Success</Result><Text>" + title + " COMPLETE</Text></Command>");
                    Send(Receipt(_lastReport));
                }
                else
                    Send("<Command><Result>Failed</Result><Text>NOT SUPPORTED: " + SecurityElement.Escape(command) + "</Text></Command>");
            }
        }

        private static string Receipt(string report)
        {
            return "<Receipt><MetaData /><AuxiliaryReceipt>" + SecurityElement.Escape(report) + "</AuxiliaryReceipt></Receipt>";
        }

        private string Read()
        {
            byte[] header = ReadExactly(2);
            return header == null ? null : Encoding.UTF8.GetString(ReadExactly((header[0] << 8) | header[1]) ?? new byte[0]);
        }

        private byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            for (int done = 0, read; done < count; done += read)
                if ((read = _stream.Read(data, done, count - done)) <= 0)
                    return null;
            return data;
        }

        public void Send(string message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message);
            _stream.Write(new[] { (byte)(body.Length >> 8), (byte)body.Length }, 0, 2);
            _stream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
