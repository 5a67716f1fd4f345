/*
 * Prints a receipt image, or a line of test text, to the Windows printer named by WinRDriver using
 * System.Drawing printing. Each print call sets the _receiptImg or _testReceiptPrinter field, then
 * builds a fresh PrintDocument. That document's PrintPage handler reads those fields, and its
 * EndPrint handler unhooks both handlers and disposes the document.
 */
using System;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Driver class receiptImagePrinter driver.
    /// </summary>
    public class DriverReceiptImagePrinter : ReceiptImagePrinter, IDriver, IDriverTestable
    {
        #region Device Members
        Image _receiptImg;
        PrintDocument _printReceipt;
        /// <summary>
        /// Set only by a test call and cleared by PrintPage after one test page, so the next
        /// ordinary call draws the image again.
        /// </summary>
        bool _testReceiptPrinter;

        public void DeviceInitialize()
        {
            // The name must match an entry in InstalledPrinters exactly, including case.
            if (!DoesReceiptPrinterExist())
            {
				throw new DriverInitialisationFailure(UI.Strings.ERROR_PRINTER_NOTEXISTS.Replace("%1", WinRDriver));
            }
        }

        public void DeviceTerminate()
        {

        }

        public override string ToFriendlyName()
        {
            return UI.Strings.FRIENDLYNAME_RECEIPTIMAGEPRINTER;
        }

        public override string GetDeviceDetails()
        {
			return UI.Strings.DETAILS_RECEIPTIMAGEPRINTER.Replace("%1", WinRDriver);
        }

        public void DeviceTest()
        {
            SendReceiptImageToPrinter(WinRDriver, null, true);
        }

        public override void PrintReceiptImage(System.Drawing.Image img)
        {
            SendReceiptImageToPrinter(WinRDriver, img, false);
        }


        private bool DoesReceiptPrinterExist()
        {
            bool printerFound = false;
            foreach (object printername in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                if ((string)printername == this.WinRDriver)
                {
                    printerFound = true;
                }
            }
            return printerFound;
        }
        public bool SendReceiptImageToPrinter(string szPrinterName, System.Drawing.Image img, bool TestPrinter)
        {
            // In test mode the image argument is ignored and _receiptImg keeps whatever image was
            // stored last.
            if (!TestPrinter)
                _receiptImg = img;
            else
                _testReceiptPrinter = TestPrinter;
			
			// A new document is needed on each call because the EndPrint handler disposes the
			// previous one.
			_printReceipt = new System.Drawing.Printing.PrintDocument();
			_printReceipt.PrinterSettings.PrinterName = szPrinterName;
			_printReceipt.PrintPage += this._printDoc_PrintReceipt;
			_printReceipt.EndPrint += this._printDoc_EndReceiptPrint;
			_printReceipt.Print();
			
			// Always true; a printing failure reaches the caller as an exception thrown by Print,
			// not as false.
			return true;
			
        }
		
		private void _printDoc_EndReceiptPrint(object sender, PrintEventArgs e)
		{
			_printReceipt.PrintPage -= this._printDoc_PrintReceipt;
			_printReceipt.EndPrint -= this._printDoc_EndReceiptPrint;
			this._printReceipt.Dispose();
		}
		private void _printDoc_PrintReceipt(object sender, PrintPageEventArgs e)
		{
			// HasMorePages is never set, so each job prints one page, drawn from the top-left
			// origin.
			if (this._testReceiptPrinter)
			{
				//this is a TEST - just print text	
            	e.Graphics.DrawString("Testing Receipt Image Printer", new Font("Arial", 10, FontStyle.Regular), Brushes.Black, 0,0);
				this._testReceiptPrinter = false;
			}
			else
			{
				//print the image
				if (this._receiptImg != null)
				{
					e.Graphics.DrawImage(this._receiptImg, 0, 0);
            	}
        	}
		}


        #endregion
    }
}
