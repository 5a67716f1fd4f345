// Stand-in for the Chase pinpad reached over TCP: console host for ChasePinpadServer.
using System;
using System.Threading;

namespace ChaseStub
{
    public static class Program
    {
        /// <summary>ChasePinpad.exe [port] [heartbeatMs]  (defaults 9000 and 15000); prints each frame received.</summary>
        public static int Main(string[] args)
        {
            using (ChasePinpadServer server = new ChasePinpadServer(args.Length > 0 ? int.Parse(args[0]) : 9000))
            {
                if (args.Length > 1) server.HeartbeatMs = int.Parse(args[1]);
                server.FrameReceived += f => Console.WriteLine("<- " + BitConverter.ToString(f.Raw) + "  (" + f + ")");
                server.Start();
                Console.WriteLine("Chase pinpad stand-in listening on 127.0.0.1:{0}, heartbeat every {1} ms", server.Port, server.HeartbeatMs);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
