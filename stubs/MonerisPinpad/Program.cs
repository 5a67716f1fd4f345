// Stand-in for the Moneris serial pinpad: serves the far end of a pty pair.
using System;
using System.IO;
using System.Threading;

namespace MonerisPinpad
{
    public static class Program
    {
        /// <summary>
        /// MonerisPinpad.exe /path/to/pty   (the other end of the pair whose first end is the driver's COMPort)
        /// Console commands: lang English|French (the cardholder's language), card good|declined.
        /// </summary>
        public static int Main(string[] args)
        {
            Pinpad pinpad = new Pinpad();
            pinpad.Received = request => Console.WriteLine("<- " + request);
            new Thread(delegate ()
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] words = line.Split(' ');
                    if (words.Length == 2 && words[0] == "lang")
                        pinpad.Language = words[1];
                    else if (words.Length == 2 && words[0] == "card")
                        pinpad.CardDeclined = words[1] == "declined";
                    else
                        Console.WriteLine("lang English|French | card good|declined");
                }
            }) { IsBackground = true }.Start();
            using (FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite))
            {
                Console.WriteLine("Pinpad on {0}", args[0]);
                pinpad.Run(new StreamReader(port), new StreamWriter(port));
            }
            return 0;
        }
    }
}
