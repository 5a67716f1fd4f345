/*
 * Drives a GAT server connection through the shared MainController controllers. The constructor
 * subscribes to their events, and Connect opens the framed JSON interface and sends a login. On
 * CommunicationInitialized, the devices listed in the config file are added, then a timer runs
 * three steps InitializationStep_Delay apart: a first GetDevices, a start request for every known
 * device, and a second GetDevices. Device list replies are reported through DevicesListChanged and
 * also rewrite the config file, except the reply to that first GetDevices. Sent commands and
 * received notifications are echoed as JSON through ActivityHappened, and card notifications also
 * raise CardDetected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Torrador.Win.DeviceHandling.Gantner.Controllers;
using Torrador.Win.DeviceHandling.Gantner.Commands;
using Torrador.Win.DeviceHandling.Gantner.Entities;
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public partial class GantnerClient : IDisposable
    {
        /// <summary>
        /// Passed to JsonInterfaceController.Open together with EndFrame as the bytes that mark the
        /// start and end of each message frame.
        /// </summary>
        private const byte StartFrame = 0x02;
        private const byte EndFrame = 0x03;
        /// <summary>
        /// Milliseconds between post-initialization steps. With 2000, step 0 runs 2 s after
        /// CommunicationInitialized, step 1 at 4 s and step 2 at 6 s.
        /// </summary>
        private const int InitializationStep_Delay = 2000;
        /// <summary>
        /// Set from LoginCompleted and reset by Connect.
        /// </summary>
        private bool _isLoggedIn = false;
        private string _ipAddress;
        private int _port;
        private string _password;
        private string _clientName;
        private string _configFile;
        /// <summary>
        /// Id of the step 0 GetDevices request; processDevicesChanged does not save the reply that
        /// carries this id. It stays Guid.Empty until step 0 first runs.
        /// </summary>
        private Guid _firstGetDevicesRequest = Guid.Empty;
        private System.Timers.Timer _timePostInitializationSteps;
        /// <summary>
        /// The next step for the timer to run. Steps 0, 1 and 2 each run once; 3 matches no case
        /// and leaves the timer off.
        /// </summary>
        private int _postInitializationStepNumber;
        /// <summary>
        /// Serializes addDevicesFromConfigFile and startAllDevices, which can be reached from
        /// controller events and from timer ticks.
        /// </summary>
        private object _lockMe = new object();
        
        public event EventHandler<DevicesListChangedEventArgs> DevicesListChanged;
        public event EventHandler<GenericResponseEventArgs> AddDeviceResponse;
        public event EventHandler<CardIdentificationRequestEventArgs> CardIdentificationRequest;
        public event EventHandler<ActivityHappenedEventArgs> ActivityHappened;
        public event EventHandler<ErrorOccuredEventArgs> ErrorOccurred;
        public event EventHandler<CardDetectedEventArgs> CardDetected;
        public event EventHandler<EventArgs> ClientDisconnected;
        public event EventHandler<InitializationStepEventArgs> InitializationStepOccurred;

        /// <summary>
        /// Creates a new GantnerClient
        /// </summary>
        /// <param name="ipAddress">The IP Address that the GAT.exe is running on</param>
        /// <param name="port">The port that the GAT.exe is listening on</param>
        /// <param name="password">The password to connect to the GAT.exe interface</param>
        /// <param name="clientName">The friendly name that the GAT.exe will display as connected</param>
        /// <param name="configFile">The path the Configuration file. Can be a relative path to the DLLs</param>
        public GantnerClient(string ipAddress,int port,string password,string clientName,string configFile)
        {
            _ipAddress = ipAddress;
            _port = port;
            _password = password;
            _clientName = clientName;
            _configFile = configFile;

            // Created disabled. Each tick disables it first and the step then decides whether to
            // re-enable it, so each enabling yields one step.
            _timePostInitializationSteps = new System.Timers.Timer();
            _timePostInitializationSteps.Interval = InitializationStep_Delay;
            _timePostInitializationSteps.Elapsed += new ElapsedEventHandler(_timePostInitializationSteps_Elapsed);
            _timePostInitializationSteps.Enabled = false;

            // All handlers attach to shared MainController objects. A second client would receive
            // the same events, and only Dispose detaches them.
            MainController.CommunicationController.CommandReceived += new CommunicationController.CommandReceivedTextEventHandler(CommunicationController_CommandReceived);
            MainController.CommunicationController.CommandSent += new CommunicationController.CommandSentTextEventHandler(CommunicationController_CommandSent);
            MainController.CommunicationController.LoginCompleted += new CommunicationController.LoginCompletedEventHandler(CommunicationController_LoginCompleted);
            MainController.CommunicationController.CommunicationInitialized += new CommunicationController.CommunicationInitializedHandler(CommunicationController_CommunicationInitialized);
            
            MainController.DeviceController.DevicesChanged += new DeviceController.DevicesChangedHandler(DeviceController_DevicesChanged);
            MainController.JsonInterfaceController.ClientError += new JsonInterfaceController.ErrorEventHandler(JsonInterfaceController_ClientError);
            MainController.CommunicationController.Error += new CommunicationController.ErrorEventHandler(CommunicationController_Error);
            MainController.CommunicationController.NotificationReceived += new CommunicationController.NotificationReceveidTextEventHandler(CommunicationController_NotificationReceived);
            MainController.JsonInterfaceController.ClientDisconnected += new EventHandler(JsonInterfaceController_ClientDisconnected);
        }
        
        /// <summary>
        /// The device list held by MainController.DeviceController. startAllDevices sends a start
        /// request for each entry, and DevicesListChanged reports it.
        /// </summary>
        public IEnumerable<DeviceEntity> Devices
        {
            get
            {
                return MainController.DeviceController.Devices;
            }
        }
        
        /// <summary>
        /// Connect to the GAT.exe client. GAT.exe must be running on the Server device
        /// </summary>
        /// <returns>True if connected</returns>
        public bool Connect()
        {
            // Clears the login flag and stops any step sequence left from an earlier connection
            // before reopening.
            _isLoggedIn = false;
            _timePostInitializationSteps.Enabled = false;
            MainController.JsonInterfaceController.Open(_ipAddress, _port, StartFrame, EndFrame, _password, _clientName);
            // Login is requested only when Open left the interface connected. The return value
            // reflects the connection only; the login result arrives later through LoginCompleted.
            if (IsConnected)
                MainController.CommunicationController.SendLoginRequest();

            return IsConnected;
        }
        
        /// <summary>
        /// returns whether the client is Connected
        /// </summary>
        public bool IsConnected
        {
            get { return MainController.JsonInterfaceController.IsConnected; }
        }
        
        public string ConfigFile
        {
            get
            {
                return _configFile;
            }
        }
        
        /// <summary>
        /// Only closes the interface. The timer and the subscriptions remain, so Connect can be
        /// called again.
        /// </summary>
        public void Disconnect()
        {
            MainController.JsonInterfaceController.Close();
        }
        
        /// <summary>
        /// Builds the request from inline JSON that carries only the caption. requestId is the id
        /// that processDevicesChanged compares with _firstGetDevicesRequest.
        /// </summary>
        public void SendGetDevicesRequest(Guid requestId)
        {
            CommandBase cmd = MainController.CommandController.CreateCommandFromJson("{ \"Caption\": \"DC_GetDevicesRequest\" }");
            cmd.Id = requestId;
            MainController.CommunicationController.Send(cmd);
        }

        public void SendAddDeviceRequest(Guid requestId, string deviceId, ManagedDeviceType deviceType, string ipAddress, int port)
        {
            // Unsupported device types throw here, before any command is built or sent.
            string commandId = getCommandTextForDeviceAdd(deviceType);
            GenericRequest req = getCommand<GenericRequest>(commandId);
            req.Id = requestId;
            req.UniqueDeviceId = deviceId;
            // Clearing drops whatever parameters the template carries, so the request holds only
            // deviceType (the enum name), remoteLocation and tcpPort.
            req.Parameters.Clear();
            req.Parameters.Add("deviceType", deviceType.ToString());
            req.Parameters.Add("remoteLocation", ipAddress);
            req.Parameters.Add("tcpPort", port);
            MainController.CommunicationController.Send(req);
        }
        
        /// <summary>
        /// Start, stop and remove requests keep their template's parameters unchanged and set only
        /// the request id and the target device.
        /// </summary>
        public void SendStartDeviceRequest(Guid requestId, string deviceId)
        {
            GenericRequest req = getCommand<GenericRequest>("FL_StartRequest");
            req.Id = requestId;
            req.UniqueDeviceId = deviceId;
            MainController.CommunicationController.Send(req);
        }
        
        public void SendStopDeviceRequest(Guid requestId, string deviceId)
        {
            GenericRequest req = getCommand<GenericRequest>("FL_StopRequest");
            req.Id = requestId;
            req.UniqueDeviceId = deviceId;
            MainController.CommunicationController.Send(req);
        }
        
        public void SendRemoveDeviceRequest(Guid requestId, string deviceId)
        {
            GenericRequest req = getCommand<GenericRequest>("DC_RemoveDeviceRequest");
            req.Id = requestId;
            req.UniqueDeviceId = deviceId;
            MainController.CommunicationController.Send(req);
        }
        
        public void SendCardIdentificationResponse(Guid requestId,bool isAuthorized, string texts, bool releaseImmediately)
        {
            string cmdTmpl = getCommand("FL_CardIdentificationResponse").Template;
            // The {RequestId} placeholder is replaced in the template text before parsing, using
            // the hyphenated "D" Guid format. This way the reply carries the id of the request it
            // answers.
            cmdTmpl = System.Text.RegularExpressions.Regex.Replace(cmdTmpl, "{RequestId}", requestId.ToString("D"));
            GenericResponse res = (GenericResponse)MainController.CommandController.CreateCommandFromJson(cmdTmpl);
            // Flags are stored as the strings "true" and "false". Texts is set only when
            // non-empty; otherwise the template's value stays.
            res.Parameters["IsAuthorized"] = isAuthorized ? "true" : "false";
            res.Parameters["ReleaseImmediately"] = releaseImmediately ? "true" : "false";
            if (!string.IsNullOrEmpty(texts))
                res.Parameters["Texts"] = texts;
            MainController.CommunicationController.Send(res);
        }
        
        /// <summary>
        /// Sends one add request, each with a fresh request id, per distinct DeviceId in the config
        /// file. A repeated Id is skipped, so its first entry wins. An exception from reading the
        /// file propagates to CommunicationController_CommunicationInitialized before that handler
        /// starts the step timer.
        /// </summary>
        private void addDevicesFromConfigFile()
        {
            lock (_lockMe)
            {
                List<DeviceEntity> devices = ConfigurationStore.GetDevices(_configFile);
                List<string> devicesAdded = new List<string>();
                foreach (DeviceEntity device in devices)
                {
                    if (!devicesAdded.Contains(device.DeviceId))
                    {
                        SendAddDeviceRequest(Guid.NewGuid(), device.DeviceId, device.DeviceType, device.RemoteLocation, device.Port);
                        devicesAdded.Add(device.DeviceId);
                    }
                }
            }
        }

        /// <summary>
        /// Runs at step 1, so Devices reflects whatever the step 0 GetDevices has produced by then.
        /// Each device gets a start request with its own id.
        /// </summary>
        private void startAllDevices()
        {
            lock (_lockMe)
            {
                foreach (DeviceEntity device in Devices)
                {
                    SendStartDeviceRequest(Guid.NewGuid(), device.DeviceId);
                }
            }
        }

        /// <summary>
        /// Every sent command is echoed as JSON with IsResponse false.
        /// </summary>
        private void processCommandSent(CommandBase command)
        {
            string jsonSent = MainController.CommandController.CreateJsonFromCommand(command);
            raiseActivityHappened(jsonSent, false);
        }
        
        /// <summary>
        /// Saving rewrites the whole file from the given list. It is skipped for the first
        /// GetDevices reply and when no config file path was given.
        /// </summary>
        private void processDevicesChanged(IEnumerable<DeviceEntity> devices, Guid requestId)
        {
            if (requestId != _firstGetDevicesRequest && !string.IsNullOrEmpty(_configFile))
                // Don't want to update the Config File the first time a GetDevices is done by the DLL.
                // Some Devices on the GAT Network might not have been added to the config file, and this should not be an issue when the DLL is run the second time around.
                ConfigurationStore.UpdateStore(devices, _configFile);

            // DevicesListChanged is raised whether or not the file was written.
            if (DevicesListChanged != null)
                DevicesListChanged(this, new DevicesListChangedEventArgs { Devices = devices });
        }
        
        /// <summary>
        /// Every notification is echoed as JSON with IsResponse true. CardDetected is raised only
        /// for CR_CardDetectedNotification, and only when it has subscribers.
        /// </summary>
        private void processNotificationRecieved(CommandBase command)
        {
            string jsonReceived = MainController.CommandController.CreateJsonFromCommand(command);
            raiseActivityHappened(jsonReceived, true);
            if (command.Caption == "CR_CardDetectedNotification")
            {
                if (CardDetected != null)
                {
                    GenericNotification cmd = command as GenericNotification;
                    // The card number is the CardUniqueNumber parameter converted to a string.
                    string CardNo = Convert.ToString(cmd.Parameters["CardUniqueNumber"]);
                    string DeviceId = cmd.UniqueDeviceId;
                    CardDetected(this, new CardDetectedEventArgs { CardNo = CardNo, DeviceId = DeviceId });
                }
            }
        }

        /// <summary>
        /// Errors from both the JSON interface and the communication layer arrive here; a message
        /// "timeout" is reported as "Error: timeout".
        /// </summary>
        private void processClientError(string message)
        {
            if (ErrorOccurred != null)
            {
                string eMessage = "Error: " + message;
                ErrorOccurred(this, new ErrorOccuredEventArgs { Error = eMessage });
            }
        }

        /// <summary>
        /// Looks the command up by id and builds a new command of the requested type from its JSON
        /// template.
        /// </summary>
        private TypeToBuild getCommand<TypeToBuild>(string commandId) where TypeToBuild : CommandBase
        {
            Command command = getCommand(commandId);
            return (TypeToBuild)MainController.CommandController.CreateCommandFromJson(command.Template, typeof(TypeToBuild));
        }

        private string getCommandTextForDeviceAdd(ManagedDeviceType deviceType)
        {
            // GATAccess and GATReturn share the Funline add request, GATWriter6000F uses the card
            // reader add request, and any other type throws.
            string commandId = "";
            switch (deviceType)
            {
                case ManagedDeviceType.GATAccess:
                case ManagedDeviceType.GATReturn:
                    commandId = "DC_AddFunlineDeviceRequest"; break;
                case ManagedDeviceType.GATWriter6000F:
                    commandId = "DC_AddCardReaderDeviceRequest"; break;
                default:
                    throw new Exception("This device type is not supported");
            }
            return commandId;
        }
        
        private Command getCommand(string commandId)
        {
            return MainController.CommandController.FindCommand(commandId);
        }
        
        /// <summary>
        /// Used for both directions; no event args are built when there are no subscribers.
        /// </summary>
        private void raiseActivityHappened(string activity, bool isResponse)
        {
            if (ActivityHappened != null)
            {
                ActivityHappened(this, new ActivityHappenedEventArgs { Activity = activity, IsResponse = isResponse });
            }
        }
        
        /// <summary>
        /// Reports the progress text of each timer step.
        /// </summary>
        private void raiseInitializationStepOccurred(string message)
        {
            if (InitializationStepOccurred != null)
            {
                InitializationStepOccurred(this, new InitializationStepEventArgs { Message = message });
            }
        }
    #region  EventHandlers

        /// <summary>
        /// Forwarded with this client as the sender and empty event args.
        /// </summary>
        void JsonInterfaceController_ClientDisconnected(object sender, EventArgs e)
        {
            if (ClientDisconnected != null)
            {
                ClientDisconnected(this, new EventArgs());
            }
        }

        void CommunicationController_Error(string message)
        {
            processClientError(message);
        }

        void CommunicationController_NotificationReceived(Commands.CommandBase command)
        {
            processNotificationRecieved(command);
        }
        
        void CommunicationController_CommandSent(Commands.CommandBase command, string deviceId)
        {
            processCommandSent(command);
        }
        
        void JsonInterfaceController_ClientError(string message)
        {
            processClientError(message);
        }
        
        void _timePostInitializationSteps_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabled first because System.Timers.Timer repeats by default. Without this, the
            // step could fire again while it is still sending.
            _timePostInitializationSteps.Enabled = false;

            switch (_postInitializationStepNumber)
            {
                // Step 0 records a fresh id for the first GetDevices, so its reply is not saved to
                // the config file, then schedules step 1.
                case 0:
                    raiseInitializationStepOccurred("Scanning Devices on the network...");
                    _firstGetDevicesRequest = Guid.NewGuid();
                    SendGetDevicesRequest(_firstGetDevicesRequest);
                    _postInitializationStepNumber = 1;
                    _timePostInitializationSteps.Enabled = true;
                    break;
                // Step 1 starts every device known so far, then schedules step 2.
                case 1:
                    raiseInitializationStepOccurred("Activating Devices...");
                    startAllDevices();
                    _postInitializationStepNumber = 2;
                    _timePostInitializationSteps.Enabled = true;
                    break;
                // Step 2 sends a second GetDevices with a new id, whose reply is saved. The timer
                // stays off and the sequence ends.
                case 2:
                    raiseInitializationStepOccurred("Refreshing List of Devices...");
                    SendGetDevicesRequest(Guid.NewGuid());
                    _postInitializationStepNumber = 3;
                    _timePostInitializationSteps.Enabled = false;
                    break;
            }
        }
        
        void CommunicationController_CommunicationInitialized(object sender, EventArgs args)
        {
            // Devices from the config file are added synchronously before the step sequence
            // restarts from 0. The first step fires InitializationStep_Delay ms later.
            addDevicesFromConfigFile();

            _postInitializationStepNumber = 0;
            _timePostInitializationSteps.Enabled = true;//starts the process of sending GetDevices again.
        }
        
        void DeviceController_DevicesChanged(Guid requestId)
        {
            // Passes the shared device list along with the id of the request that caused the
            // change.
            processDevicesChanged(MainController.DeviceController.Devices, requestId);
        }
        
        void CommunicationController_LoginCompleted(bool loginSuccessful)
        {
            _isLoggedIn = loginSuccessful;
        }
        
        void CommunicationController_CommandReceived(Commands.CommandBase command)
        {
            // Received commands are handed to processCommandRecieved.
            processCommandRecieved(command);
        }
        
        public void Dispose()
        {
            // Closes the connection, disposes the timer and detaches the handlers from
            // MainController.
            MainController.JsonInterfaceController.Close();
            // Stopped before the handler is removed and the timer disposed, so no new tick is
            // scheduled.
            _timePostInitializationSteps.Enabled = false;
            _timePostInitializationSteps.Elapsed -= new ElapsedEventHandler(_timePostInitializationSteps_Elapsed);
            _timePostInitializationSteps.Dispose();

            // Removing a handler with a new delegate works because delegates compare equal when
            // they share the same target and method. So these lines detach exactly the handlers
            // the constructor attached.
            MainController.CommunicationController.CommandReceived -= new CommunicationController.CommandReceivedTextEventHandler(CommunicationController_CommandReceived);
            MainController.CommunicationController.CommandSent -= new CommunicationController.CommandSentTextEventHandler(CommunicationController_CommandSent);
            MainController.CommunicationController.LoginCompleted -= new CommunicationController.LoginCompletedEventHandler(CommunicationController_LoginCompleted);
            MainController.CommunicationController.CommunicationInitialized -= new CommunicationController.CommunicationInitializedHandler(CommunicationController_CommunicationInitialized);

            MainController.DeviceController.DevicesChanged -= new DeviceController.DevicesChangedHandler(DeviceController_DevicesChanged);
            MainController.JsonInterfaceController.ClientError -= new JsonInterfaceController.ErrorEventHandler(JsonInterfaceController_ClientError);
            MainController.CommunicationController.Error -= new CommunicationController.ErrorEventHandler(CommunicationController_Error);
            MainController.CommunicationController.NotificationReceived -= new CommunicationController.NotificationReceveidTextEventHandler(CommunicationController_NotificationReceived);
            MainController.JsonInterfaceController.ClientDisconnected -= new EventHandler(JsonInterfaceController_ClientDisconnected);
        }

    #endregion
    }
}
