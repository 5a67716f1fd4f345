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
            // Unbuffered and apart: a shared buffered stream would write what it read back to the port.
            using (FileStream input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
            using (FileStream output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                Console.WriteLine("Pinpad on {0}", args[0]);
                pinpad.Run(new StreamReader(input), new StreamWriter(output));
            }
            return 0;
        }
    }
}
