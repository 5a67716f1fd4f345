/*
 * Carries the device that scanned a document and the id string passed to the constructor, exposed
 * as UniqueDocId; nothing here checks that the id is actually unique.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public class DocumentScannedEventArgs:EventArgs
    {
        private Device m_Device;

        public DocumentScannedEventArgs(Device device, string id)
        {
            m_Device = device;
            UniqueDocId = id;
        }

        public Device Device
        {
            get { return m_Device; }
            set { m_Device = value; }
        }
        
        public string UniqueDocId { get; set; }
    }
}
