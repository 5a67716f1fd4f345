/*
 * Holds the card number and the reporting device id taken from a card-detected notification.
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class CardDetectedEventArgs : EventArgs
    {
        public string DeviceId { get; set; }
        public string CardNo { get; set; }
    }
}
