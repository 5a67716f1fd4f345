/*
 * Carries one deserialized Message from MessageService to subscribers of its OnMessageRecieved
 * event through the matching handler delegate.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public class MessageRecievedEventArgs
    {
        public Message MessageRecieved;

        public MessageRecievedEventArgs(Message msg)
        {
            MessageRecieved = msg;
        }
    }

    public delegate void MessageRecievedHandler(object sender, MessageRecievedEventArgs args);
}
