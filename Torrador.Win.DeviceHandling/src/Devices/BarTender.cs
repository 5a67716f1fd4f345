/*
 * Represents a sticky-label printer device. The constructor sets both the device name and the
 * driver string. Directory only stores a value, and Print takes text but has an empty body, so
 * calling it on this class prints nothing.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class BarTender : Device, IStickyLabelPrinter
    {
        private string m_Directory;

        public BarTender()
        {
            this.DeviceName = "BarTender";
            this.DeviceDriver = "BarTender";
        }


        public string Directory
        {
            get { return m_Directory; }
            set { m_Directory = value; }
        }

        #region ToFriendlyName and Print Methods

        public override string ToFriendlyName()
        {
            //Works for any Culture
            return "Bar Tender";
        }

        public virtual void Print(string text)
        {
        }

        #endregion
    }
}
