/*
 * Exception type with the usual constructors, including the protected serialization constructor
 * that lets instances be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace Torrador.Win.DeviceHandling.Comms
{
    [Serializable()]
    public class MessageServiceConnectionException : Exception
    {
        protected MessageServiceConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        public MessageServiceConnectionException() { }

        public MessageServiceConnectionException(string message)
            : base(message) { }

        public MessageServiceConnectionException(string message, Exception InnerException)
            : base(message, InnerException) { }
    }
}
