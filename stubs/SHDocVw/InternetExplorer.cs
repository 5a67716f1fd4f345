// Stands in for SHDocVw ("Microsoft Internet Controls", the Internet Explorer automation interop): Navigate loads a
// local HTML file, ExecWB(OLECMDID_PRINT) prints the page's text on the default printer with a PrintDocument, and the
// DocumentComplete / PrintTemplateTeardown events are raised as Internet Explorer raises them.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public delegate void DWebBrowserEvents2_PrintTemplateTeardownEventHandler(object pDisp);

    public enum OLECMDID
    {
        OLECMDID_PRINT = 6
    }

    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DONTPROMPTUSER = 2
    }

    public class InternetExplorer
    {
        private string _text = "";
        private string _remaining;

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
        public event DWebBrowserEvents2_PrintTemplateTeardownEventHandler PrintTemplateTeardown;

        /// <summary>
        /// Reads the URL as a local file path and raises DocumentComplete before returning, whereas
        /// Internet Explorer loads asynchronously and raises it later; Flags, TargetFrameName,
        /// PostData and Headers are ignored.
        /// </summary>
        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Uri uri;
            string path = Uri.TryCreate(URL, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : URL;
            _text = HtmlToText(File.ReadAllText(path));
            object url = URL;
            if (DocumentComplete != null)
                DocumentComplete(this, ref url);
        }

        /// <summary>
        /// The execution option is ignored, so this never shows a print dialog, and commands other
        /// than print do nothing.
        /// </summary>
        public void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
        {
            if (cmdID != OLECMDID.OLECMDID_PRINT)
                return;
            using (PrintDocument document = new PrintDocument())
            {
                _remaining = _text;
                document.PrintPage += PrintPage;
                document.Print();
            }
            if (PrintTemplateTeardown != null)
                PrintTemplateTeardown(this);
        }

        public void Quit()
        {
            _text = "";
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 10))
            {
                int chars, lines;
                e.Graphics.MeasureString(_remaining, font, e.MarginBounds.Size, StringFormat.GenericDefault, out chars, out lines);
                e.Graphics.DrawString(_remaining, font, Brushes.Black, e.MarginBounds, StringFormat.GenericDefault);
                _remaining = _remaining.Substring(chars);
                e.HasMorePages = chars > 0 && _remaining.Length > 0;
            }
        }

        /// <summary>
        /// The page's visible text: scripts and styles dropped, block ends turned into line breaks.
        /// </summary>
        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t\r\f\v]+", " ");
            return Regex.Replace(text, @"\s*\n\s*", "\n").Trim();
        }
    }
}
