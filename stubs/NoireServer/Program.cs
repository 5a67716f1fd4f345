// Stand-in for the Noire card terminal's HTTP interface: console host for NoireServer.
using System;
using System.Threading;

namespace NoireStub
{
    public static class Program
    {
        /// <summary>NoireServer.exe PORT LOGIN PASSWORD [TERMINALID]  (no terminal id: starts uninitialised); prints each request.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("NoireServer.exe PORT LOGIN PASSWORD [TERMINALID]");
                return 1;
            }
            using (NoireServer server = new NoireServer(int.Parse(args[0]), args[1], args[2]))
            {
                if (args.Length > 3) server.TerminalId = args[3];
                server.RequestReceived += r => Console.WriteLine("<- " + r);
                server.Start();
                Console.WriteLine("Noire stand-in listening on http://127.0.0.1:{0}/ (terminal {1})", server.Port, server.TerminalId ?? "not initialised");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
