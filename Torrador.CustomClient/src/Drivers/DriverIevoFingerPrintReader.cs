/*
 * Keeps a TCP connection to the fingerprint controller on a background thread and turns each line
 * it sends into a barcode event, or into an error event if the line is malformed. DeviceInitialize
 * starts the listener thread. DeviceTerminate clears the shared _running flag and closes whichever
 * client is current, so a blocked connect or read ends and the loop can exit. Listen owns the
 * connect, read and retry cycle and hands each trimmed line to Receive. Receive validates the line
 * and chooses the scanner number. Connection problems are logged on every attempt but shown to the
 * user only once per outage.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Ievo fingerprint controller with two readers (one per gate direction). The controller at
    /// IpAddress:IpPort sends one ASCII line per identification, "reader,userId", where reader is
    /// 1 or 2; the user id is raised as a barcode with ScannerNumber1 for reader 1 and
    /// ScannerNumber2 for reader 2. A lost connection is retried every few seconds.
    /// </summary>
    public class DriverIevoFingerPrintReader : IevoFingerPrintReader, IDriver, ISupportsNotifyMessage
    {
        /// <summary>
        /// Used both as the pause between connection attempts and as the longest DeviceTerminate
        /// waits for the listener thread to finish.
        /// </summary>
        private const int RECONNECT_DELAY_MS = 5000;

        private Thread _thread;
        private TcpClient _client;
        /// <summary>
        /// Written by the thread calling DeviceTerminate and read by the listener loop, hence
        /// volatile.
        /// </summary>
        private volatile bool _running;

        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;
        public event NotifyUserMessageHandler OnNotifyMessage;

        #region IDriver Members

        public void DeviceInitialize()
        {
            _running = true;
            _thread = new Thread(Listen);
            // A background thread does not keep the process alive if DeviceTerminate is never
            // called.
            _thread.IsBackground = true;
            _thread.Name = "IevoFingerPrintReader";
            _thread.Start();
        }

        public void DeviceTerminate()
        {
            _running = false;
            // Taken into a local because the listener replaces _client on each attempt; closing it
            // makes a blocked Connect or ReadLine end so the loop sees _running is false.
            TcpClient client = _client;
            if (client != null)
            {
                client.Close();
            }
            if (_thread != null)
            {
                // The wait is bounded; the reference is dropped whether or not the thread has
                // ended.
                _thread.Join(RECONNECT_DELAY_MS);
                _thread = null;
            }
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Ievo Fingerprint Reader {0}:{1}", this.IpAddress, this.IpPort);
        }

        public override string GetDeviceDescription()
        {
            // Address and port, each followed by a semicolon.
            return this.IpAddress + ";" + this.IpPort.ToString() + ";";
        }

        #endregion

        #region Private Methods

        private void Listen()
        {
            bool reportedDown = false;
            while (_running)
            {
                try
                {
                    _client = new TcpClient();
                    _client.Connect(this.IpAddress, this.IpPort);
                    AddLog(string.Format("Connected to {0}:{1}", this.IpAddress, this.IpPort));
                    // Reset on each successful connect so that a later outage is reported to the
                    // user again.
                    reportedDown = false;
                    using (StreamReader reader = new StreamReader(_client.GetStream(), Encoding.ASCII))
                    {
                        string line;
                        // ReadLine returns null when the controller closes the connection; control
                        // then logs, closes and retries after the delay.
                        while (_running && (line = reader.ReadLine()) != null)
                        {
                            Receive(line.Trim());
                        }
                    }
                    AddLog("Connection closed by the reader");
                }
                catch (Exception ex)
                {
                    // An exception after _running went false comes from DeviceTerminate closing
                    // the socket, so the loop ends without logging or notifying.
                    if (!_running)
                    {
                        break;
                    }
                    AddLog("Connection error: " + ex.Message);
                    // The user is told once per outage, not on every retry.
                    if (!reportedDown)
                    {
                        reportedDown = true;
                        DisplayMessageToUser(string.Format("Cannot connect to fingerprint reader at {0}:{1}. {2}", this.IpAddress, this.IpPort, ex.Message));
                    }
                }
                finally
                {
                    // Runs on every path, including the break above, so each attempt's client is
                    // closed before the next one is created.
                    _client.Close();
                }
                if (_running)
                {
                    Thread.Sleep(RECONNECT_DELAY_MS);
                }
            }
        }

        private void Receive(string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            AddLog("Received: " + line);

            string[] parts = line.Split(',');
            // For example, "2, 00123" splits into "2" and " 00123"; after trimming it is raised as
            // "00123" with ScannerNumber2. "3,5", "1,2,3" and "1," all raise an error instead.
            if (parts.Length != 2 || (parts[0].Trim() != "1" && parts[0].Trim() != "2") || parts[1].Trim().Length == 0)
            {
                if (OnBarcodeError != null)
                {
                    OnBarcodeError(this, new BarcodeErrorEventArgs(this, "Unrecognised fingerprint reader message: " + line));
                }
                return;
            }

            string scannerNumber = parts[0].Trim() == "1" ? this.ScannerNumber1 : this.ScannerNumber2;
            if (OnBarcodeReceived != null)
            {
                OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, parts[1].Trim(), scannerNumber));
            }
        }

        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("Ievo Fingerprint Reader", message));
            }
        }

        private void AddLog(string message)
        {
            try
            {
                Utility.AddToLogFile(this.Logfile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " >> " + message);
            }
            catch
            {
            }
        }

        #endregion
    }
}
