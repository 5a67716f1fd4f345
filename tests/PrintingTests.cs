/*
 * Checks the printer drivers through the program. Start loads a devices XML, optionally
 * initialises each driver and builds CustomClientProgram, and Receive hands it a one-parameter
 * message as its link would. Tests that print to the PDF queue take a snapshot with Pdfs before
 * sending, then call NewPdfTexts, which waits for CUPS to empty its queue and extracts the text of
 * each new file. Raw receipt tests skip initialisation, put a recording lp first on PATH with
 * RecordingSpooler and read the exact bytes back with Spooled. Dispose restores PATH and clears
 * the program and its invoker after each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// Receipt, receipt-image, card and sticky-label printing through the program: devices are loaded from a devices
    /// XML and requests go to CustomClientProgram. Print jobs go to the CUPS PDF printer "PDF" (cups-pdf writes one
    /// PDF per job in the Out folder of /etc/cups/cups-pdf.conf). The raw receipt path reaches CUPS through the
    /// winspool stand-in, which hands each document to `lp`; the rules on the printer codes put a recording `lp`
    /// first on PATH instead, so they need no printer.
    /// </summary>
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// PATH is captured when the test object is built, so Dispose can undo RecordingSpooler's
        /// change.
        /// </summary>
        private readonly string _path = Environment.GetEnvironmentVariable("PATH");
        /// <summary>
        /// Set by Start; it stays null when a test never calls Start, which Dispose allows for.
        /// </summary>
        private Control _invoker;
        private CustomClientProgram _program;

        [Fact]
        public void PrintReceipt_WindowsDriverRawAndTest_PrintOnThePdfPrinter()
        {
            // Device 1 prints through the Windows driver and device 2 sends raw codes; both target
            // the PDF queue.
            DeviceCollection devices = Start(Receipt(1, "PDF", "<UseWindowsDriver>True</UseWindowsDriver>")
                + Receipt(2, "PDF", "<NewLineCode>13,10</NewLineCode><ReceiptCutCode>29,86,1</ReceiptCutCode>"));
            // PDFs already present are excluded later, so output left by earlier jobs is not
            // counted.
            string[] before = Pdfs();

            // With the Windows driver the tags are printed as plain text, not turned into codes.
            Receive(1, "PRINTRECEIPT", "RECEIPTTEXT", "Receipt 4711 <WeightBold>as is</WeightBold>");
            // "\\n" is a literal backslash and n, which the raw path turns into the configured
            // newline code.
            Receive(2, "PRINTRECEIPT", "RECEIPTTEXT", "Raw\\nreceipt");
            ((IDriverTestable)devices.GetDeviceById(1)).DeviceTest();

            // Two receipts and the device test give three new PDFs.
            List<string> texts = NewPdfTexts(before, 3);
            Assert.Contains(texts, t => t.Contains("Receipt 4711 <WeightBold>as is</WeightBold>"));
            Assert.Contains(texts, t => t.Contains("Custom Client receipt printer test"));
        }

        [Fact]
        public void PrintReceiptImage_AndTest_PrintOnThePdfPrinter()
        {
            DeviceCollection devices = Start("<ReceiptImagePrinter Id='3' Driver='ReceiptImagePrinter'><WinRDriver>PDF</WinRDriver></ReceiptImagePrinter>");
            string[] before = Pdfs();
            using (Bitmap image = new Bitmap(200, 40))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.FillRectangle(Brushes.Black, 10, 10, 180, 20);
                image.Save(png, ImageFormat.Png);
                // The PNG goes to the driver base64 encoded, as the RECEIPTIMAGEDATA parameter.
                Receive(3, "PRINTRECEIPTIMAGE", "RECEIPTIMAGEDATA", Convert.ToBase64String(png.ToArray()));
            }
            ((IDriverTestable)devices.GetDeviceById(3)).DeviceTest();

            // Two new PDFs: the image receipt and the device test's page.
            Assert.Contains(NewPdfTexts(before, 2), t => t.Contains("Testing Receipt Image Printer"));
        }

        [Fact]
        public void PrintCard_InternetExplorerAndWordModes_AndTest_PrintTheFilledCard()
        {
            // This template is filled by replacing the Member_ names in the HTML, and is used in
            // mode 3.
            string html = TempFile(".html", "<html><body><p>Member_Title Member_FirstName Member_LastName</p><p>No. Member_MemberNo</p><img src='data:image/jpeg;base64,Member_Photo'/></body></html>");
            // This template uses {{ }} fields and a @PhotoWidth line, and is used in mode 4.
            string word = TempFile(".txt", "@PhotoWidth=30\n{{Member_FirstName}} {{Member_LastName}} No. {{Member_MemberNo}}\n{{Member_Photo}}");
            DeviceCollection devices = Start(Card(4, "PDF", html, 3) + Card(5, "PDF", word, 4));
            string[] before = Pdfs();

            // &amp; in the attribute reaches the card as "&", and the photo is left empty.
            string card = "<member title='Dr' firstname='Ada' lastname='Love &amp; Lace' memberno='M-77' barcode='99' photo='' />";
            Receive(4, "PRINTCARD", "CARDDATA", card);
            Receive(5, "PRINTCARD", "CARDDATA", card);
            ((IDriverTestable)devices.GetDeviceById(5)).DeviceTest();

            // Three PDFs: one per mode, plus the device test of device 5, whose text reads "last
            // No. memberno".
            List<string> texts = NewPdfTexts(before, 3);
            Assert.Contains(texts, t => t.Contains("Dr Ada Love & Lace\nNo. M-77"));
            Assert.Contains(texts, t => t.Contains("Ada Love & Lace No. M-77"));
            Assert.Contains(texts, t => t.Contains("last No. memberno"));
        }

        [Fact]
        public void PrintStickyLabels_DropsTheLabelTextInTheFolder()
        {
            string folder = Pump.TempDir();
            Start("<BarTender Id='6' Driver='BarTender'><Directory>" + folder + "</Directory></BarTender>");

            Receive(6, "PRINTSTICKYLABELS", "STICKYLABELSTEXT", "Ada Lovelace\nM-77");

            // Exactly one file is dropped; it has a .txt name and holds the label text unchanged.
            string label = Assert.Single(Directory.GetFiles(folder));
            Assert.EndsWith(".txt", label);
            Assert.Equal("Ada Lovelace\nM-77", File.ReadAllText(label));
        }

        [Fact]
        public void Initialise_ReportsMissingPrinterTemplateModeAndFolder()
        {
            string html = TempFile(".html", "<p>Member_FirstName</p>");
            // Devices 11 to 15 each carry one wrong setting: a missing printer, a missing
            // template, mode 7, a missing receipt printer and a missing drop folder.
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices>" + Card(11, "NoSuchPrinter", html, 3)
                + Card(12, "PDF", html + ".gone", 3) + Card(13, "PDF", html, 7) + Receipt(14, "NoSuchPrinter", "")
                + "<BarTender Id='15' Driver='BarTender'><Directory>" + html + ".gone</Directory></BarTender></Devices>", true);

            // The collection keeps the XML order, so the messages below line up with ids 11 to 15.
            List<Exception> errors = devices.Cast<IDriver>().Select(d => Record.Exception(() => d.DeviceInitialize())).ToList();

            Assert.All(errors, e => Assert.IsType<DriverInitialisationFailure>(e));
            Assert.Equal(new[] { "The printer 'NoSuchPrinter' does not exist.", "The template file " + html + ".gone for Card Printer is missing",
                "Invalid Printing Mode. Valid Values are 0,1,2,3,4", "The printer 'NoSuchPrinter' does not exist.",
                "Bar Tender - drop folder " + html + ".gone does not exist" }, errors.Select(e => e.Message));
        }

        [Fact]
        public void RawReceipt_TagsNewLinesAndCurrencyBecomePrinterCodes_CutAfterAllButTheDrawerCode()
        {
            string spooled = RecordingSpooler();
            // Passing false skips initialisation, because an unknown printer name fails it, as the
            // test above shows; "Till" only ever reaches the recording lp.
            Start(Receipt(1, "Till", "<NewLineCode>13,10</NewLineCode><CurrencySymbolCode>36</CurrencySymbolCode><ReceiptCutCode>29,86,1</ReceiptCutCode>"
                + "<TillDrawerCode>27,112,0,25</TillDrawerCode><BarcodeCode>29,107,4</BarcodeCode><BarcodeEndCode>0</BarcodeEndCode>"
                + "<ReceiptWeightBoldCode>27,69,1</ReceiptWeightBoldCode><ReceiptWeightNormalCode>27,69,0</ReceiptWeightNormalCode>"
                + "<ReceiptPrintCentreCode>27,97,1</ReceiptPrintCentreCode><ReceiptPrintLeftCode>27,97,0</ReceiptPrintLeftCode><CodePage>437</CodePage>"), false);

            Receive(1, "PRINTRECEIPT", "RECEIPTTEXT", "£5 €6\\n<PositionCentred>Hi</PositionCentred><WeightBold>B</WeightBold><Barcode>123</Barcode>");
            // The job is handed to lp as a raw document for the queue named Till.
            Assert.Equal("-s -d Till -t Contoso Receipt -o raw\n", File.ReadAllText(spooled + ".args"));
            // £ and € both become CurrencySymbolCode 36 and "\\n" becomes 13,10. Each tag opens
            // with its configured code, and closing PositionCentred adds a newline and codes
            // ending in the left code. The barcode end code 0 and then the cut code close the job.
            Assert.Equal("$5 $6\r\n" + Codes("27,97,1") + "Hi\r\n" + Codes("27,64,27,97,0,27,69,1") + "B" + Codes("27,69,0,29,107,4") + "123"
                + Codes("0,29,86,1"), Spooled(spooled));

            // A job that is only the TillDrawerCode gets no cut code appended.
            Receive(1, "PRINTRECEIPT", "RECEIPTTEXT", Codes("27,112,0,25"));
            Assert.Equal(Codes("27,112,0,25"), Spooled(spooled));
        }

        [Fact]
        public void RawReceipt_BarcodeTagsBecomeEpsonOrStarQRCodes_UnconfiguredTagsAreDropped()
        {
            string spooled = RecordingSpooler();
            // Neither device configures bold codes, so WeightBold disappears and only its text is
            // printed.
            Start(Receipt(2, "Till", "<NewLineCode>10</NewLineCode><QRCodeType>epson</QRCodeType>")
                + Receipt(3, "Till", "<NewLineCode>10</NewLineCode><QRCodeType>Star</QRCodeType>"), false);
            const string text = "<WeightBold>Scan</WeightBold><Barcode>ABC</Barcode>";

            Receive(2, "PRINTRECEIPT", "RECEIPTTEXT", text);
            // The QR codes around ABC come from QRCodeType alone; none of them is configured in
            // the device XML.
            Assert.Equal("Scan" + Codes("27,97,1,29,40,107,4,0,49,65,50,0,29,40,107,3,0,49,67,6,29,40,107,3,0,49,69,48,29,40,107,6,0,49,80,48")
                + "ABC" + Codes("29,40,107,3,0,49,81,48,27,100,0,27,97,0"), Spooled(spooled));

            Receive(3, "PRINTRECEIPT", "RECEIPTTEXT", text);
            Assert.Equal("Scan" + Codes("27,97,1,27,29,121,83,48,2,27,29,121,83,49,0,27,29,121,83,50,7,27,29,121,68,49,0,3,0")
                + "ABC" + Codes("27,29,121,80,10,27,64,27,97,0"), Spooled(spooled));

            // A Barcode tag with no closing tag fails the Star form with
            // DriverInitialisationFailure, which reaches the test because Receive calls the
            // program directly.
            Assert.Equal("Error with Star QR format",
                Assert.Throws<DriverInitialisationFailure>(() => Receive(3, "PRINTRECEIPT", "RECEIPTTEXT", "<Barcode>ABC")).Message);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", _path);
            if (_program != null)
                _program.ClearGracefully();
            if (_invoker != null)
                _invoker.Dispose();
        }

        private static string Receipt(int id, string printer, string settings)
        {
            return "<ReceiptPrinter Id='" + id + "' Driver='WindowsDriver'><WindowsDriver>" + printer + "</WindowsDriver>" + settings + "</ReceiptPrinter>";
        }

        private static string Card(int id, string printer, string template, int mode)
        {
            return "<CardPrinter Id='" + id + "' Driver='ImagePrinter'><WinDriver>" + printer + "</WinDriver><TemplateFile>" + template
                + "</TemplateFile><PrintingMode>" + mode + "</PrintingMode></CardPrinter>";
        }

        /// <summary>Loads the devices, starts them as Program.Main does, and builds the program around them.</summary>
        private DeviceCollection Start(string devicesXml, bool initialize = true)
        {
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
            // Raw tests pass false so that their queue names need not exist.
            if (initialize)
                foreach (IDriver driver in devices)
                    driver.DeviceInitialize();
            _invoker = new Control();
            // The control's handle is created before the program is given it.
            _invoker.CreateControl();
            _program = new CustomClientProgram(devices, _invoker);
            return devices;
        }

        private void Receive(int deviceId, string subject, string name, string value)
        {
            Message message = new Message(deviceId, subject);
            message.MessageParameters.Add(new MessageParameter(name, value));
            // Calling the handler directly skips the link, so any exception from a driver is
            // thrown into the test.
            _program.Communicator_MessageReceived(message);
        }

        private static string TempFile(string extension, string text)
        {
            string file = Path.Combine(Pump.TempDir(), "template" + extension);
            File.WriteAllText(file, text);
            return file;
        }

        private static string Codes(string list)
        {
            // "27,97,1" becomes a three-character string with those character codes, for comparing
            // with Spooled.
            return new string(list.Split(',').Select(c => (char)int.Parse(c)).ToArray());
        }

        /// <summary>An `lp` first on PATH that keeps its arguments and the document: returns the path they go to (+ .args).</summary>
        private string RecordingSpooler()
        {
            string folder = Pump.TempDir(), lp = Path.Combine(folder, "lp");
            // The script writes its arguments to lp.args and its standard input to lp.data; each
            // job overwrites both, so Spooled shows only the latest job.
            File.WriteAllText(lp, "#!/bin/sh\necho \"$@\" > \"$0.args\"\ncat > \"$0\".data\n");
            // The shell can only run the script once it is marked executable.
            Process.Start("chmod", "+x " + lp).WaitForExit();
            // Putting the folder first makes this lp the one found; Dispose puts PATH back.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + _path);
            return lp;
        }

        private static string Spooled(string lp)
        {
            // Code page 28591 maps each byte to the character of the same value, so the bytes
            // compare one for one with the strings Codes builds.
            return Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(lp + ".data"));
        }

        /// <summary>The PDFs of the PDF printer, once CUPS has no job left (at most 60 s).</summary>
        private static string[] Pdfs()
        {
            // lpstat -o prints nothing once no job is queued; until then every PDF may not yet be
            // written.
            Assert.True(Pump.Until(() => Run("lpstat", "-o") == "", 60000), "CUPS jobs still pending");
            // The last Out line wins; without one, the folder defaults to
            // /var/spool/cups-pdf/${USER}.
            string line = File.ReadAllLines("/etc/cups/cups-pdf.conf").LastOrDefault(l => l.StartsWith("Out "));
            string folder = (line == null ? "/var/spool/cups-pdf/${USER}" : line.Substring(4).Trim())
                .Replace("${HOME}", Environment.GetEnvironmentVariable("HOME")).Replace("${USER}", Environment.UserName);
            // Before the first job the folder may not exist yet, which gives an empty list.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0];
        }

        /// <summary>The text (pdftotext) of each PDF that came after the given ones.</summary>
        private static List<string> NewPdfTexts(string[] before, int count)
        {
            // pdftotext with "-" writes the text to standard output, and the quotes keep paths
            // with spaces whole.
            List<string> texts = Pdfs().Except(before).Select(pdf => Run("pdftotext", "\"" + pdf + "\" -")).ToList();
            // A different count means a job was lost or an extra one was printed.
            Assert.Equal(count, texts.Count);
            return texts;
        }

        private static string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
