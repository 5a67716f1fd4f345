using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using VCCOMLib;

namespace Torrador.Win.DeviceHandling.Comms
{
    /// <summary>
    /// type of exception thrown if VCCOM (VisionComms) is not available
    /// </summary>
    public class VCCOMNotInstalledException : System.Exception
    {
        /// <summary>
        /// constructor for exception
        /// </summary>
        /// <param name="message">User message as to why the current operation fail</param>
        public VCCOMNotInstalledException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Communication Engine to send and receive Network Messages with VCCOM (VisionComms)
    /// </summary>
    public partial class VcComSessionCommunicator : CommunicatorBase
    {
        private static readonly object padlock = new Object();
        private int _sliceLength;

        public override event MessageReceivedHandler OnMessageReceived;
        public override event MessageSentHandler OnMessageSent;
        public override event ConnectionStatusChangedHandler OnConnectionStatusChanged;
        public override event LinkTestedHandler OnLinkTested;
        public override event ErrorOccurredDelegate OnErrorOccurred;

        private CommunicatorStatus _communicatorStatus = new CommunicatorStatus();
        private const int COMMUNICATOR_VERSION = 1;
        private DateTime _testRequestedTime = System.DateTime.MinValue;

        private VCCOMLib.VcComSessionClass _vcComSession;
        private Control _parentForm;
        private string _citrixServerName;
        private string _windowsLoginName;
        private string _clientPCName;
        private bool _retryPaymentMessage;

        /// <summary>
        /// Construct a VCCOMCommunicator to handle the initial connection handshake
        /// </summary>
        /// <param name="internalName">name of this program, sent to the other clients</param>
        /// <param name="connectTO">name of other VCCOM client to connect to</param>
        /// <param name="parentForm">owner form for VCCOM to notify of arriving messages</param>
        /// <param name="maxMessageSize">maximum size of message before it is sliced</param>
        /// <param name="citrixServerName">optional information provided by the connected client</param>
        /// <param name="windowsLoginName">optional information provided by the connected client</param>
        /// <param name="clientPCName">optional information provided by the connected client</param>
        /// <param name="retryPaymentMessage">optional information provided by the connected client</param>
        public VcComSessionCommunicator(string internalName, string connectTO, Control parentForm, int maxMessageSize, string citrixServerName, string windowsLoginName, string clientPCName, bool retryPaymentMessage)
        {
            _citrixServerName = citrixServerName;
            _windowsLoginName = windowsLoginName;
            _clientPCName = clientPCName;
            _retryPaymentMessage = retryPaymentMessage;

            _communicatorStatus.ClientProgram = internalName;
            _sliceLength = maxMessageSize;

            //Initial valid connect to can be set and maintained here until it is updated
            if (!string.IsNullOrEmpty(connectTO))
            {
                bool foundMatch = false;
                foreach (object o in _communicatorStatus.ConnectTo)
                {
                    string connectToName = System.Convert.ToString(o);
                    if (connectToName == connectTO)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                    _communicatorStatus.ConnectTo.Add(connectTO);
            }

            _parentForm = parentForm;
            UpdateConnectionStatus(ConnectionStatus.Disconnected);
        }

        /// <summary>
        /// Close the link and clean up resources
        /// </summary>
        public void ShutDown()
        {
            _vcComSession = null;
        }

        #region Send Messages
        /// <summary>
        /// Send a new network message
        /// </summary>
        /// <param name="message">the message</param>
        public override void SendMessage(Message message)
        {
            string messagestream = Message.Serialize(message);
            try
            {
                if (_sliceLength <= 0 || messagestream.Length < _sliceLength)
                {
                    sendMessageString(messagestream);
                }
                else
                {
                    //crude counting but whatever as we create messages until we get to the end
                    int expectedMessages = messagestream.Length / _sliceLength;
                    if (messagestream.Length % _sliceLength != 0)
                        ++expectedMessages;

                    Guid msgId = Guid.NewGuid();
                    //create the extra messages
                    for (int i = 0; i < expectedMessages; i++)
                    {
                        int startIndex = i * _sliceLength;
                        int sliceLengthActual = _sliceLength;
                        if (i == expectedMessages - 1)
                        {
                            sliceLengthActual = messagestream.Length - startIndex;
                        }
                        string sliceMsgString = messagestream.Substring(startIndex, sliceLengthActual);
                        MessageSlice msgSlice = new MessageSlice(msgId, sliceMsgString);
                        sendMessageString(MessageSlice.SlicePrefix + MessageSlice.Serialize(msgSlice));
                    }

                    //Finally the end message
                    MessageSlice endMsgSlice = new MessageSlice(msgId, MessageSlice.SliceEnd);
                    sendMessageString(MessageSlice.SlicePrefix + MessageSlice.Serialize(endMsgSlice));
                }

                if (OnMessageSent != null) OnMessageSent(message);
            }
            catch (Exception e)
            {
                if (OnErrorOccurred != null)
                    OnErrorOccurred("VCCOM_SEND", messagestream, e);
                throw;
            }
        }

        private void sendMessageString(string strMessage)
        {
            foreach (object o in _communicatorStatus.ConnectTo)
            {
                string connectToName = System.Convert.ToString(o);
                _vcComSession.SendToName(connectToName, strMessage);
            }
        }

        public void MessageRecieved(Message message)
        {
            if (message.Subject == "CONNECT" || message.Subject == "CONNECTACKNOWLEDGE")
                ConnectReceived(message);

            if (OnMessageReceived != null) OnMessageReceived(message);
        } 
        #endregion

        #region Properties

        /// <summary>
        /// object holding stats on network
        /// </summary>
        public override CommunicatorStatus CommunicatorStatus
        {
            get { return _communicatorStatus; }
            set { _communicatorStatus = value; }
        }

        /// <summary>
        /// Names of registered VCCOM clients to whom the messages are being sent e.g. "TYPHOON_DEVICES"
        /// </summary>
        public ArrayList ConnectTo
        {
            get { return _communicatorStatus.ConnectTo; }
        }
        #endregion

        #region Methods

        private void _vcComSession_VcComReceive(string name, string id, string data)
        {
            try
            {
                if (!string.IsNullOrEmpty(data) && data.StartsWith(MessageSlice.SlicePrefix))
                {
                    lock (padlock)
                    {
                        data = data.Substring(MessageSlice.SlicePrefix.Length);
                        MessageSlice msgSlice = MessageSlice.Deserialize(data);
                        if (msgSlice.IsEndOfMessage)//end of message hit
                        {
                            string wholeMessage = "";
                            List<MessageSlice> cleanupOldSlices = new List<MessageSlice>();
                            foreach (MessageSlice slice in MessageSliceCache.Instance.Slices)
                            {
                                if (slice.Id.Equals(msgSlice.Id))
                                {
                                    wholeMessage = wholeMessage + slice.Message;
                                    cleanupOldSlices.Add(slice);
                                }
                            }
                            //remove this message compleatly from the cache.
                            foreach (MessageSlice slice in cleanupOldSlices)
                            {
                                MessageSliceCache.Instance.Slices.Remove(slice);
                            }

                            data = wholeMessage;
                        }
                        else
                        {
                            //just add to cache
                            MessageSliceCache.Instance.Slices.Add(msgSlice);
                            return;
                        }
                    }
                }

                if (data.Length == 0)
                    return;
                else if (data.Substring(0, 1) == "\0" && data.Substring(data.Length - 1) == "\0") //it is null
                    return;
                else if (!data.Contains("<message"))
                    return;

                //message must be a serialised representation of the Message class
                //or a concatenation of multiple serialized Message objects
			
                data = data.Substring(data.IndexOf("<message", StringComparison.CurrentCultureIgnoreCase)); //jsut be wary of any corruption at start
                if (data.LastIndexOf("<message") != 0) //message has at least 2 serialized Messages inside
                {
                    while (data.Contains("<message"))
                    {
                        string sub = "";
                        if (data.IndexOf("<message", 1) == -1) //last one found
                        {
                            sub = data;
                            data = "";
                        }
                        else
                        {
                            sub = data.Substring(0, data.IndexOf("<message", 1));
                            data = data.Substring(sub.Length);
                        }

                        Message msg = Message.Deserialize(sub);
                        if (_parentForm.InvokeRequired)
                            _parentForm.BeginInvoke(new MessageRecievedDelegate(MessageRecieved), msg);
                        else
                            MessageRecieved(msg);
                    }
                }
                else
                {
                    Message msg = Message.Deserialize(data);
                    if (_parentForm.InvokeRequired)
                        _parentForm.BeginInvoke(new MessageRecievedDelegate(MessageRecieved), msg);
                    else
                        MessageRecieved(msg);
                }
            }
            catch (Exception e)
            {
                if (OnErrorOccurred != null)
                    OnErrorOccurred("VCCOM_RECIEVE", data, e);
                throw;
            }
        }


        #region VCCOM Links

        private delegate void MessageRecievedDelegate(Message msg);

        /// <summary>
        /// Close the Network link
        /// </summary>
        public override void TerminateLink()
        {
            UpdateConnectionStatus(ConnectionStatus.Terminating);
            SendMessage(new Message(-1, "TERMINATELINK"));
            UpdateConnectionStatus(ConnectionStatus.Disconnected);
        }

        /// <summary>
        /// Start the Network link
        /// </summary>
        public override void InitLink()
        {
            EstablishLink();
            AttemptConnect();
        }

        /// <summary>
        /// Attempt to connect to other clients (when link active)
        /// </summary>
        public void AttemptConnect()
        {
            Message authmsg = new Message(-1, "CONNECT");
            authmsg.MessageParameters.Add(new MessageParameter("COMMSVERSION", VcComSessionCommunicator.COMMUNICATOR_VERSION.ToString()));
            authmsg.MessageParameters.Add(new MessageParameter("PROGRAMNAME", this._communicatorStatus.ClientProgram));
            authmsg.MessageParameters.Add(new MessageParameter("SERVERNAME", _citrixServerName));
            authmsg.MessageParameters.Add(new MessageParameter("WINLOGINNAME", _windowsLoginName));
            authmsg.MessageParameters.Add(new MessageParameter("LOCALPCNAME", _clientPCName));
            authmsg.MessageParameters.Add(new MessageParameter("RETRYPAYMENTMSG", Convert.ToString(_retryPaymentMessage)));
            this.SendMessage(authmsg);
        }

        /// <summary>
        /// Ask the server to send a Network message of some number of characters to test the bandwidth
        /// of the connection.
        /// </summary>
        /// <param name="characterCount"></param>
        public override void RequestTest(int characterCount)
        {
            _testRequestedTime = System.DateTime.Now;
            Message msg = new Message(-1, "TESTLINK");
            msg.MessageParameters.Add(new MessageParameter("RESPONSESIZE", System.Convert.ToString(characterCount)));
            SendMessage(msg);
        }

        private void UpdateConnectionStatus(ConnectionStatus newstatus)
        {
            if (newstatus == ConnectionStatus.Connected)
                _communicatorStatus.ConnectedTime = System.DateTime.Now;
            else
                _communicatorStatus.ConnectedTime = System.DateTime.MinValue;

            _communicatorStatus.ConnectionStatus = newstatus;

            if (this.OnConnectionStatusChanged != null) this.OnConnectionStatusChanged(newstatus);
        }

        private void ConnectReceived(Message message)
        {
            UpdateConnectionStatus(ConnectionStatus.Connected);
            string programName = message.MessageParameters["PROGRAMNAME"].Value;
            if (!string.IsNullOrEmpty(programName) && !_communicatorStatus.ConnectTo.Contains(programName))
                _communicatorStatus.ConnectTo.Add(programName);

            if (message.Subject == "CONNECT")
            {
                Message authmsg = new Message(-1, "CONNECTACKNOWLEDGE");
                authmsg.MessageParameters.Add(new MessageParameter("COMMSVERSION", VcComSessionCommunicator.COMMUNICATOR_VERSION.ToString()));
                authmsg.MessageParameters.Add(new MessageParameter("PROGRAMNAME", this._communicatorStatus.ClientProgram));
                SendMessage(authmsg);
            }
        }

        #endregion
    } 
    #endregion
}
