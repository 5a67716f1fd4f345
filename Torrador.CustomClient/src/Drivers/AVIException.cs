using System;

namespace Torrador.CustomClient.Drivers
{
     /// <summary>
     /// Error Handling Exception Class
     /// </summary>
    public class AVIException : Exception
    {
        /// <summary>
        /// Initialize Exception Class with Specific Error
        /// </summary>
        /// <param name="message">error message</param>
      public  AVIException(string message)
            : base(message)  {   }
    }
}
