/*
 * Holds the current device list and replaces it as a whole. ClearAndAddDevices empties and refills
 * it under a lock, then raises DevicesChanged with the request id after the lock is released.
 * GetDevice searches whatever sequence it is given, not the held list.
 */
using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Gantner.Entities;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public class DeviceController
    {

        #region Events

        public delegate void DevicesChangedHandler(Guid requestId);
        public event DevicesChangedHandler DevicesChanged;
        #endregion

        private List<DeviceEntity> _devices = new List<DeviceEntity>();
        private object thisLock = new object();

        public IEnumerable<DeviceEntity> Devices
        {
            get { return _devices; }
        }

        public void ClearAndAddDevices(List<DeviceEntity> devices, Guid requestId)
        {
            lock (thisLock)
            {
                _devices.Clear();
                foreach (var device in devices)
                    _devices.Add(device);
            }

            OnDevicesChanged(requestId);
        }

        private void OnDevicesChanged(Guid requestId)
        {
            if (DevicesChanged != null)
                DevicesChanged(requestId);
        }

        public DeviceEntity GetDevice(IEnumerable<DeviceEntity> devices, string deviceId)
        {
            DeviceEntity result = null;
            foreach (var device in devices)
            {
                // Ordinal, case-sensitive string comparison; the first match wins, and null is
                // returned when nothing matches or the sequence is empty.
                if (device.DeviceId == deviceId)
                {
                    result = device;
                    break;
                }
            }
            return result;
        }
    }
}
