// Stands in for Spire.Pdf (e-iceblue's PDF library): loads the simple file the Spire.Doc stand-in saves (one line per
// paragraph, pictures inline as {{image:width:height:base64 png}}) and prints it through PrintDocument on the printer
// named by PrinterName, drawing it at actual size in points.
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using Spire.Pdf.Graphics;
using Spire.Pdf.Print;

namespace Spire.Pdf
{
    public class PdfDocument : IDisposable
    {
        private string[] _lines = new string[0];
        private PrintDocument _printDocument;

        public PdfPrintPageScaling PageScaling { get; set; }

        public PrintDocument PrintDocument
        {
            get
            {
                if (_printDocument == null)
                {
                    _printDocument = new PrintDocument();
                    _printDocument.PrintPage += (sender, e) => PdfCanvas.Draw(e.Graphics, _lines);
                }
                return _printDocument;
            }
        }

        public string PrinterName
        {
            get { return PrintDocument.PrinterSettings.PrinterName; }
            set { PrintDocument.PrinterSettings.PrinterName = value; }
        }

        public void LoadFromFile(string fileName)
        {
            _lines = File.ReadAllLines(fileName);
        }

        public void Close()
        {
            if (_printDocument != null)
                _printDocument.Dispose();
            _printDocument = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace Spire.Pdf.Print
{
    public enum PdfPrintPageScaling
    {
        ActualSize = 0
    }
}

namespace Spire.Pdf.Graphics
{
    /// <summary>
    /// Lays the document out from the top-left corner: text runs and pictures left to right,
    /// one paragraph per line, in points.
    /// </summary>
    public static class PdfCanvas
    {
        public static void Draw(System.Drawing.Graphics graphics, IEnumerable<string> lines)
        {
            graphics.PageUnit = System.Drawing.GraphicsUnit.Point;
            float y = 0;
            using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10))
            {
                foreach (string line in lines)
                {
                    float x = 0;
                    float lineHeight = font.GetHeight(graphics);
                    string[] parts = System.Text.RegularExpressions.Regex.Split(line, @"\{\{image:([\d.]+):([\d.]+):([A-Za-z0-9+/=]*)\}\}");
                    // Split keeps the captured groups: text, width, height, data, text, ...
                    for (int i = 0; i < parts.Length; i += 4)
                    {
                        graphics.DrawString(parts[i], font, System.Drawing.Brushes.Black, x, y);
                        x += graphics.MeasureString(parts[i], font).Width;
                        if (i + 3 < parts.Length)
                        {
                            float width = float.Parse(parts[i + 1], System.Globalization.CultureInfo.InvariantCulture);
                            float height = float.Parse(parts[i + 2], System.Globalization.CultureInfo.InvariantCulture);
                            using (MemoryStream png = new MemoryStream(Convert.FromBase64String(parts[i + 3])))
                            using (System.Drawing.Image image = System.Drawing.Image.FromStream(png))
                                graphics.DrawImage(image, x, y, width, height);
                            x += width;
                            lineHeight = Math.Max(lineHeight, height);
                        }
                    }
                    y += lineHeight;
                }
            }
        }
    }
}
