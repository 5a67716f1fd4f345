// Stand-in for the Capita SmartGateway web service and smart client: console host for both.
using System;
using System.Threading;

namespace CapitaSmartGateway
{
    public static class Program
    {
        /// <summary>
        /// CapitaSmartGateway.exe [gatewayPort] [smartClientPort]   (defaults 8911 and 8912); the service
        /// is at http://127.0.0.1:gatewayPort/ and the smart client on 127.0.0.1:smartClientPort.
        /// Prints each gateway call and each receipt the smart client prints.
        /// </summary>
        public static int Main(string[] args)
        {
            using (SmartGatewayServer gateway = new SmartGatewayServer(args.Length > 0 ? int.Parse(args[0]) : 8911))
            using (SmartClient smartClient = new SmartClient(args.Length > 1 ? int.Parse(args[1]) : 8912))
            {
                gateway.Start();
                smartClient.Start();
                Console.WriteLine("SmartGateway stand-in on http://127.0.0.1:{0}/, smart client on 127.0.0.1:{1}", gateway.Port, smartClient.Port);
                int calls = 0, printed = 0;
                while (true)
                {
                    Thread.Sleep(200);
                    lock (gateway.Calls)
                        for (; calls < gateway.Calls.Count; calls++)
                            if (!gateway.Calls[calls].StartsWith("StatusCheck"))
                                Console.WriteLine("<- " + gateway.Calls[calls]);
                    lock (smartClient.Printed)
                        for (; printed < smartClient.Printed.Count; printed++)
                            Console.WriteLine("printed:\n" + smartClient.Printed[printed]);
                }
            }
        }
    }
}
