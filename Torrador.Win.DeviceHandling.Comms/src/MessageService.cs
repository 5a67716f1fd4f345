/*
 * Hosts a named-pipe endpoint under a source id, splits each incoming string into separate message
 * elements and raises an event for each deserialized message. It also sends strings to other ids,
 * opening a short-lived client channel for each delivery. Initialize must run before peers can
 * reach this instance and before Destroy, which closes the host. The same object is both the
 * hosted service and the event source, so every received message reaches the same subscribers.
 */
using System;
using System.ServiceModel;
using System.Xml;

namespace Torrador.Win.DeviceHandling.Comms
{
    /// <summary>
    /// Single instance mode is required because Initialize hands this already-built object to
    /// ServiceHost; it also means every pipe call reaches this one object and its event.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class MessageService : IMessageService
    {
        private string _sourceId;
        private ServiceHost _serviceHost;

        public event MessageRecievedHandler OnMessageRecieved;

        public MessageService(string sourceId)
        {
            _sourceId = sourceId;
        }

        public void SendMessage(string data)
        {            
            if (data.Length == 0)
                return;

            
            // Strings that both begin and end with a null character are discarded, even if they
            // contain message markup.
            if (data.Substring(0, 1) == "\x00" && data.Substring(data.Length -1) == "\x00")
                return;

            // This check is case-sensitive; anything before the first message tag is cut off on
            // the next line.
            if (data.Contains("<message") == false)
                return;

            data = data.Substring(data.IndexOf("<message", StringComparison.CurrentCultureIgnoreCase));

            // LastIndexOf returns 0 only when the text holds a single tag at its start, so any
            // other result means several messages arrived in one call. Example: "<message
            // a/><message b/>" yields "<message a/>" first, leaving "<message b/>"; on the next
            // pass no tag follows index 1, so the rest is taken whole, data becomes empty and the
            // loop ends.
            if (data.LastIndexOf("<message") != 0)
            {
                while (data.Contains("<message"))
                {
                    string msgStr = "";                    

                    // Searching from index 1 skips the tag that the current chunk starts with.
                    if (data.IndexOf("<message", 1) == -1)
                    {
                        msgStr = data;
                        data = "";
                    }
                    else
                    {
                        msgStr = data.Substring(0, data.IndexOf("<message", 1));
                        data = data.Substring(msgStr.Length);
                    }

                    Message message = Message.Deserialize(msgStr);

                    MessageRecieved(message);
                }
            }
            else
            {
                Message message = Message.Deserialize(data);

                MessageRecieved(message);
            }            
        }

        /// <summary>
        /// Raises the event synchronously on the calling thread; with no subscriber the message is
        /// dropped.
        /// </summary>
        private void MessageRecieved(Message msg)
        {
            if (OnMessageRecieved != null)
            {
                OnMessageRecieved(this, new MessageRecievedEventArgs(msg));
            }
        }

        /// <summary>
        /// Only valid after Initialize, because the host is created there and set to null here.
        /// </summary>
        public void Destroy()
        {
            _serviceHost.Close();
            _serviceHost = null;
        }

        /// <summary>
        /// Builds a new channel factory for every call, aimed at the pipe named by targetId, with
        /// no transport security. Any failure during the send is swallowed, so the caller gets no
        /// sign that the target is absent.
        /// </summary>
        public void DeliverMessage(string targetId, string message)
        {
            string remoteAddress = "net.pipe://lgd/" + targetId;

            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

            EndpointAddress ep = new EndpointAddress(remoteAddress);            

            long s;
            s = binding.MaxBufferPoolSize;
            s = binding.MaxBufferSize;
            s = binding.MaxConnections;
            s = binding.MaxReceivedMessageSize;
            NetNamedPipeSecurity sec = binding.Security;
            string sch = binding.Scheme;
            XmlDictionaryReaderQuotas q = binding.ReaderQuotas;

            binding.CreateBindingElements();

            HostNameComparisonMode h = binding.HostNameComparisonMode;            
            bool t = binding.TransactionFlow;
            TransactionProtocol o = binding.TransactionProtocol;
            EnvelopeVersion ev = binding.EnvelopeVersion;
            TransferMode tm = binding.TransferMode;

            using (ChannelFactory<IMessageService> cf =
                new ChannelFactory<IMessageService>(binding, remoteAddress))
            {
                IMessageService proxy = cf.CreateChannel();

                try
                { 
                    proxy.SendMessage(message);
                }
                catch { }
                finally
                {
                    try
                    {
                        // Close is attempted only when the factory is not faulted; if Close
                        // throws, Abort tears the factory down instead.
                        if (cf.State != CommunicationState.Faulted)
                            cf.Close();
                    }
                    catch
                    {
                        cf.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the host around this instance and listens on a pipe named after the source id
        /// given to the constructor.
        /// </summary>
        public void Initialize()
        {
            string remoteAddress = "net.pipe://localhost/" + _sourceId; // the host of a pipe name is ignored on Windows; Mono opens only localhost

            _serviceHost = new ServiceHost(this);
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

            _serviceHost.AddServiceEndpoint(typeof(IMessageService), binding, remoteAddress);

            long s;
            s = binding.MaxBufferPoolSize;
            s = binding.MaxBufferSize;
            s = binding.MaxConnections;
            s = binding.MaxReceivedMessageSize;
            NetNamedPipeSecurity sec = binding.Security;
            string sch = binding.Scheme;
            XmlDictionaryReaderQuotas q = binding.ReaderQuotas;

            binding.CreateBindingElements();

            HostNameComparisonMode h = binding.HostNameComparisonMode;
            bool t = binding.TransactionFlow;
            TransactionProtocol o = binding.TransactionProtocol;
            EnvelopeVersion ev = binding.EnvelopeVersion;
            TransferMode tm = binding.TransferMode;
            
            // Once open, peers reach this instance by calling DeliverMessage with this source id.
            _serviceHost.Open();           
        }
    }
}
