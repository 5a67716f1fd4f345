/*
 * Empty request whose Caption is set to its own runtime class name.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class AuthenticationRequestA : CommandBase
    {
        public AuthenticationRequestA()
            : base()
        {
            Caption = GetType().Name;
        }
    }
}
