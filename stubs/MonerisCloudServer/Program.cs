// Stand-in for the Moneris Cloud gateway: console host for MonerisCloudServer.
using System;
using System.Threading;

namespace MonerisCloudServer
{
    public static class Program
    {
        /// <summary>MonerisCloudServer.exe [port]   (default 8921); the GatewayUrl is http://127.0.0.1:port/. Prints each request.</summary>
        public static int Main(string[] args)
        {
            using (MonerisCloudServer server = new MonerisCloudServer(args.Length > 0 ? int.Parse(args[0]) : 8921))
            {
                server.Start();
                Console.WriteLine("Moneris Cloud stand-in listening on http://127.0.0.1:{0}/", server.Port);
                for (int shown = 0; ; Thread.Sleep(200))
                    lock (server.Requests)
                        for (; shown < server.Requests.Count; shown++)
                            Console.WriteLine("<- " + System.Text.RegularExpressions.Regex.Replace(server.Requests[shown], "\"apiToken\":\"[^\"]*\"", "\"apiToken\":\"****\""));
            }
        }
    }
}
