using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Torrador.Win.DeviceHandling.Gantner.Commands;
using Torrador.Win.DeviceHandling.Gantner.Entities;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    /// <summary>
    /// Logs in to the GAT server and turns every received frame into a command. Notifications go
    /// to NotificationReceived, requests and responses to CommandReceived; the login and the
    /// device list are handled here first. All events are raised on the TCP reader thread.
    /// </summary>
    /// <remarks>
    /// Login: AuthenticationRequestA (Parameters.ClientName) is answered by AuthenticationResponseA
    /// carrying a challenge in AuthenticationString. AuthenticationRequestB then carries the
    /// lower-case hex SHA-256 of the UTF-8 text challenge + password, and AuthenticationResponseB
    /// tells the result in LoggedIn.
    /// </remarks>
    public class CommunicationController
    {
        #region Events

        public delegate void CommandReceivedTextEventHandler(CommandBase command);
        public delegate void CommandSentTextEventHandler(CommandBase command, string deviceId);
        public delegate void LoginCompletedEventHandler(bool loginSuccessful);
        public delegate void CommunicationInitializedHandler(object sender, EventArgs args);
        public delegate void ErrorEventHandler(string message);
        public delegate void NotificationReceveidTextEventHandler(CommandBase command);

        public event CommandReceivedTextEventHandler CommandReceived;
        public event CommandSentTextEventHandler CommandSent;
        public event LoginCompletedEventHandler LoginCompleted;
        /// <summary>
        /// Raised after a successful login, when commands can be sent.
        /// </summary>
        public event CommunicationInitializedHandler CommunicationInitialized;
        public event ErrorEventHandler Error;
        public event NotificationReceveidTextEventHandler NotificationReceived;
        #endregion

        private DeviceController _deviceController;
        private CommandController _commandController;
        private JsonInterfaceController _jsonInterfaceController;

        public CommunicationController(DeviceController deviceController, CommandController commandController, JsonInterfaceController jsonInterfaceController)
        {
            _deviceController = deviceController;
            _commandController = commandController;
            _jsonInterfaceController = jsonInterfaceController;

            _jsonInterfaceController.DataReceived += new JsonInterfaceController.DataReceivedEventHandler(JsonInterfaceController_DataReceived);
        }

        /// <summary>
        /// Uses the password and client name given to JsonInterfaceController.Open. The result
        /// arrives later through LoginCompleted.
        /// </summary>
        public void SendLoginRequest()
        {
            AuthenticationRequestA request = (AuthenticationRequestA)createFromTemplate("AuthenticationRequestA");
            request.Parameters["ClientName"] = _jsonInterfaceController.ClientName;
            Send(request);
        }

        /// <summary>
        /// A command given while disconnected is not sent and is reported through Error.
        /// </summary>
        public void Send(CommandBase command)
        {
            if (!_jsonInterfaceController.IsConnected)
            {
                raiseError(string.Format("Not connected. {0} was not sent.", command.Caption));
                return;
            }

            string json = _commandController.CreateJsonFromCommand(command);
            _jsonInterfaceController.Send(json);
            LoggingController.LogAction(command.Caption, json, command.IsResponse ? ActionType.SendResponse : ActionType.SendRequest);

            if (CommandSent != null)
            {
                GenericRequest request = command as GenericRequest;
                CommandSent(command, request != null ? request.UniqueDeviceId : null);
            }
        }

        private CommandBase createFromTemplate(string commandId)
        {
            Command command = _commandController.FindCommand(commandId);
            return _commandController.CreateCommandFromJson(command.Template, command.CommandClass);
        }

        private void processCommand(CommandBase command, string json)
        {
            if (command.IsNotification)
            {
                LoggingController.LogAction(command.Caption, json, ActionType.ReceiveNotification);
                if (NotificationReceived != null)
                    NotificationReceived(command);
                return;
            }

            LoggingController.LogAction(command.Caption, json, command.IsResponse ? ActionType.ReceiveResponse : ActionType.ReceiveRequest);
            // Raised first, so that the activity log shows the response before what it causes.
            if (CommandReceived != null)
                CommandReceived(command);

            if (command is AuthenticationResponseA)
                sendAuthenticationAnswer((AuthenticationResponseA)command);
            else if (command is AuthenticationResponseB)
                completeLogin(command.LoggedIn == true);
            else if (command is GetDevicesResponse)
                storeDevices((GetDevicesResponse)command);
        }

        private void sendAuthenticationAnswer(AuthenticationResponseA challenge)
        {
            AuthenticationRequestB request = (AuthenticationRequestB)createFromTemplate("AuthenticationRequestB");
            request.RequestId = challenge.Id;
            request.AuthenticationString = getAuthenticationString(challenge.AuthenticationString, _jsonInterfaceController.Password);
            Send(request);
        }

        private static string getAuthenticationString(string challenge, string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((challenge ?? "") + (password ?? "")));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        private void completeLogin(bool loginSuccessful)
        {
            if (LoginCompleted != null)
                LoginCompleted(loginSuccessful);

            if (loginSuccessful && CommunicationInitialized != null)
                CommunicationInitialized(this, EventArgs.Empty);
        }

        /// <summary>
        /// Parameters holds one entry per device, keyed by device id. A response without
        /// Parameters (a failed request) leaves the stored list as it is.
        /// </summary>
        private void storeDevices(GetDevicesResponse response)
        {
            if (response.Parameters == null)
                return;

            List<DeviceEntity> devices = new List<DeviceEntity>();
            foreach (KeyValuePair<string, DeviceEntity> pair in response.Parameters)
            {
                if (pair.Value == null)
                    continue;
                if (string.IsNullOrEmpty(pair.Value.DeviceId))
                    pair.Value.DeviceId = pair.Key;
                devices.Add(pair.Value);
            }
            _deviceController.ClearAndAddDevices(devices, response.RequestId);
        }

        private void raiseError(string message)
        {
            if (Error != null)
                Error(message);
        }

        #region EventHandlers

        /// <summary>
        /// Anything that fails here, including in the handlers of the events raised, is reported
        /// through Error instead of reaching the TCP reader thread.
        /// </summary>
        void JsonInterfaceController_DataReceived(string json)
        {
            try
            {
                CommandBase command = _commandController.CreateCommandFromJson(json);
                processCommand(command, json);
            }
            catch (Exception ex)
            {
                raiseError(string.Format("Error processing received data: {0} Data:{1}", ex.Message, json));
            }
        }

        #endregion
    }
}
