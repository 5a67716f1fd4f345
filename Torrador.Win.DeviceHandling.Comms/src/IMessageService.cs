/*
 * Defines the single one-string operation that MessageService hosts and that DeliverMessage calls
 * through a channel proxy.
 */
using System.ServiceModel;

namespace Torrador.Win.DeviceHandling.Comms
{
    [ServiceContract(Namespace = "http://syvalor.co.uk/IMessageService")]
    interface IMessageService
    {
        [OperationContract]
        void SendMessage(string message);
    }
}
