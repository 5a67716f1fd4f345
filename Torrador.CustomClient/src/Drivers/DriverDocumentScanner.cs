/*
 * Exposes a camera-based document scanner as a device driver. ScanDocument opens
 * frmDocumentScanner with the device's camera settings. When the user confirms, it takes the
 * merged page image, encodes it as JPEG and PUTs it to the given URL. Each session reports through
 * the scanned, cancelled or error event. A busy flag turns away a second session while one is
 * open, and the test path runs the same dialog but skips the upload.
 */
using Torrador.Win.DeviceHandling.Devices;
using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Net.Mime;

namespace Torrador.CustomClient.Drivers
{
    public class DriverDocumentScanner : DocumentScanner, IDriver, IDriverTestable
    {
        /// <summary>
        /// Set while a scan dialog is open, so a re-entrant or concurrent ScanDocument call is
        /// refused with an error event; the finally block clears it on every exit from the session.
        /// </summary>
        public bool _isBussy = false;
        #region IDriver Members

        public void DeviceInitialize()
        {
            // Nothing to to here
        }

        public void DeviceTerminate()
        {
            // Nothing to do here
        }

        public void DeviceTest()
        {
            // Passes isTest as true, so the dialog runs and OnDocumentScanned can fire, but
            // UploadFile is never called and the URL and file name go unused.
            ScanDocument(
                "",
                "http://scanner-test.example",
                "a.doc",
                "abc",
                false,
                0,
                10000,
                "",
                true);
        }
        #endregion

        #region Member Methods
        public override string ToFriendlyName()
        {
            return "DocumentScanner";
        }

        public override string GetDeviceDetails()
        {
            return "Scans document using Camera";
        }       
        #endregion

        #region Device Events
        public override event DocumentScanCancelledHandler OnDocumentScanCancelled;

        public override event DocumentScannedHandler OnDocumentScanned;

        public override event DocumentScanErrorHandler OnDocumentScanError;
        #endregion

        #region Device Methods
        /// <summary>
        /// Forwards with isTest false, so a scan through the base-class entry point always uploads.
        /// </summary>
        public override void ScanDocument(string uniqueId, string uploadUrl, string fileName, string mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, string options)
        {
            ScanDocument(uniqueId, uploadUrl, fileName, mimeType, blackAndWhite, minSizeBytes, maxSizeBytes, options, false);
        }

        public void ScanDocument(string uniqueId, string uploadUrl, string fileName, string mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes, string options, bool isTest)
        {
            // A refused call returns before the try block, so it leaves the flag held by the
            // running session untouched.
            if (_isBussy == true)
            {
                if (OnDocumentScanError != null)
                {
                    OnDocumentScanError(this, new DocumentScanErrorEventArgs(this, "Another scanning session is in progress."));
                }
                return;
            }

            _isBussy = true;

            try
            {
                using (frmDocumentScanner scanner = new frmDocumentScanner(this.VideoDeviceNumber, new Size(this.ResolutionWidth, this.ResolutionHeight), this.VideoBitsPerPixel, blackAndWhite, minSizeBytes, maxSizeBytes))
                {
                    // Any result other than OK, including Cancel from the dialog's Cancel button,
                    // is reported as a cancellation and no image is read.
                    if (scanner.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // GetImage returns all pages still listed in the dialog, merged side by
                        // side into one bitmap.
                        var bmp = scanner.GetImage();

                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The merged bitmap is encoded as JPEG here, and these bytes are what
                            // gets uploaded.
                            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                            byte[] data = ms.ToArray();

                            if (!isTest)
                            {
                                try
                                {
                                    // An upload failure becomes an error event and returns without
                                    // raising OnDocumentScanned; the outer finally still resets
                                    // the busy flag.
                                    UploadFile(uploadUrl, data, fileName, mimeType);                                                                        
                                }
                                catch (Exception ex)
                                {
                                    if (OnDocumentScanError != null)
                                    {
                                        OnDocumentScanError(this, new DocumentScanErrorEventArgs(this, ex.Message));
                                    }
                                    return;
                                }
                            }

                            // uniqueId is handed back unchanged, so the caller can match this
                            // event to its request.
                            if (OnDocumentScanned != null)
                            {
                                OnDocumentScanned(this, new DocumentScannedEventArgs(this, uniqueId));
                            }                                                        
                        }                        
                    }
                    else
                    {
                        if (OnDocumentScanCancelled != null)
                        {
                            OnDocumentScanCancelled(this, new DocumentScanCancelledEventArgs(this));
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                // Covers failures outside the upload, such as creating the dialog or the camera,
                // and forwards only the message text.
                if (OnDocumentScanError != null)
                {
                    OnDocumentScanError(this, new DocumentScanErrorEventArgs(this, ex.Message));
                }
            }
            finally
            {
                _isBussy = false;
            }
        }

        /// <summary>
        /// Sends the bytes in one HTTP PUT with blob-storage headers naming a block blob, its
        /// content type and an attachment file name; HTTP or network failures propagate to
        /// ScanDocument as exceptions.
        /// </summary>
        private bool UploadFile(string uploadUrl, byte[] fileBytes, string fileName, string mimeType)
        {
            using (WebClient client = new WebClient())
            {            
                client.Headers.Add("x-ms-blob-type", "BlockBlob");
                client.Headers.Add("x-ms-blob-content-type", mimeType);
                client.Headers.Add("x-ms-blob-content-disposition", "attachment; filename=\"" + fileName + "\"");
                client.UploadData(uploadUrl, "PUT", fileBytes);
                return true;
            }
        }        
        #endregion
    }
}
