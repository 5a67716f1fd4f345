// Stand-in for the Global Payments UK pinpad: console host that keeps a Pinpad connected.
using System;
using System.Threading;

namespace GlobalPaymentsUKPinpad
{
    public static class Program
    {
        /// <summary>GlobalPaymentsUKPinpad.exe port   (the IpPort of the till's device); reconnects when dropped.</summary>
        public static int Main(string[] args)
        {
            int port = int.Parse(args[0]);
            while (true)
            {
                try
                {
                    using (Pinpad pinpad = new Pinpad(port))
                    {
                        Console.WriteLine("Pinpad connected to 127.0.0.1:{0}", port);
                        pinpad.Received = request => Console.WriteLine("<- " + request);
                        pinpad.Run();
                    }
                    Console.WriteLine("Disconnected");
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                Thread.Sleep(1000);
            }
        }
    }
}
