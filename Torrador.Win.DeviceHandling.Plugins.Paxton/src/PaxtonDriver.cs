/*
 * Bridges a Net2 access-control server to Torrador gates. Connect opens an OemClient and logs in
 * as a named operator. It then reads the doors whose names are numbers into a gate table and
 * subscribes to access events. Each incoming event of type AccessDeniedInvalidCard is mapped from
 * its door address to a Torrador gate number and raised as OnPaxtonCardSwipped with the card
 * number. MonitorGate and OpenGate go the other way, turning a Torrador gate number into a door
 * address for the client. Connect must run first, because the event handler, MonitorGate and
 * OpenGate all rely on the client and gate table it sets up; CleanUp disposes the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paxton.Net2.OemClientLibrary;
using IEventView = Paxton.Net2.OemClientLibrary.IEventView;

namespace Torrador.Win.DeviceHandling.Plugins.Paxton
{
    public class PaxtonDriver : IPaxton
    {
        private string _logFile;
        /// <summary>
        /// Gate table filled once by LoadGates during Connect; both lookups scan it linearly and
        /// take the first match.
        /// </summary>
        private List<PaxtonGate> _torradorGates = new List<PaxtonGate>();
        private OemClient   _net2Client;
        /// <summary>
        /// Only events whose EventType equals this value become card-swipe notifications; every
        /// other event is only logged.
        /// </summary>
        private const short AccessDeniedInvalidCard = 23;

        #region Properties
        /// <summary>
        /// Carries the card number and the Torrador gate number, not the door address.
        /// </summary>
        public event PaxtonCardSwippedHandler OnPaxtonCardSwipped;
        #endregion

        public bool Connect(string host, int port, string userName, string password, string logFile)
        {
            _logFile = logFile;

            // Connection problems are read from LastErrorMessage right after construction and
            // rethrown as a plain Exception.
            _net2Client = new OemClient(host, port);

            // Check connection
            if (_net2Client.LastErrorMessage != null)
            {
                throw new Exception(_net2Client.LastErrorMessage);
            }

            // 29/11/12 Paxton doesn't allow us to validate with a direct username/password combination.
            // We need to find the correct operator for the username, then authenticate with it.

            bool authenticated = false;

            // The operator list maps id to name. Only the first operator whose name equals
            // userName exactly (case-sensitive) is tried, and a null result from AuthenticateUser
            // counts as failure.
            Dictionary<int, string> users = _net2Client.GetListOfOperators().UsersDictionary();
            foreach (int id in users.Keys)
            {
                if (users[id] == userName)
                {
                    authenticated = (_net2Client.AuthenticateUser(id, password) != null);
                    break;
                }
            }

            // Also reached when no operator has that name, so an unknown user and a wrong password
            // give the same message.
            if (!authenticated)
            {
                throw new Exception("Error connecting with Paxton. Authentication Failure!");
            }


            // 19/11/12 We need to read the gates so we can relate them to the event when it comes back.
            LoadGates();

            // Subscribed only after LoadGates, so the first event can already be matched to a
            // gate.
            _net2Client.Net2AccessEvent += new OemClient.Net2AcuEventHandler(_net2Client_Net2AccessEvent);

            return true;
        }

        #region _net2Client_Net2AccessEvent
        /// <summary>
        /// Example: a door named "7" at address 1234 is loaded as gate 7. An event of type 23 with
        /// Address 1234 and card 5555 then raises OnPaxtonCardSwipped with card 5555 and gate 7.
        /// </summary>
        void _net2Client_Net2AccessEvent(object sender, IEventView e)
        {
            AddLog($"Net2Access Event Received:{Environment.NewLine}{Serialize(e)}");

            // 19/11/12 We need to see if this is a door we're interested in.
            if (e.EventType == AccessDeniedInvalidCard)
            {
                // Events carry the Paxton door address, so lookup is by PaxtonId, not TorradorId.
                PaxtonGate g = GetGateByPaxton(e.Address);
                if (g != null)
                {
                    int card = e.CardNumber;
                    int gate = g.TorradorId;

                    if (OnPaxtonCardSwipped != null)
                    {
                        OnPaxtonCardSwipped(this, new PaxtonCardSwippedEventArgs(card, gate));
                    }
                }
                else
                {
                    // Events from doors missing from the table, such as doors with non-numeric
                    // names, are logged and dropped.
                    AddLog($@"Net2Access Event - Door '{e.Address}' with ACU not found");
                }
            }            
        }
        #endregion

        #region MonitorGate
        /// <summary>
        /// Returns false without calling the controller when the Torrador gate number was not loaded.
        /// </summary>
        public bool MonitorGate(int gateId)
        {
            PaxtonGate g = GetGate(gateId);
            if (g == null)
            {
                AddLog($@"Monitor Door Failed - Door '{gateId}' not found");
                return false;
            }

            AddLog($@"Monitoring Door '{gateId}'");
            // The controller is addressed by the door address, and its returned flag is passed
            // back unchanged.
            return _net2Client.MonitorAcu(g.PaxtonId);            
        }
        #endregion

        #region OpenGate
        public bool OpenGate(int gateId, int openTime)
        {
            PaxtonGate g = GetGate(gateId);
            if (g != null)
            {
                AddLog($@"Opening Door '{g.PaxtonId}'");
                // openTime is forwarded to OpenDoor unchanged.
                return (_net2Client.OpenDoor(g.PaxtonId, openTime));
            }

            AddLog($@"Door '{gateId}' not found");

            return false;
        }
        #endregion

        #region GetGate
        private PaxtonGate GetGate(int torradorId)
        {
            // With duplicate Torrador numbers, the first door read wins.
            return _torradorGates.FirstOrDefault(l => l.TorradorId == torradorId);
        }
        #endregion

        #region GetGateByPaxton
        private PaxtonGate GetGateByPaxton(int paxtonId)
        {
            // Used for incoming events; if two doors share an address, the first one loaded wins.
            return _torradorGates.FirstOrDefault(l => l.PaxtonId == paxtonId);
        }
        #endregion

        #region LoadGates
        // 19/11/12 We need the list of gates to check which Paxton gate triggered the event.
        private void LoadGates()
        {
            // Doors are read only here, so doors added on the server after Connect are not known
            // to this driver.
            var doors = _net2Client.ViewDoors().DoorsList();

            foreach (var d in doors)
            {
                int torradorId;
                string name = d.Name;
                int paxtonId = d.Address;

                // TryParse with default styles also accepts surrounding spaces and a sign, so "
                // 12" and "-3" become gates 12 and -3.
                if (int.TryParse(name, out torradorId))
                {
                    PaxtonGate g = new PaxtonGate(torradorId, paxtonId);
                    _torradorGates.Add(g);
                    AddLog($@"Reading Door '{name}'");
                }
                else
                {
                    AddLog($@"Door '{name}' is not numeric - ignored by Torrador");
                }
            }
        }
        #endregion

        #region CleanUp
        public void CleanUp()
        {
            AddLog("CleanUp");
            // Setting the field to null makes a second CleanUp call do nothing.
            if (_net2Client != null)
            {
                AddLog("Cleaning up");
                _net2Client.Dispose();
                _net2Client = null;
            }
        }
        #endregion

        #region Serialize
        /// <summary>
        /// Used only for log output; a null event logs as an empty block.
        /// </summary>
        private string Serialize(IEventView eventView)
        {
            if (eventView == null)
            {
                return string.Empty;
            }

            return "" +
            @"AcuStatus:" + Convert.ToString(eventView.AcuStatus) + Environment.NewLine +
            @"Address:" + Convert.ToString(eventView.Address) + Environment.NewLine +
            @"Card Number:" + Convert.ToString(eventView.CardNumber) + Environment.NewLine +
            @"Details:" + eventView.Details +
            @"DeviceName:" + eventView.DeviceName +
            @"EventDate:" + eventView.EventDate +
            @"EventDateTime:" + eventView.EventDateTime.ToString() + Environment.NewLine +
            @"EventDescription:" + eventView.EventDescription +
            @"EventId:" + Convert.ToString(eventView.EventId) + Environment.NewLine +
            @"EventSubDescription:" + eventView.EventSubDescription +
            @"EventSubTyp:" + Convert.ToString(eventView.EventSubType) + Environment.NewLine +
            @"EventSubTypeEnumerated:" + eventView.EventSubTypeEnumerated.ToString() + Environment.NewLine +
            @"EventTime:" + eventView.EventTime +
            @"EventType:" + Convert.ToString(eventView.EventType) + Environment.NewLine +
            @"EventTypeDescription:" + eventView.EventTypeDescription +
            @"EventTypeEnumerated:" + eventView.EventTypeEnumerated.ToString() + Environment.NewLine +
            @"InputId:" + Convert.ToString(eventView.InputId) + Environment.NewLine +
            @"IoBoardId:" + Convert.ToString(eventView.IoBoardId) + Environment.NewLine +
            @"LinkedEvent:" + Convert.ToString(eventView.LinkedEvent) + Environment.NewLine +
            @"OnLineInd:" + Convert.ToString(eventView.OnLineInd) + Environment.NewLine +
            @"OutputId:" + Convert.ToString(eventView.OutputId) + Environment.NewLine +
            @"SubAddress:" + Convert.ToString(eventView.SubAddress) + Environment.NewLine +
            @"UserId:" + Convert.ToString(eventView.UserId) + Environment.NewLine +
            @"Username:" + eventView.Username;
        }
        #endregion

        #region AddLog
        private void AddLog(string message)
        {
            // An empty path turns logging off. The file is opened, appended to and closed for each
            // message, with a local-time timestamp. Any exception is swallowed, so a logging
            // failure never reaches the caller.
            if (_logFile == string.Empty) { return; }

            try
            {
                StreamWriter log = File.AppendText(_logFile);
                log.WriteLine(DateTime.Now + ": " + message);
                log.Close();
                log.Dispose();
            }
            catch
            {

            }
        }
        #endregion
    }
}
