using System;

namespace Torrador.Win.DeviceHandling.Devices
{
    #region NotifyUserMessageEventHandler
    /// <summary>
    /// Carries a title and message for a user notification; both are stored as given, with no null
    /// check.
    /// </summary>
    public class NotifyUserMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Re-usable message displaying event between form and other classes
        /// </summary>
        /// <param name="stitle">
        /// Title to save to class properties that the Event uses
        /// </param>
        /// <param name="sMessage">
        /// Message to save to class properties that the Event uses
        /// </param>
        public NotifyUserMessageEventArgs(string stitle, string sMessage)
        {
            Title = stitle;
            Message = sMessage;
        }

        /// <summary>
        /// Title to save to class properties that the Event uses
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Message to save to class properties that the Event uses
        /// </summary>
        public string Message { get; set; }
    }
    #endregion
}
