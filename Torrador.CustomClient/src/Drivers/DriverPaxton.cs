/*
 * Connects the device framework to a Paxton access-control controller. DeviceInitialize gets an
 * IPaxton from PaxtonBuilder, connects it with the configured host, port, login and log file, then
 * subscribes to card swipes. Each swipe is passed on as a barcode event carrying the card and gate
 * numbers as strings. ProcessGateList asks the controller to monitor each non-exit gate, and
 * OpenGate opens a door for GateOpenTime. Both rely on the connection made in DeviceInitialize and
 * released in DeviceTerminate, and they report failures through OnNotifyMessage and the log file.
 */
using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Plugins.Paxton;
using System.IO;

namespace Torrador.CustomClient.Drivers
{
    public class DriverPaxton : Torrador.Win.DeviceHandling.Devices.Paxton, IDriver, ISupportsNotifyMessage
    {
        #region Events

        /// <summary>
        /// Raised only by DisplayMessageToUser, which passes subscribers a title and the error
        /// text.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        #endregion

        #region Members

        private List<GateItem> _gates;
        private IPaxton _paxton;

        #endregion

        #region Base Override Methods

        public void DeviceInitialize()
        {
            try
            {
                // Getting and connecting the instance share one try, so any failure from either is
                // rethrown as DriverInitialisationFailure carrying only the message text.
                this._paxton = PaxtonBuilder.GetPaxton();

                this._paxton.Connect(this.Host, this.Port, this.LoginName, this.Password, this.Logfile);
            }
            catch (System.Exception e)
            {
                throw new DriverInitialisationFailure(e.Message);
            }

            // Reached only after a successful connect, so a failed initialisation leaves no swipe
            // handler attached.
            this._paxton.OnPaxtonCardSwipped += new PaxtonCardSwippedHandler(_paxton_OnPaxtonCardSwipped);
        }

        void _paxton_OnPaxtonCardSwipped(object sender, PaxtonCardSwippedEventArgs args)
        {
            int cardNo = args.CardNo;
            int gateNo = args.GateNo;

            // With no subscriber the swipe is dropped and not logged.
            if (this.OnBarcodeReceived != null)
            {
                this.AddLog(string.Format("Sending Card Swipe to server. Card No: {0} Gate No: {1}", cardNo, gateNo));
                // Both numbers become plain decimal strings; for example card 1234 at gate 2 is
                // sent as ("1234", "2").
                this.OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, Convert.ToString(cardNo), Convert.ToString(gateNo)));
            }
        }

        public void DeviceTerminate()
        {
            // The null check lets terminate be called more than once, and clearing the field means
            // gate calls need a new DeviceInitialize.
            if (this._paxton != null)
            {
                this._paxton.CleanUp();
                this._paxton = null;
            }
        }

        public override string ToFriendlyName()
        {
            return "Paxton Access Control";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Paxton Access Control {0}:{1}", this.Host, this.Port);
        }

        public override string GetDeviceDescription()
        {
            // Host and port end with semicolons; for example host "gatehost" with port 10001 gives
            // "gatehost;10001;".
            return this.Host + ";" + this.Port.ToString() + ";";
        }

        public override void OpenGate(string gateNumber)
        {
            this.AddLog(string.Format("Open Gate Recieved: {0}", gateNumber));
            int number;
            // A gate number that is not an integer, such as "A1", never reaches the controller;
            // the user is told instead.
            if (int.TryParse(gateNumber, out number))
            {
                // GateOpenTime is passed with the door number, and a false result from the
                // controller is reported to the user.
                if (!this._paxton.OpenGate(number, this.GateOpenTime))
                {
                    this.DisplayMessageToUser("Paxton", "OpenDoor failed");
                    return;
                }
            }
            else
            {
                this.DisplayMessageToUser("Paxton", "Gate Number should be integer value");
            }
        }

        public override void ProcessGateList(List<GateItem> gates)
        {
            this.AddLog("Processing Gate List");

            this._gates = gates;

            foreach (GateItem gateItem in gates)
            {
                // Exit gates are not registered for monitoring.
                if (!gateItem.IsExit)
                {
                    string doorNumberString = gateItem.GateNumber;
                    int doorNumber;
                    // A bad or unmonitorable door gets its own message, but the loop goes on with
                    // the remaining gates.
                    if (!int.TryParse(doorNumberString, out doorNumber))
                    {
                        this.DisplayMessageToUser("Paxton - Error", string.Format("Error parsing door number {0}", doorNumberString));
                    }
                    else
                    {
                        if (!this._paxton.MonitorGate(doorNumber))
                        {
                            this.DisplayMessageToUser("Paxton - Error", string.Format("Failed to monitor Door {0}", doorNumberString));
                        }
                    }
                }
            }
        }

        public override bool HasGateNumber(string gateNumber)
        {
            // Every gate number is accepted here; numeric checks happen later in OpenGate.
            return true;
        }

        #endregion

        #region Helpers

        private void DisplayMessageToUser(string title, string message)
        {
            if (this.OnNotifyMessage != null)
            {
                this.OnNotifyMessage(this, new NotifyUserMessageEventArgs(title, message));
            }
            // The message is logged whether or not anyone handles the notification.
            this.AddLog(message);
        }

        private void AddLog(string message)
        {
            // With no log file configured, nothing is written.
            if (this.Logfile == string.Empty)
            {
                return;
            }

            // Each message opens the file, appends one line prefixed with the local time, and
            // closes it. Any I/O error, including a null path, is swallowed, so logging never
            // interrupts device handling.
            try
            {
                StreamWriter writer = File.AppendText(this.Logfile);
                writer.WriteLine(System.DateTime.Now.ToString() + ": " + message);
                writer.Close();
                writer.Dispose();
            }
            catch
            {
            }
        }

        #endregion
    }
}
