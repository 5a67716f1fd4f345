/*
 * Request holding an AuthenticationString, with Caption set to its own class name.
 */
namespace Torrador.Win.DeviceHandling.Gantner.Commands
{
    public class AuthenticationRequestB : CommandBase
    {
        public string AuthenticationString { get; set; }

        public AuthenticationRequestB()
            : base()
        {
            Caption = GetType().Name;
        }
    }
}
