// Stand-in for the Global Payments XLink gateway: console host for XLinkServer.
using System;
using System.Threading;

namespace GlobalPaymentsXLink
{
    /// <summary>
    /// Hosts XLinkServer on the given port or 8901, printing new requests every 200 ms with
    /// XWEBAUTHKEY masked.
    /// </summary>
    public static class Program
    {
        /// <summary>GlobalPaymentsXLink.exe [port]   (default 8901); prints each request it answers.</summary>
        public static int Main(string[] args)
        {
            using (XLinkServer server = new XLinkServer(args.Length > 0 ? int.Parse(args[0]) : 8901))
            {
                server.Start();
                Console.WriteLine("XLink stand-in listening on http://127.0.0.1:{0}/", server.Port);
                int shown = 0;
                while (true)
                {
                    Thread.Sleep(200);
                    lock (server.Requests)
                        for (; shown < server.Requests.Count; shown++)
                            Console.WriteLine("<- " + System.Text.RegularExpressions.Regex.Replace(server.Requests[shown], "<XWEBAUTHKEY>.*?</XWEBAUTHKEY>", "<XWEBAUTHKEY>****</XWEBAUTHKEY>"));
                }
            }
        }
    }
}
