using System;
using System.Threading;
using System.Windows.Forms;
using SHDocVw;

namespace Torrador.CustomClient.Drivers
{
    public partial class DriverCardPrinter
    {
        /// <summary>
        /// Seconds allowed for Internet Explorer to load the card, and again to print it.
        /// </summary>
        private const int IETimeoutSeconds = 30;

        /// <summary>
        /// Mode 3: loads the filled card in a hidden Internet Explorer and prints it without a
        /// prompt. IE prints on the default printer, so WinDriver is made the default first.
        /// </summary>
        private void PrintUseIE(string htmlFile)
        {
            documentLoaded = false;
            documentPrinted = false;
            try
            {
                myPrinters.SetDefaultPrinter(WinDriver);
            }
            catch (DllNotFoundException)
            {
                // No winspool (not Windows): the default printer stays as it is.
            }

            InternetExplorer ie = new InternetExplorer();
            ie.DocumentComplete += ie_DocumentComplete;
            ie.PrintTemplateTeardown += ie_PrintTemplateTeardown;
            try
            {
                object empty = null;
                ie.Navigate(htmlFile, ref empty, ref empty, ref empty, ref empty);
                if (!WaitForIE(() => documentLoaded))
                {
                    throw new Exception("Internet Explorer did not load the card " + htmlFile);
                }
                ie.ExecWB(OLECMDID.OLECMDID_PRINT, OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, ref empty, ref empty);
                if (!WaitForIE(() => documentPrinted))
                {
                    throw new Exception("Internet Explorer did not print the card " + htmlFile);
                }
            }
            finally
            {
                ie.DocumentComplete -= ie_DocumentComplete;
                ie.PrintTemplateTeardown -= ie_PrintTemplateTeardown;
                ie.Quit();
            }
        }

        /// <summary>
        /// IE reports through events that need this thread's messages pumped.
        /// </summary>
        private static bool WaitForIE(Func<bool> done)
        {
            DateTime deadline = DateTime.Now.AddSeconds(IETimeoutSeconds);
            while (!done() && DateTime.Now < deadline)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }
    }
}
