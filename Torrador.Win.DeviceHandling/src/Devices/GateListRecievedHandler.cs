/*
 * Uses plain EventArgs, so no gate data travels with the event itself.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    public delegate void GateListRecievedHandler(object sender, EventArgs args);
}
