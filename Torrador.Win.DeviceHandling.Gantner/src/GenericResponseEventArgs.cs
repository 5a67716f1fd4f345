/*
 * Wraps a GenericResponse, set through the constructor, as the payload type of the
 * AddDeviceResponse event.
 */
using System;
using Torrador.Win.DeviceHandling.Gantner.Commands;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class GenericResponseEventArgs : EventArgs
    {
        public GenericResponseEventArgs(GenericResponse res) { Response = res; }
        public GenericResponse Response { get; set; }
    }
}
