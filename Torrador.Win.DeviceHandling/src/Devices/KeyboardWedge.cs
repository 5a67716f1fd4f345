/*
 * Describes a barcode scanner that types into the keyboard. It is configured by masks, a
 * terminating character, a maximum gap between keystrokes, start and end sentinels and a scanner
 * number. Only the TerminatingCharacter setter does any work: it turns the escaped text for a
 * newline or carriage return into the real control character. Every other property stores its
 * value unchanged.
 */
namespace Torrador.Win.DeviceHandling.Devices
{
    public class KeyboardWedge : Device, IProvidesBarcodes
    {
        private string m_CharacterMask = string.Empty;
        private string m_InputMask = string.Empty;
        /// <summary>
        /// Defaults to a real carriage return, the same value the setter produces from the escaped
        /// form.
        /// </summary>
        private string m_TerminatingCharacter = "\r";
        /// <summary>
        /// Defaults to 50.
        /// </summary>
        private int m_MaxTimeBetweenKeys = 50;
        private string m_KeyboardWedgeStartSentinel = string.Empty;
        private string m_KeyboardWedgeEndSentinel = string.Empty;
        private string m_ScannerNumber = string.Empty;

        public KeyboardWedge()
        {
            DeviceName = "BarcodeScanner";
            DeviceDriver = "KeyboardWedge";
        }

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_KEYBOARDWEDGE;
        }

        public string CharacterMask
        {
            get { return m_CharacterMask; }
            set { m_CharacterMask = value; }
        }

        public string InputMask
        {
            get { return m_InputMask; }
            set { m_InputMask = value; }
        }

        public string TerminatingCharacter
        {
            get { return m_TerminatingCharacter; }
            set
            {
                // Both checks look for a backslash followed by a letter, written once as an
                // escaped literal and once as a verbatim one. For example, the two characters
                // backslash and n become a single newline. Any other value, null included, is
                // stored as given.
                if (value == "\\n")
                {
                    value = "\n";
                }
                if (value == @"\r")
                {
                    value = "\r";
                }
                m_TerminatingCharacter = value;
            }
        }

        public int MaxTimeBetweenKeys
        {
            get { return m_MaxTimeBetweenKeys; }
            set { m_MaxTimeBetweenKeys = value; }
        }

        public string KeyboardWedgeStartSentinel
        {
            get { return m_KeyboardWedgeStartSentinel; }
            set { m_KeyboardWedgeStartSentinel = value; }
        }

        public string KeyboardWedgeEndSentinel
        {
            get { return m_KeyboardWedgeEndSentinel; }
            set { m_KeyboardWedgeEndSentinel = value; }
        }

        public string ScannerNumber
        {
            get { return m_ScannerNumber; }
            set { m_ScannerNumber = value; }
        }

        public virtual event BarcodeReceivedHandler OnBarcodeReceived;
        public virtual event BarcodeErrorHandler OnBarcodeError;

        public virtual void RequestBarcodeScan()
        {
        }
    }
}
