/*
 * Bridges a networked card-reader client to the host application's gate and barcode model.
 * DeviceInitialize builds the client, wires its events, starts a cleanup timer and connects. An
 * identification request on an exit gate can be answered at once. Any other request is recorded
 * per device with a 2500 ms deadline and passed on as a barcode whose gate is the device id. The
 * host then answers through OpenGate or OpenGateWithReleaseOption, which reply to that device's
 * pending request and clear it, and the timer denies any request still pending after its deadline.
 * The gate list is replaced and read under a lock, and readers work on a copy.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Gantner;

namespace Torrador.CustomClient.Drivers
{
    public class DriverGantner : Torrador.Win.DeviceHandling.Devices.Gantner, IDriver, IHasExtraConfig, IProvidesBarcodes, ISupportsNotifyMessage
    {
        public const string Default_Devices_File = "gantner_devices.xml";
        /// <summary>
        /// Antenna value that, on an exit gate, lets the card out with no further checks; it is
        /// compared as a string against the request's AntennaNumber.
        /// </summary>
        public const string Antenna_2 = "2";

        /// <summary>
        /// Holds the pending identification request per device id; it is set when a request is
        /// handed to the host and reset to Guid.Empty once answered or timed out.
        /// </summary>
        DeviceRequestLinkCollection _links = new DeviceRequestLinkCollection();
        /// <summary>
        /// Milliseconds the host has to answer a recorded request before the cleanup timer denies
        /// it.
        /// </summary>
        int _timeout = 2500;
        /// <summary>
        /// Cleanup tick interval in milliseconds, so a request can wait up to roughly 3000 ms (2500
        /// + 500) before it is denied.
        /// </summary>
        int _intervalCleanup = 500;
        Timer _timerCleanup;
        /// <summary>
        /// Guards _gates, which SetGates replaces as a whole while isGateExit reads it through
        /// GetGatesSafe.
        /// </summary>
        object _gatesLock = new object();
        List<GateItem> _gates;

        GantnerClient _gantnerClient;
        public event NotifyUserMessageHandler OnNotifyMessage;
        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        /// <summary>
        /// Swaps in the caller's list reference without copying it, so later changes the caller
        /// makes to that list are seen by readers.
        /// </summary>
        public void SetGates(List<GateItem> gates)
        {
            lock (_gatesLock)
            {
                _gates = gates;
            }
        }

        /// <summary>
        /// Returns a new list holding the same gate items and never returns null; an unset gate
        /// list gives an empty list, and callers can iterate it without holding the lock.
        /// </summary>
        public List<GateItem> GetGatesSafe()
        {
            lock (_gatesLock)
            {
                List<GateItem> gatesCopy = new List<GateItem>();
                if (_gates == null)
                {
                    return gatesCopy;
                }

                foreach (var gate in _gates)
                {
                    gatesCopy.Add(gate);
                }

                return gatesCopy;
            }
        }

        /// <summary>
        /// Order matters here. The devices file is ensured first, so a file problem fails before
        /// any connection is tried. The event handlers are attached before Connect, so
        /// initialization steps and errors raised while connecting reach the user.
        /// </summary>
        public void DeviceInitialize()
        {
            string devicesFileFullName = getConfiguredDevicesFileFullName();

            _gantnerClient = new GantnerClient(this.IpAddress,
                                               this.Port,
                                               this.Password,
                                               this.ClientName,
                                               devicesFileFullName);

            _gantnerClient.ErrorOccurred += new EventHandler<Win.DeviceHandling.Gantner.ErrorOccuredEventArgs>(_client_ErrorOccurred);
            _gantnerClient.ClientDisconnected += new EventHandler<EventArgs>(_client_ClientDisconnected);
            _gantnerClient.CardIdentificationRequest += new EventHandler<Win.DeviceHandling.Gantner.CardIdentificationRequestEventArgs>(_client_CardIdentificationRequest);
            _gantnerClient.CardDetected += new EventHandler<Win.DeviceHandling.Gantner.CardDetectedEventArgs>(_client_CardDetected);
            _gantnerClient.InitializationStepOccurred += new EventHandler<Win.DeviceHandling.Gantner.InitializationStepEventArgs>(_gantnerClient_InitializationStepOccurred);

            // Starts the expiry sweep for pending requests; a Windows Forms timer ticks on the UI
            // thread's message loop.
            _timerCleanup = new Timer();
            _timerCleanup.Tick += new EventHandler(_timerCleanup_Tick);
            _timerCleanup.Interval = _intervalCleanup;
            _timerCleanup.Enabled = true;

            try
            {
                // A false result and any exception both end as DriverInitialisationFailure; the
                // first catch rethrows the failure from a false Connect unchanged, so the generic
                // catch doesn't wrap it again.
                if (!_gantnerClient.Connect())
                {
                    throw new DriverInitialisationFailure(string.Format(UI.Strings.GANTNER_CONNECTIONFAILURE,
                        this.IpAddress,
                        this.Port));
                }
            }
            catch (DriverInitialisationFailure)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(string.Format(UI.Strings.GANTNER_CONNECTIONFAILURE_GENERIC,
                                    this.IpAddress,
                                    this.Port,
                                    ex.Message));
            }
        }

        void _gantnerClient_InitializationStepOccurred(object sender, InitializationStepEventArgs e)
        {
            raiseNotifyClient("GAT Connect", e.Message);
        }

        void _client_ClientDisconnected(object sender, EventArgs e)
        {
            raiseNotifyClient("GAT Connect", "Connection Lost");
        }

        /// <summary>
        /// A plain card detection carries no request to answer, so the barcode is raised with an
        /// empty gate and nothing is recorded in _links.
        /// </summary>
        void _client_CardDetected(object sender, CardDetectedEventArgs e)
        {
            string cardNo = formatCardNo(e.CardNo);

            if (OnBarcodeReceived != null)
            {
                OnBarcodeReceived.Invoke(this, new BarcodeReceivedEventArgs(this, cardNo, ""));
            }
        }

        void _client_ErrorOccurred(object sender, Win.DeviceHandling.Gantner.ErrorOccuredEventArgs e)
        {
            raiseNotifyClient("GAT Connect", e.Error);
        }

        /// <summary>
        /// Exit gates can be decided here without the host: antenna 2 opens with the exit text and
        /// immediate release, and any other antenna is refused when the locker is in use. All other
        /// requests, including exit gates with a free locker, are recorded with a deadline and
        /// forwarded as a barcode so the host can open or let the timer deny.
        /// </summary>
        void _client_CardIdentificationRequest(object src, CardIdentificationRequestEventArgs args)
        {
            if (isGateExit(args.DeviceId))
            {
                if (args.AntennaNumber == Antenna_2)
                {
                    _gantnerClient.SendCardIdentificationResponse(args.RequestId, true, TextExitAllowed, true);
                    return;
                }
                else
                {
                    if (args.LockerInUse)
                    {
                        _gantnerClient.SendCardIdentificationResponse(args.RequestId, false, TextLockerInUse, false);
                        return;
                    }
                }
            }

            // The deadline is a time of day, so a request at 10:00:00.000 expires at 10:00:02.500.
            _links.SetLastRequest(args.DeviceId,
                     args.RequestId, DateTime.Now.TimeOfDay.Add(TimeSpan.FromMilliseconds(_timeout)));

            string cardNo = formatCardNo(args.CardNo);

            if (OnBarcodeReceived != null)
            {
                OnBarcodeReceived.Invoke(this, new BarcodeReceivedEventArgs(this, cardNo, args.DeviceId));
            }
        }

        /// <summary>
        /// Disables the timer while sweeping so ticks don't overlap, and re-enables it in finally
        /// even after an error, which is shown in a message box.
        /// </summary>
        private void _timerCleanup_Tick(object sender, EventArgs e)
        {
            try
            {
                _timerCleanup.Enabled = false;

                foreach (DeviceRequestLink link in _links)
                {
                    // Already answered or timed out.
                    if (link.RequestId == Guid.Empty)
                    {
                        continue;
                    }

                    // Past the deadline, the device gets an access-denied answer and its link is
                    // cleared, so it is denied only once.
                    if (link.ExpiresAt.CompareTo(DateTime.Now.TimeOfDay) < 0)
                    {
                        SendCardIdentificationResponse(link.DeviceId, false, TextAccessDenied, false);
                        link.RequestId = Guid.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                _timerCleanup.Enabled = true;
            }
        }

        /// <summary>
        /// Either field may still be null if DeviceInitialize failed early, hence the checks.
        /// </summary>
        public void DeviceTerminate()
        {
            if (_timerCleanup != null)
                _timerCleanup.Dispose();
            if (_gantnerClient != null)
                _gantnerClient.Dispose();
        }

        public override string ToFriendlyName()
        {
            return UI.Strings.FRIENDLYNAME_GANTNER;
        }

        public override string GetDeviceDetails()
        {
            return string.Format(UI.Strings.DETAILS_GANTNER, this.IpAddress, this.Port);
        }

        public override string GetDeviceDescription()
        {
            return this.IpAddress + ":" + this.Port.ToString() + ":" + "";
        }

        public void ExtraConfigure()
        {
            using (frmConfiguration configuration = new frmConfiguration())
            {
                configuration.InitializeMe(_gantnerClient);
                configuration.ShowDialog();
            }
        }

        public string ExtraConfigLabel { get { return "Configure"; } }

        /// <summary>
        /// Opens only if the gate has a pending request, using the entry text and immediate
        /// release; with no pending request nothing is sent.
        /// </summary>
        public override void OpenGate(string gateNumber)
        {
            SendCardIdentificationResponse(gateNumber, true, TextEntryAllowed, true);
        }

        /// <summary>
        /// Same as OpenGate but with the exit text and a caller-chosen release flag.
        /// </summary>
        public override void OpenGateWithReleaseOption(string gateNumber, bool releaseImmediately)
        {
            SendCardIdentificationResponse(gateNumber, true, TextExitAllowed, releaseImmediately);
        }

        public override void ProcessGateList(List<GateItem> gates)
        {
            SetGates(gates);
        }

        /// <summary>
        /// Every gate number is claimed, so matching a gate to this driver doesn't depend on the
        /// gate list.
        /// </summary>
        public override bool HasGateNumber(string gateNumber)
        {
            return true;
        }

        /// <summary>
        /// Answers the most recent pending request of gateNumber, which is a device id, and clears
        /// it so a later OpenGate or the timer can't answer it again; with no pending request the
        /// call does nothing.
        /// </summary>
        void SendCardIdentificationResponse(string gateNumber, bool authroized, string texts, bool releaseImmediately)
        {
            DeviceRequestLink lastRequest = _links.GetLastRequest(gateNumber);
            Guid requestId = lastRequest.RequestId;
            if (requestId != Guid.Empty)
            {
                _gantnerClient.SendCardIdentificationResponse(requestId, authroized, texts, releaseImmediately);
                lastRequest.RequestId = Guid.Empty;
            }
        }

        /// <summary>
        /// Makes sure the devices file exists, creating it empty if needed, before its path goes to
        /// the client; any file error becomes DriverInitialisationFailure.
        /// </summary>
        private string getConfiguredDevicesFileFullName()
        {
            string filename = Utility.GetGantnerConfiguredDevicesFileFullName();

            try
            {
                if (File.Exists(filename) == false)
                {
                    System.IO.File.WriteAllText(filename, "");
                }
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(
                    string.Format("Error accessing GAT file.Details {0}",
                      ex.Message));
            }

            return filename;
        }

        /// <summary>
        /// Parses the card number as a decimal 64-bit integer and returns it in upper-case hex,
        /// e.g. "255" gives "FF" and "3054" gives "BEE". A non-numeric value throws
        /// FormatException.
        /// </summary>
        private string formatCardNo(string cardNo)
        {
            return Convert.ToInt64(cardNo).ToString("X");
        }

        private void raiseNotifyClient(string title, string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage.Invoke(this, new NotifyUserMessageEventArgs(title, message));
            }
        }

        /// <summary>
        /// Uses the first gate with this number in a snapshot of the list; unknown gates count as
        /// non-exit.
        /// </summary>
        bool isGateExit(string gateNumber)
        {
            List<GateItem> gates = GetGatesSafe();
            if (gates == null)
            {
                return false;
            }

            bool isExit = false;
            foreach (GateItem g in gates)
            {
                if (g.GateNumber == gateNumber)
                {
                    isExit = g.IsExit;
                    break;
                }
            }

            return isExit;
        }
    }
}
