/*
 * Holds a caption-keyed table of known commands and converts between JSON text and CommandBase
 * objects. Incoming JSON is parsed once to read its Caption. The class is then chosen from the
 * table or from the IsNotification and IsResponse flags, and the text is read again into that
 * class with the same settings. Outgoing commands serialize themselves. Templates give callers
 * starting JSON for the requests and responses the client builds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrador.Win.DeviceHandling.Gantner.Commands;
using Torrador.Win.DeviceHandling.Gantner.Enums;

namespace Torrador.Win.DeviceHandling.Gantner.Controllers
{
    /// <summary>
    /// Turns JSON into commands and back. The command table below names every command the client
    /// knows; its captions are the "Caption" field on the wire.
    /// </summary>
    public class CommandController
    {
        /// <summary>
        /// Strings that look like dates (for example texts) are kept as strings.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        /// <summary>
        /// Filled once by the constructor and afterwards only read, through FindCommand.
        /// </summary>
        private Dictionary<string, Command> _commands = new Dictionary<string, Command>();

        /// <summary>
        /// The device controller is part of the MainController wiring; commands are built without
        /// it.
        /// </summary>
        public CommandController(DeviceController deviceController)
        {
            // Login (challenge and answer)
            addCommand("AuthenticationRequestA", GroupEnum.Other, CommandType.ClientRequest, typeof(AuthenticationRequestA),
                "{ \"Caption\": \"AuthenticationRequestA\", \"Parameters\": { \"ClientName\": \"\" } }");
            // Each client request is followed by the class its reply is read into.
            addCommand("AuthenticationResponseA", GroupEnum.Other, CommandType.ServerResponse, typeof(AuthenticationResponseA), null);
            addCommand("AuthenticationRequestB", GroupEnum.Other, CommandType.ClientRequest, typeof(AuthenticationRequestB),
                "{ \"Caption\": \"AuthenticationRequestB\", \"AuthenticationString\": \"\" }");
            addCommand("AuthenticationResponseB", GroupEnum.Other, CommandType.ServerResponse, typeof(AuthenticationResponseB), null);

            // Device management
            addCommand("DC_GetDevicesRequest", GroupEnum.DirectConnectExtendedCommands, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"DC_GetDevicesRequest\" }");
            // Device listing replies are read into GetDevicesResponse. The add, remove, start and
            // stop replies share GenericResponse.
            addCommand("DC_GetDevicesResponse", GroupEnum.DirectConnectExtendedCommands, CommandType.ServerResponse, typeof(GetDevicesResponse), null);
            // The add templates differ only in caption and deviceType. UniqueDeviceId,
            // remoteLocation and tcpPort are left empty or zero for the caller to fill.
            addCommand("DC_AddFunlineDeviceRequest", GroupEnum.DirectConnectExtendedCommands, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"DC_AddFunlineDeviceRequest\", \"UniqueDeviceId\": \"\", \"Parameters\": { \"deviceType\": \"GATAccess\", \"remoteLocation\": \"\", \"tcpPort\": 0 } }");
            addCommand("DC_AddFunlineDeviceResponse", GroupEnum.DirectConnectExtendedCommands, CommandType.ServerResponse, typeof(GenericResponse), null);
            addCommand("DC_AddCardReaderDeviceRequest", GroupEnum.DirectConnectExtendedCommands, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"DC_AddCardReaderDeviceRequest\", \"UniqueDeviceId\": \"\", \"Parameters\": { \"deviceType\": \"GATWriter6000F\", \"remoteLocation\": \"\", \"tcpPort\": 0 } }");
            addCommand("DC_AddCardReaderDeviceResponse", GroupEnum.DirectConnectExtendedCommands, CommandType.ServerResponse, typeof(GenericResponse), null);
            addCommand("DC_RemoveDeviceRequest", GroupEnum.DirectConnectExtendedCommands, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"DC_RemoveDeviceRequest\", \"UniqueDeviceId\": \"\" }");
            addCommand("DC_RemoveDeviceResponse", GroupEnum.DirectConnectExtendedCommands, CommandType.ServerResponse, typeof(GenericResponse), null);

            // Terminals (lockers and gates)
            addCommand("FL_StartRequest", GroupEnum.IFunlineCommandsSection, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"FL_StartRequest\", \"UniqueDeviceId\": \"\" }");
            addCommand("FL_StartResponse", GroupEnum.IFunlineCommandsSection, CommandType.ServerResponse, typeof(GenericResponse), null);
            addCommand("FL_StopRequest", GroupEnum.IFunlineCommandsSection, CommandType.ClientRequest, typeof(GenericRequest),
                "{ \"Caption\": \"FL_StopRequest\", \"UniqueDeviceId\": \"\" }");
            addCommand("FL_StopResponse", GroupEnum.IFunlineCommandsSection, CommandType.ServerResponse, typeof(GenericResponse), null);
            // Here the server asks and the client answers, so the request has no template and the
            // response has one.
            addCommand("FL_CardIdentificationRequest", GroupEnum.IFunlineEventsSection, CommandType.ServerRequest, typeof(GenericRequest), null);
            // Unless the caller changes them, the answer says not authorized and no immediate
            // release. Both flags are JSON strings here, not booleans.
            addCommand("FL_CardIdentificationResponse", GroupEnum.IFunlineEventsSection, CommandType.ClientResponse, typeof(GenericResponse),
                "{ \"Caption\": \"FL_CardIdentificationResponse\", \"RequestId\": \"{RequestId}\", \"Parameters\": { \"IsAuthorized\": \"false\", \"ReleaseImmediately\": \"false\" } }");

            // Card readers
            addCommand("CR_CardDetectedNotification", GroupEnum.ICardReaderEventsSection, CommandType.ServerNotification, typeof(GenericNotification), null);
        }

        /// <summary>
        /// Returns null for a caption that is not in the table.
        /// </summary>
        public Command FindCommand(string commandId)
        {
            Command command;
            // The null check is needed because TryGetValue throws on a null key, which is what a
            // missing Caption produces.
            if (commandId != null && _commands.TryGetValue(commandId, out command))
                return command;
            return null;
        }

        /// <summary>
        /// The class is chosen by the caption. An unknown caption is read as a notification,
        /// response or request according to its IsNotification and IsResponse fields.
        /// </summary>
        public CommandBase CreateCommandFromJson(string json)
        {
            // Parsed with the same settings as the typed read, so date-like strings stay strings
            // here too. Malformed JSON throws from this line.
            JObject jsonObject = JsonConvert.DeserializeObject<JObject>(json, JsonSettings);
            // A missing or null Caption casts to null and falls through to the flag checks.
            Command command = FindCommand((string)jsonObject["Caption"]);
            Type commandClass;
            // Example: an unknown caption with IsResponse true becomes GenericResponse. If
            // IsNotification is also true, it is checked first and wins. With neither flag set,
            // the command becomes GenericRequest.
            if (command != null)
                commandClass = command.CommandClass;
            else if ((bool?)jsonObject["IsNotification"] == true)
                commandClass = typeof(GenericNotification);
            else if ((bool?)jsonObject["IsResponse"] == true)
                commandClass = typeof(GenericResponse);
            else
                commandClass = typeof(GenericRequest);

            // The text is deserialized a second time into the chosen class rather than converting
            // the JObject.
            return CreateCommandFromJson(json, commandClass);
        }

        public CommandBase CreateCommandFromJson(string json, Type commandType)
        {
            // The cast throws InvalidCastException if commandType does not derive from
            // CommandBase.
            return (CommandBase)JsonConvert.DeserializeObject(json, commandType, JsonSettings);
        }

        public string CreateJsonFromCommand(CommandBase command)
        {
            // The JSON comes from the command's own Serialize, not from JsonSettings here.
            return command.Serialize();
        }

        /// <summary>
        /// Commands that only the server sends get a template holding just their caption.
        /// </summary>
        private void addCommand(string id, GroupEnum group, CommandType commandType, Type commandClass, string template)
        {
            // Example: id FL_StartResponse gives { "Caption": "FL_StartResponse" }.
            if (template == null)
                template = "{ \"Caption\": \"" + id + "\" }";
            // Dictionary.Add throws on a duplicate caption, so two entries sharing one would make
            // the constructor fail.
            _commands.Add(id, new Command(id, group, commandType, commandClass, template));
        }
    }
}
