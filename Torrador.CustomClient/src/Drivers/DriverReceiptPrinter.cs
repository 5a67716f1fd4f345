using System;
using System.Data;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling;
using System.Drawing;
using System.Drawing.Printing;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Driver class for a receipt printer.
    /// </summary>
    public class DriverReceiptPrinter : ReceiptPrinter, IDriver, IDriverTestable
    {
        #region Device Members

        /// <summary>
        /// Only checks that the printer name is installed; nothing is opened here.
        /// </summary>
        public void DeviceInitialize()
        {
	        if (!DoesPrinterExist())
	        {
				throw new DriverInitialisationFailure(UI.Strings.ERROR_PRINTER_NOTEXISTS.Replace("%1", WindowsDriver));
	        }			
        }
        public void DeviceTerminate()
        {

        }
        public override string ToFriendlyName()
        {
            return UI.Strings.FRIENDLYNAME_RECEIPTPRINTER;
        }
        public override string GetDeviceDetails()
        {
			return UI.Strings.DETAILS_RECEIPTPRINTER.Replace("%1", WindowsDriver);
        }
        public void DeviceTest()
        {
            string msg = UI.Strings.DRIVER_PRINTER_TESTTEXT;
            PrintText(msg);
        }
        public override void PrintText(string text)
        {
			// The Windows driver path draws the text through GDI, and none of the tag or code
			// substitutions below are applied.
			if (UseWindowsDriver)
			{
				printUsingWindows(text);
			}
			else
			{
				string processedText = text;
				
				// Replaces the two-character sequence backslash and n, not a real newline
				// character.
				processedText = processedText.Replace("\\n", NewLineCodeAscii);
				
				// The check is on CurrencySymbolCode but its ANSI form is substituted. All four
				// symbols, including '#', become the same code.
				if(CurrencySymbolCode != string.Empty)
				{
					processedText = processedText.Replace("£", CurrencySymbolCodeANSI);	
					processedText = processedText.Replace("$", CurrencySymbolCodeANSI);	
					processedText = processedText.Replace("#", CurrencySymbolCodeANSI);	
                    processedText = processedText.Replace("€", CurrencySymbolCodeANSI);	
				}
				
				// Compared against the original text, so a call whose whole text is the till
				// drawer code opens the drawer without cutting paper.
				if (ReceiptCutCode != String.Empty && TillDrawerCodeAscii != text) 
				{
					//add the cut after each receipt, except tillDrawer
					processedText = processedText + ReceiptCutCodeAscii;
				}
	
				// With QR enabled, barcode tags become QR commands only for Epson or Star. Other
				// QRCodeType values leave the tags in the text, and the linear barcode codes are
				// never used.
				if (PrintQRCode){
					//Setup QR codes correctly to native bar code printing
					if (string.Equals(QRCodeType, "Epson", System.StringComparison.CurrentCultureIgnoreCase))
						processedText = processEpsonQRCode(processedText);
					else if (string.Equals(QRCodeType, "Star", System.StringComparison.CurrentCultureIgnoreCase))
						processedText = processStarQRCode(processedText);
				}
				else if (BarcodeCode != String.Empty)
				{
					processedText = processedText.Replace("<Barcode>", BarcodeCodeAscii); 
					processedText = processedText.Replace("</Barcode>", BarcodeEndCodeAscii);
				}
				
				if (ReceiptWeightBoldCode != String.Empty)
				{
					processedText = processedText.Replace("<WeightBold>", ReceiptWeightBoldCodeAscii);
					processedText = processedText.Replace("</WeightBold>", ReceiptWeightNormalCodeAscii);
				}
				
				if (ReceiptPrintCentreCode != String.Empty)
				{
					processedText = processedText.Replace("<PositionCentred>", ReceiptPrintCentreCodeAscii);
					// The closing centre tag ends the line and sends PrinterInitialize before
					// switching back to left alignment.
					processedText = processedText.Replace("</PositionCentred>", NewLineCodeAscii + PrinterInitialize + ReceiptPrintLeftCodeAscii);
				}
				
				// With no code configured, the tags are stripped so they do not print as literal
				// text.
				if (ReceiptWeightBoldCode == String.Empty)
				{
					//Remove the bold tag test
					processedText = processedText.Replace("<WeightBold>", "");
					processedText = processedText.Replace("</WeightBold>", "");				
				}	
				
				if (ReceiptPrintCentreCode == String.Empty)
				{
					//Remove the centre tag test
					processedText = processedText.Replace("<PositionCentred>", "");
					processedText = processedText.Replace("</PositionCentred>", "");				
				}				
				
				// A CodePage of 0 sends the text in the system ANSI code page.
				RawPrinterHelper.SendStringToPrinter(WindowsDriver, processedText, CodePage);
				
			}

        }
        #endregion
        #region Private Methods

        private bool DoesPrinterExist()
        {
            bool printerFound = false;
            foreach (object printername in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                if ((string)printername == this.WindowsDriver)
                {
                    printerFound = true;
                }
            }
            return printerFound;
        }
        private void printUsingWindows(string print)
		{
			// StandardPrintController prints without the progress dialog that Windows Forms shows
			// by default.
			PrintDocument pd = new PrintDocument
			{
				PrintController = new StandardPrintController(),
				PrinterSettings = 
				{
					PrinterName =WindowsDriver
				}
			}; 
			// All text is drawn in one call at the configured margins. HasMorePages is never set,
			// so only one page is printed.
			pd.PrintPage += (sender, e) => e.Graphics.DrawString(print, new Font("Times New Roman", 12), new SolidBrush(Color.Black), new PointF(MarginLeft, MarginTop));
			pd.Print();
		}
		private string processStarQRCode(string processedText)
		{
        
			try
			{
				while (processedText.IndexOf("<Barcode>") >= 0)
				{
					// 9 is the length of "<Barcode>", so start points at the first data character.
					int start = processedText.IndexOf("<Barcode>") + 9;
					// Finds the first closing tag. If none exists, end is -1 and Substring throws.
					int end = processedText.IndexOf("</Barcode>");
					
					int qrSize = processedText.Substring(start, end-start).Length;
					//Alignment codes
					string CentreAlign = "27,97,1"; //Sets model to center position
                    string LeftAlign = "27,97,0"; //Returns to left alignment
					
					//Barcode Options
					 // (1) If the specified module size is less than eight dots, the QR code often cannot be read.
					 // (2) The security level L is used automatically when the size of the data is too large at level M.
					string BarcodeModelSize = "27,29,121,83,48,2"; //Model 2 
					string BarcodeErrorCorrection = "27,29,121,83,49,0"; //(1) CorrectionLevel [L:48, M:49, Q:50, H:51]
					string BarcodeSizeSetup = "27,29,121,83,50,7"; //(2) ModuleSize [3 =< n =< 8]
					// The length is written as one decimal value in the list, e.g. 20 data
					// characters give "27,29,121,68,49,0,20,0".
					string BarcodeDataSetup = String.Format("27,29,121,68,49,0,{0},0", qrSize); //Store the data in the symbol storage area
					string BarcodePrintOut = "27,29,121,80"; //Print the symbol data in the symbol storage area
					//Let's process our text string and replace the code to look sure that i can convert it over for waxenator readible
					string StartCode = StringFromAsciiList(CentreAlign + "," + BarcodeModelSize + "," + BarcodeErrorCorrection + "," + BarcodeSizeSetup + "," + BarcodeDataSetup);
					System.Text.RegularExpressions.Regex startTagRegex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("<Barcode>")); //StartCode
					// A count of 1 replaces only the first tag, so each pass handles one barcode
					// pair. The loop ends when no opening tag is left.
					processedText = startTagRegex.Replace(processedText, StartCode, 1);
					
					System.Text.RegularExpressions.Regex endTagRegex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("</Barcode>")); //EndCode
					processedText = endTagRegex.Replace(processedText, StringFromAsciiList(BarcodePrintOut) + NewLineCodeAscii + PrinterInitialize + StringFromAsciiList(LeftAlign), 1);
					
				}
			
					return processedText;
			}
			catch
			{
				// Any failure, including a missing closing tag, surfaces as this fixed message,
				// and the original exception is discarded.
				throw new DriverInitialisationFailure("Error with Star QR format");
			}			
		}
		
		private string processEpsonQRCode(string processedText)
		{
			while (processedText.IndexOf("<Barcode>") >= 0)
			{
				int start = processedText.IndexOf("<Barcode>") + 9;
				int end = processedText.IndexOf("</Barcode>");
				
				// Data length plus 3, split into low and high bytes. For example, 300 data
				// characters give 303, which is 47 and 1.
				int qrSize = processedText.Substring(start, end-start).Length + 3;
				byte qrSizeLow = (byte)(qrSize % 256);
				byte qrSizeHigh = (byte)(qrSize / 256);
				
				//Epson QR related Commands 
				//Alignment codes
				byte[] CentreAlign = new byte[] { 27, 97, 1 }; //Sets model to center position
                byte[] LeftAlign = new byte[] { 27, 97, 0 }; //Returns to left alignment
				byte[] QRFeedLine = new byte[] { 27, 100, 0 }; //line feed
				
				//Barcode Options
				byte[] BarcodeModelSize = new byte[] {29, 40, 107, 04, 00, 49, 65, 50, 00}; //Model 2 
				byte[] BarcodeErrorCorrection = new byte[] {29, 40, 107, 3, 00, 49, 69, 48}; //(1) CorrectionLevel [L:48, M:49, Q:50, H:51]
				byte[] BarcodeSizeSetup = new byte[] {29, 40, 107, 3, 00, 49, 67, 6}; //(2) ModuleSize [3 =< n =< 8]
				byte[] BarcodeDataSetup = new byte[] {29, 40, 107, qrSizeLow, qrSizeHigh, 49, 80, 48}; //Store the data in the symbol storage area
  				byte[] BarcodePrintOut = new byte[] {29, 40, 107, 3, 00, 49, 81, 48}; //Print the symbol data in the symbol storage area
					
					
				//Let's process our text string and replace the code to look sure that i can convert it over for waxenator readible
				
				String StartCode = System.Text.Encoding.Default.GetString(CentreAlign) +
								System.Text.Encoding.Default.GetString(BarcodeModelSize) +
								System.Text.Encoding.Default.GetString(BarcodeSizeSetup) +
								System.Text.Encoding.Default.GetString(BarcodeErrorCorrection) +
								System.Text.Encoding.Default.GetString(BarcodeDataSetup);
				
				// Command bytes travel as Encoding.Default characters until SendStringToPrinter
				// encodes the whole text.
				System.Text.RegularExpressions.Regex startTagRegex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("<Barcode>")); //StartCode
				processedText = startTagRegex.Replace(processedText, StartCode, 1);
				
				System.Text.RegularExpressions.Regex endTagRegex = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("</Barcode>")); //EndCode
				processedText = endTagRegex.Replace(processedText, System.Text.Encoding.Default.GetString(BarcodePrintOut) + System.Text.Encoding.Default.GetString(QRFeedLine) + System.Text.Encoding.Default.GetString(LeftAlign), 1);
			
			}			
			return processedText;
		}
        #endregion

    }
}
