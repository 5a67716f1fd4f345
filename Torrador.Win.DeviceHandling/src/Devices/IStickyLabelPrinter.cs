namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Defines interface for handling printing operations to label printers of a particular type
    /// </summary>
    public interface IStickyLabelPrinter
    {
        /// <summary>
        /// Sends the text to the label printer.
        /// </summary>
        void Print(string text);
    }
}
