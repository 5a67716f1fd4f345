/*
 * Holds a card identification request from a device: the card number, the antenna number, the
 * locker-in-use flag and the RequestId to answer with.
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class CardIdentificationRequestEventArgs : EventArgs
    {
        public string CardNo { get; set; }
        public string DeviceId { get; set; }
        public Guid RequestId { get; set; }
        public bool LockerInUse { get; set; }
        public string AntennaNumber { get; set; }
    }
}
