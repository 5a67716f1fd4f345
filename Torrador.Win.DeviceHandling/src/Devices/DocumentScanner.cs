/*
 * Describes a document scanner device with its scan events, auto-properties for video device,
 * resolution and colour depth, and a ScanDocument method. That method has an empty virtual body.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class DocumentScanner : Device, IScansDocument
    {
        #region Constructor(s)
        public DocumentScanner()
        {
            DeviceName = "DocumentScanner";
            DeviceDriver = "DocumentScanner";
        }
        #endregion

        #region IScansDocument Overrides
        public virtual event DocumentScanCancelledHandler OnDocumentScanCancelled;
        public virtual event DocumentScannedHandler OnDocumentScanned;
        public virtual event DocumentScanErrorHandler OnDocumentScanError;
        #endregion

        #region Properties
        public int VideoDeviceNumber { get; set; }
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public short VideoBitsPerPixel { get; set; }
        #endregion

        /// <summary>
        /// Takes an upload URL, file name, MIME type, colour mode, a byte-size range and an options
        /// string. The base body ignores all of them.
        /// </summary>
        public virtual void ScanDocument(string uniqueScanId, string uploadUrl, string fileName, string mimeType, bool blackAndWhite, long minSizeBytes, long maxSizeBytes,
            string options)
        {
        }
    }
}
