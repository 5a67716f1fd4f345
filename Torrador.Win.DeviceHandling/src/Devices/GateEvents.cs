/*
 * Carries a gate list for an event, where each item is a gate number string and an exit flag. The
 * constructor starts the list empty.
 */
using System;
using System.Collections.Generic;

namespace Torrador.Win.DeviceHandling.Devices
{
  public class GateListReceivedEventArgs : EventArgs
  {
    public List<GateItem> Gates { get; set; }

    public GateListReceivedEventArgs()
    {
        Gates = new List<GateItem>();
    }
  }

  public class GateItem
  {
    public string GateNumber { get; set; }
    public bool IsExit { get; set; }
  }
}
