/*
 * Response with no fields of its own; Caption is its class name.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class AuthenticationResponseB : CommandResponse
    {
        public AuthenticationResponseB()
            : base()
        {
            Caption = GetType().Name;
        }
    }
}
