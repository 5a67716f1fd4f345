// Stand-in for the GAT server (GAT.exe): console host for GatServer.
using System;
using System.Threading;

namespace GatStub
{
    public static class Program
    {
        /// <summary>
        /// GatServer.exe [port] [password]   (defaults 8238 and GAT, the client's defaults)
        /// Console commands: card DEVICE CARDNO [ANTENNA] [inuse] | detect DEVICE CARDNO | devices | quit
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8238;
            string password = args.Length > 1 ? args[1] : "GAT";

            using (GatServer server = new GatServer(port, password))
            {
                server.CommandReceived += command => Console.WriteLine("<- " + command.ToString(Newtonsoft.Json.Formatting.None));
                server.Start();
                Console.WriteLine("GAT stand-in listening on 127.0.0.1:{0}", server.Port);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        if (words.Length >= 3 && words[0] == "card")
                            Console.WriteLine("-> request " + server.SendCardIdentificationRequest(words[1], words[2],
                                words.Length > 4 && words[4] == "inuse", words.Length > 3 ? words[3] : "1"));
                        else if (words.Length >= 3 && words[0] == "detect")
                            server.SendCardDetectedNotification(words[1], words[2]);
                        else if (words.Length == 1 && words[0] == "devices")
                            server.Devices.ForEach(d => Console.WriteLine(d.ToString(Newtonsoft.Json.Formatting.None)));
                        else if (words.Length == 1 && words[0] == "quit")
                            return 0;
                        else if (words.Length > 0)
                            Console.WriteLine("card DEVICE CARDNO [ANTENNA] [inuse] | detect DEVICE CARDNO | devices | quit");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                // No console input (started in the background): serve until killed.
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
