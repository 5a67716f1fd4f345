/*
 * Links this program to peer programs over named pipes. Each instance listens under its own
 * internal name and sends every outgoing message to each name in the status's ConnectTo list.
 * Incoming messages are marshalled to the thread of the supplied control, where CONNECT and
 * CONNECTACKNOWLEDGE drive a handshake that sets the connection status and records the peer's name
 * in ConnectTo. The constructor starts listening at once, and ShutDown closes the pipe host.
 */
using System;
using System.Collections;
using System.ServiceModel;
using System.Windows.Forms;

namespace Torrador.Win.DeviceHandling.Comms
{
    public class MessageServiceCommunicator : CommunicatorBase
    {
        private MessageService _messageService;
        private Control _parentForm;

        public override event MessageReceivedHandler OnMessageReceived;
        public override event MessageSentHandler OnMessageSent;
        public override event ConnectionStatusChangedHandler OnConnectionStatusChanged;
        public override event LinkTestedHandler OnLinkTested;

        public override event ErrorOccurredDelegate OnErrorOccurred;
        

        /// <summary>
        /// Holds the client program name, the ConnectTo target list and the connection state;
        /// replacing it through the setter also replaces the targets that SendMessage uses.
        /// </summary>
        private CommunicatorStatus _communicatorStatus = new CommunicatorStatus();

        private const int COMMUNICATOR_VERSION = 1;

        private DateTime _testRequestedTime = DateTime.MinValue;        

        /// <summary>
        /// Signature used to marshal MessageRecieved onto the control's thread.
        /// </summary>
        private delegate void MessageRecievedDelegate(Message msg);

        public MessageServiceCommunicator(string internalName, string connectTO, Control parentForm)
        {
            _messageService = new MessageService(internalName);

            _messageService.OnMessageRecieved +=
                new MessageRecievedHandler(_messageService_OnMessageRecieved);

            _messageService.Initialize();            

            _communicatorStatus.ClientProgram = internalName;

            if (string.IsNullOrEmpty(connectTO) == false)
            {
                bool found = false;

                // Targets are compared as strings, so a name already in the list is not added
                // twice.
                foreach (object o in _communicatorStatus.ConnectTo)
                {
                    string s = Convert.ToString(o);

                    if (s == connectTO)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    _communicatorStatus.ConnectTo.Add(connectTO);
                }
            }

            _parentForm = parentForm;

            // The status starts as Disconnected; the event fires here before any caller can
            // subscribe, so it reaches no one.
            UpdateConnectionStatus(ConnectionStatus.Disconnected);
        }

        void _messageService_OnMessageRecieved(object sender, MessageRecievedEventArgs args)
        {
            Message msg = args.MessageRecieved;

            // When the pipe call arrives off the control's thread, BeginInvoke queues the message
            // for that thread and returns without waiting, so OnMessageReceived handlers run on
            // the control's thread either way.
            if (_parentForm.InvokeRequired)
            {
                _parentForm.BeginInvoke(new MessageServiceCommunicator.MessageRecievedDelegate(MessageRecieved), new object[] { msg });
            }
            else
            {
                MessageRecieved(msg);
            }
        }

        public void ShutDown()
        {
            _messageService.Destroy();
        }

        /// <summary>
        /// Serializes once and delivers to every target in turn; because DeliverMessage swallows
        /// failures, OnMessageSent fires even when no target received the message, and with an
        /// empty ConnectTo nothing is sent at all.
        /// </summary>
        public override void SendMessage(Message message)
        {
            string message_str = Message.Serialize(message);

            foreach (object o in _communicatorStatus.ConnectTo)
            {
                string target_id = Convert.ToString(o);

                _messageService.DeliverMessage(target_id, message_str);
            }

            if (OnMessageSent != null)
            {
                OnMessageSent(message);
            }
        }

        public void MessageRecieved(Message message)
        {
            // Handshake messages update the state first and are then still passed to
            // OnMessageReceived like any other message.
            if (message.Subject == "CONNECT" || message.Subject == "CONNECTACKNOWLEDGE")
            {
                ConnectReceived(message);
            }

            if (OnMessageReceived != null)
            {
                OnMessageReceived(message);
            }
        }

        public override CommunicatorStatus CommunicatorStatus
        {
            get { return _communicatorStatus; }
            set { _communicatorStatus = value; }
        }

        public ArrayList ConnectTo
        {
            get
            {
                return _communicatorStatus.ConnectTo;
            }
        }

        #region ICommunicator methods
        private void EstablishLink()
        {
        
        }
        #endregion

        /// <summary>
        /// TERMINATELINK goes to every target; ConnectTo is left intact, so a later InitLink
        /// reaches the same peers.
        /// </summary>
        public override void TerminateLink()
        {
            UpdateConnectionStatus(ConnectionStatus.Terminating);

            SendMessage(new Message(-1, "TERMINATELINK"));            
        
            UpdateConnectionStatus(ConnectionStatus.Disconnected);
        }

        public override void InitLink()
        {
            EstablishLink();

            AttemptConnect();
        }

        /// <summary>
        /// Sends CONNECT with this side's version and name; the status becomes Connected only when
        /// a CONNECT or CONNECTACKNOWLEDGE comes back through ConnectReceived.
        /// </summary>
        public void AttemptConnect()
        {
            Message connectMessage = new Message(-1, "CONNECT");
            connectMessage.MessageParameters.Add(new MessageParameter("COMMSVERSION", COMMUNICATOR_VERSION.ToString()));
            connectMessage.MessageParameters.Add(new MessageParameter("PROGRAMNAME", _communicatorStatus.ClientProgram));

            SendMessage(connectMessage);
        }

        /// <summary>
        /// Records when the test was requested and sends characterCount as the RESPONSESIZE
        /// parameter to every target.
        /// </summary>
        public override void RequestTest(int characterCount)
        {
            _testRequestedTime = DateTime.Now;

            Message testMessage = new Message(-1, "TESTLINK");
            testMessage.MessageParameters.Add(new MessageParameter("RESPONSESIZE", Convert.ToString(characterCount)));

            SendMessage(testMessage);
        }

        /// <summary>
        /// ConnectedTime records the moment of the latest change to Connected and is reset to
        /// DateTime.MinValue for any other status; the event is raised even when the status is
        /// unchanged.
        /// </summary>
        private void UpdateConnectionStatus(ConnectionStatus newstatus)
        {
            if (newstatus == ConnectionStatus.Connected)
            {
                _communicatorStatus.ConnectedTime = DateTime.Now;
            }
            else
            {
                _communicatorStatus.ConnectedTime = DateTime.MinValue;
            }

            _communicatorStatus.ConnectionStatus = newstatus;

            if (OnConnectionStatusChanged != null)
            {
                OnConnectionStatusChanged(newstatus);
            }
        }

        /// <summary>
        /// Both handshake subjects mark the link Connected and add the sender's PROGRAMNAME to
        /// ConnectTo, so later sends reach it. Only CONNECT is answered: A sends CONNECT, B adds A
        /// and replies CONNECTACKNOWLEDGE to all its targets, and A adds B without replying, which
        /// ends the exchange.
        /// </summary>
        private void ConnectReceived(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            UpdateConnectionStatus(
                Comms.ConnectionStatus.Connected);

            string pn = message.MessageParameters["PROGRAMNAME"].Value;

            if (string.IsNullOrEmpty(pn) == false)
            {
                if (_communicatorStatus.ConnectTo.Contains(pn) == false)
                    _communicatorStatus.ConnectTo.Add(pn);
            }

            if (message.Subject == "CONNECT")
            {
                Message connectMessage = new Message(-1, "CONNECTACKNOWLEDGE");
                connectMessage.MessageParameters.Add(new MessageParameter("COMMSVERSION", COMMUNICATOR_VERSION.ToString()));
                connectMessage.MessageParameters.Add(new MessageParameter("PROGRAMNAME", _communicatorStatus.ClientProgram));

                SendMessage(connectMessage);
            }
        }
    }
}
