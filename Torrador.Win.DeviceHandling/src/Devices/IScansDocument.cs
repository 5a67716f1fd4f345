/*
 * Document scanner contract: ScanDocument takes an id, upload URL, file name, MIME type, colour
 * flag, byte size limits and options, with scanned, cancelled and error events.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public interface IScansDocument
    {        
        event DocumentScannedHandler OnDocumentScanned;
        event DocumentScanCancelledHandler OnDocumentScanCancelled;
        event DocumentScanErrorHandler OnDocumentScanError;

        void ScanDocument(string uniqueScanId, string uploadUrl, string fileName, string mimeType, bool blackAndWhite,
                          long minSizeBytes, long maxSizeBytes, string options);
    }
    
}
