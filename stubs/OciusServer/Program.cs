// Stand-in for the Ocius payment service: console host for OciusServer.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace OciusStub
{
    public static class Program
    {
        private const string Usage = "OciusServer.exe [txnPort] [statusPort] [user:pin ...] [manager=PIN]   (ports default 25000 25001)";
        private const string Commands = "prompts cashback,signature,referral,receipt|none | limit AMOUNT | hold on|off | present | cancel | card NUMBER SCHEME EXPIRY | state | quit";

        public static int Main(string[] args)
        {
            int txnPort = args.Length > 0 ? int.Parse(args[0]) : 25000;
            int statusPort = args.Length > 1 ? int.Parse(args[1]) : 25001;
            using (OciusServer server = new OciusServer(txnPort, statusPort))
            {
                foreach (string arg in args.Skip(2))
                {
                    if (arg.StartsWith("manager="))
                        server.ManagerPin = arg.Substring(8);
                    else if (arg.Contains(":"))
                        server.Users[arg.Substring(0, arg.IndexOf(':'))] = arg.Substring(arg.IndexOf(':') + 1);
                    else
                    {
                        Console.WriteLine(Usage);
                        return 1;
                    }
                }
                server.RequestReceived += l => Console.WriteLine("<- " + mask(l));
                server.RecordSent += l => Console.WriteLine("-> " + l);
                server.StatusLineSent += l => Console.WriteLine("=> " + l);
                server.Start();
                Console.WriteLine("Ocius stand-in: transactions on 127.0.0.1:{0}, status on 127.0.0.1:{1}, users {2}", server.TxnPort, server.StatusPort, string.Join(" ", server.Users.Keys));

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (w.Length == 0) continue;
                    try
                    {
                        if (w[0] == "prompts" && w.Length == 2)
                        {
                            server.Prompts.Clear();
                            if (w[1] != "none")
                                foreach (string p in w[1].Split(',')) server.Prompts.Add(p);
                        }
                        else if (w[0] == "limit" && w.Length == 2) server.CardLimit = decimal.Parse(w[1], CultureInfo.InvariantCulture);
                        else if (w[0] == "hold" && w.Length == 2) server.HoldCard = w[1] == "on";
                        else if (w[0] == "present") server.PresentCard();
                        else if (w[0] == "cancel") server.CancelOnTerminal();
                        else if (w[0] == "card" && w.Length == 4) { server.CardNumber = w[1]; server.CardScheme = w[2]; server.CardExpiry = w[3]; }
                        else if (w[0] == "quit") return 0;
                        else if (w[0] != "state") Console.WriteLine(Commands);
                        Console.WriteLine("user={0} prompts={1} limit={2} hold={3} card={4} {5} {6}", server.LoggedInUser ?? "(none)",
                            string.Join(",", server.Prompts), server.CardLimit, server.HoldCard, server.CardNumber, server.CardScheme, server.CardExpiry);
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

        private static string mask(string line)
        {
            string[] f = line.Split(',');
            if (f[0] == "L2" && f.Length > 2) f[2] = "****";
            string masked = string.Join(",", f);
            int pin = masked.IndexOf("MGRPIN=");
            return pin < 0 ? masked : masked.Substring(0, pin + 7) + "****";
        }
    }
}
