using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Driver for a barcode scanner that types its data as keystrokes. Keys are watched with a
    /// message filter on this application's message loop: a run of characters whose key presses
    /// are no more than MaxTimeBetweenKeys milliseconds apart and that ends with the terminating
    /// character is a scan; anything typed more slowly is ordinary typing and is ignored.
    /// </summary>
    public class DriverKeyboardWedge : KeyboardWedge, IDriver, IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_CHAR = 0x0102;

        private readonly StringBuilder _buffer = new StringBuilder();
        private int _lastKeyTick;
        private Regex _characterMask;
        private Regex _inputMask;

        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        /// <summary>
        /// Prepares the masks from the settings. The loader calls this while validating, so an
        /// invalid mask fails the configuration load.
        /// </summary>
        public void Initialize()
        {
            // CharacterMask is a pattern a scanned character must match to be kept (e.g. "[0-9A-Z]"
            // drops everything else); InputMask is a pattern the whole barcode must match (e.g.
            // "^[0-9]{8}$").
            _characterMask = this.CharacterMask == string.Empty ? null : new Regex(this.CharacterMask);
            _inputMask = this.InputMask == string.Empty ? null : new Regex(this.InputMask);
            _buffer.Length = 0;
        }

        #region IDriver Members

        public void DeviceInitialize()
        {
            try
            {
                this.Initialize();
            }
            catch (ArgumentException ex)
            {
                throw new DriverInitialisationFailure("Keyboard Wedge - invalid mask: " + ex.Message);
            }
            Application.AddMessageFilter(this);
        }

        public void DeviceTerminate()
        {
            Application.RemoveMessageFilter(this);
        }

        public override string GetDeviceDetails()
        {
            return string.Format("Keyboard Wedge {0}", this.ScannerNumber);
        }

        #endregion

        #region IMessageFilter Members

        /// <summary>
        /// Never consumes a message: the keys still reach the focused control.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN)
            {
                int now = Environment.TickCount;
                // A pause longer than the limit means the keys so far were typed by hand.
                if (_buffer.Length > 0 && unchecked(now - _lastKeyTick) > this.MaxTimeBetweenKeys)
                {
                    _buffer.Length = 0;
                }
                _lastKeyTick = now;
            }
            else if (m.Msg == WM_CHAR)
            {
                Receive((char)m.WParam.ToInt64());
            }
            return false;
        }

        #endregion

        #region Private Methods

        private void Receive(char c)
        {
            if (unchecked(Environment.TickCount - _lastKeyTick) > this.MaxTimeBetweenKeys)
            {
                // A character without a recent key press (e.g. pasted text) starts afresh.
                _buffer.Length = 0;
            }
            _buffer.Append(c);
            string data = _buffer.ToString();

            if (!data.EndsWith(this.TerminatingCharacter, StringComparison.Ordinal))
            {
                return;
            }
            _buffer.Length = 0;

            data = data.Substring(0, data.Length - this.TerminatingCharacter.Length);
            if (this.KeyboardWedgeStartSentinel != string.Empty)
            {
                int start = data.IndexOf(this.KeyboardWedgeStartSentinel, StringComparison.Ordinal);
                if (start < 0)
                {
                    return;
                }
                data = data.Substring(start + this.KeyboardWedgeStartSentinel.Length);
            }
            if (this.KeyboardWedgeEndSentinel != string.Empty)
            {
                if (!data.EndsWith(this.KeyboardWedgeEndSentinel, StringComparison.Ordinal))
                {
                    RaiseBarcodeError("End sentinel not received");
                    return;
                }
                data = data.Substring(0, data.Length - this.KeyboardWedgeEndSentinel.Length);
            }
            if (data.Length == 0)
            {
                return;
            }

            if (_characterMask != null)
            {
                StringBuilder masked = new StringBuilder();
                foreach (char ch in data)
                {
                    if (_characterMask.IsMatch(ch.ToString()))
                    {
                        masked.Append(ch);
                    }
                }
                data = masked.ToString();
            }
            if (_inputMask != null && !_inputMask.IsMatch(data))
            {
                RaiseBarcodeError("Barcode does not match the input mask: " + data);
                return;
            }

            if (this.OnBarcodeReceived != null)
            {
                this.OnBarcodeReceived(this, new BarcodeReceivedEventArgs(this, data, this.ScannerNumber));
            }
        }

        private void RaiseBarcodeError(string message)
        {
            if (this.OnBarcodeError != null)
            {
                this.OnBarcodeError(this, new BarcodeErrorEventArgs(this, message));
            }
        }

        #endregion
    }
}
