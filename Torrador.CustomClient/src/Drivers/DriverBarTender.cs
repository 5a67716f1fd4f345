using System;
using System.IO;
using System.Text;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Prints sticky labels through BarTender: the label text is dropped as a file into the folder
    /// that BarTender watches, and BarTender prints it and removes it.
    /// </summary>
    public class DriverBarTender : BarTender, IDriver, ISupportsNotifyMessage
    {
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        public void DeviceInitialize()
        {
            if (!System.IO.Directory.Exists(this.Directory))
            {
                throw new DriverInitialisationFailure(string.Format("Bar Tender - drop folder {0} does not exist", this.Directory));
            }
        }

        public void DeviceTerminate()
        {
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Bar Tender {0}", this.Directory);
        }

        public override string GetDeviceDescription()
        {
            return this.Directory;
        }

        #endregion

        /// <summary>
        /// The file is written under a temporary extension and then renamed, so BarTender never
        /// picks up a half-written file.
        /// </summary>
        public override void Print(string text)
        {
            string name = "Label_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string tempFile = Path.Combine(this.Directory, name + ".tmp");
            try
            {
                File.WriteAllText(tempFile, text, Encoding.UTF8);
                File.Move(tempFile, Path.Combine(this.Directory, name + ".txt"));
            }
            catch (Exception ex)
            {
                if (OnNotifyMessage != null)
                {
                    OnNotifyMessage(this, new NotifyUserMessageEventArgs("Bar Tender", "Label could not be printed. " + ex.Message));
                }
            }
        }
    }
}
