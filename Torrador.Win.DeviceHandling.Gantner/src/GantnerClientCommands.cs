using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Gantner.Commands;
using Torrador.Win.DeviceHandling.Gantner.Controllers;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public partial class GantnerClient
    {
        /// <summary>
        /// Every request or response received is reported as activity. Card identification
        /// requests and the answers to add-device requests also raise their own events.
        /// </summary>
        private void processCommandRecieved(CommandBase command)
        {
            string jsonReceived = MainController.CommandController.CreateJsonFromCommand(command);
            raiseActivityHappened(jsonReceived, true);

            switch (command.Caption)
            {
                case "FL_CardIdentificationRequest":
                    if (CardIdentificationRequest != null)
                    {
                        // The request's own Id is what SendCardIdentificationResponse must answer.
                        GenericRequest req = command as GenericRequest;
                        CardIdentificationRequest(this, new CardIdentificationRequestEventArgs
                        {
                            CardNo = Convert.ToString(getParameter(req.Parameters, "CardUniqueNumber")),
                            DeviceId = req.UniqueDeviceId,
                            RequestId = req.Id,
                            LockerInUse = Convert.ToBoolean(getParameter(req.Parameters, "LockerInUse")),
                            AntennaNumber = Convert.ToString(getParameter(req.Parameters, "AntennaNumber"))
                        });
                    }
                    break;
                case "DC_AddFunlineDeviceResponse":
                case "DC_AddCardReaderDeviceResponse":
                    if (AddDeviceResponse != null)
                    {
                        AddDeviceResponse(this, new GenericResponseEventArgs((GenericResponse)command));
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null for a missing key. Values are strings, booleans or numbers as sent.
        /// </summary>
        private static object getParameter(Dictionary<string, object> parameters, string key)
        {
            object value = null;
            if (parameters != null)
                parameters.TryGetValue(key, out value);
            return value;
        }
    }
}
