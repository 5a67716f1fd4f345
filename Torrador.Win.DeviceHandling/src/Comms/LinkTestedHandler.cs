/*
 * Callback signature reporting a link test's message size and the time it took.
 */
using System;

namespace Torrador.Win.DeviceHandling.Comms
{
    public delegate void LinkTestedHandler(int messageSize, TimeSpan timeTaken);
}
