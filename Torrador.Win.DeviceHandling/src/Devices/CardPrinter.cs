/*
 * Represents a card-printing device. The constructor sets a device name and an image-printer
 * driver string. Three settings are stored for later use: the Windows driver name, the template
 * file and an integer printing mode. PrintCard has an empty body here, so calling it on this class
 * prints nothing.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class CardPrinter : Device, ISupportsCardPrinting
    {
        private string m_DriverName;
        private string m_TemplateFile;
        /// <summary>
        /// Printing mode starts at 0 until a caller sets it, and the setter accepts any integer
        /// without a range check.
        /// </summary>
        private int m_PrintingMode = 0;

        public CardPrinter()
        {
            this.DeviceName = "CardPrinter";
            this.DeviceDriver = "ImagePrinter";
        }


        public string WinDriver
        {
            get { return m_DriverName; }
            set { m_DriverName = value; }
        }

        public string TemplateFile
        {
            get { return m_TemplateFile; }
            set { m_TemplateFile = value; }
        }

        public int PrintingMode
        {
            get { return m_PrintingMode; }
            set { m_PrintingMode = value; }
        }

        #region ToFriendlyName Method

        public override string ToFriendlyName()
        {
            //Works for any Culture
            return Strings.FRIENDLYNAME_CARDPRINTER;
        }

        #endregion


        /// <summary>
        /// Virtual with an empty body; cardData is accepted but neither read nor checked here.
        /// </summary>
        public virtual void PrintCard(string cardData)
        {
        }
    }
}
