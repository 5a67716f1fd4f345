/*
 * Carries an error text, which GantnerClient prefixes with "Error: ", for the ErrorOccurred event.
 */
using System;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class ErrorOccuredEventArgs : EventArgs
    {
        public string Error { get; set; }
    }
}
