/*
 * Types shared by the controllers. ActionOccuredArgs packs a name, untyped content and an
 * ActionType for log events. ActionType tells which way a message travelled, or marks a plain
 * message. ClientState gives three connection stages, ending at LoggedIn.
 */
using Torrador.Win.DeviceHandling.Gantner.Enums;
using Torrador.Win.DeviceHandling.Gantner.Commands;
using System;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    public class ActionOccuredArgs : EventArgs
    {
        public string Name;
        /// <summary>
        /// Content is untyped, so handlers must cast it according to ActionType.
        /// </summary>
        public object Content;
        public ActionType ActionType;

        public ActionOccuredArgs(string name, object content, ActionType actionType)
            : base()
        {
            Name = name;
            Content = content;
            ActionType = actionType;
        }
    }

    public enum ActionType
    {
        SendRequest,
        SendResponse,
        ReceiveRequest,
        ReceiveResponse,
        ReceiveNotification,
        Message
    }

    public enum ClientState
    {
        Disconnected,
        Connected,
        LoggedIn
    }
}
