/*
 * Response holding an AuthenticationString; Caption is set to its own class name.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class AuthenticationResponseA : CommandResponse
    {
        public string AuthenticationString { get; set; }

        public AuthenticationResponseA()
            : base()
        {
            Caption = GetType().Name;
        }
    }
}
