/*
 * Error callback signature taking an error type, related data text and the exception.
 */
using System;

namespace Torrador.Win.DeviceHandling.Comms
{
    public delegate void ErrorOccurredDelegate(string errorType, string data, Exception ex);
}
