/*
 * Response adding nothing to CommandResponse; its constructor only chains upward.
 */
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public sealed class GenericResponse : CommandResponse
    {
        public GenericResponse(): base()
        { }
    }
}
