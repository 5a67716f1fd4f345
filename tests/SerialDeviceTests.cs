/*
 * Drives the device drivers end to end. Each test builds devices from an XML fragment, optionally
 * initializes them, and wraps them in a CustomClientProgram whose sent messages are collected. It
 * then feeds key presses, program messages or port data, and asserts on what was sent or what was
 * written to the device side. Start must run before Receive, DataReceived or a test dialog,
 * because they read _program and _devices. Serial tests pair each driver with a Pty, whose
 * background reader collects the driver's writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// Keyboard-wedge, serial and USB devices through the program: the devices are loaded from a devices XML and
    /// started, requests go to CustomClientProgram, and what it sends is collected from OnMessageSent. Serial ports
    /// are socat pty pairs named /dev/ttyS&lt;N&gt;; opening them under Mono needs the ptyshim preloaded (LD_PRELOAD).
    /// DataReceived never fires under Mono, so after the device side writes, the driver's handler is called.
    /// </summary>
    public class SerialDeviceTests : IDisposable
    {
        /// <summary>
        /// Messages the program sent for a device, in send order; tests compare them through Text.
        /// </summary>
        private readonly List<Message> _sent = new List<Message>();
        /// <summary>
        /// Disposed in the order added, when the test ends.
        /// </summary>
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        /// <summary>
        /// Only drivers initialized by Start(string); uninitialized ones are never terminated by
        /// Dispose.
        /// </summary>
        private readonly List<IDriver> _started = new List<IDriver>();
        private DeviceCollection _devices;
        private CustomClientProgram _program;

        [Fact]
        public void KeyboardWedge_FastKeysBecomeOneBarcode_SlowKeysDoNot()
        {
            DriverKeyboardWedge wedge = (DriverKeyboardWedge)Start(Wedge)[0];
            // All keys arrive together; the mask [0-9] drops a and B, leaving 123456, which
            // matches the six-digit input mask.
            Type(wedge, "%12a34B56?\r", 0);
            // 120 ms between keys exceeds MaxTimeBetweenKeys of 50, so this run sends no message
            // at all.
            Type(wedge, "%654321?\r", 120);

            Assert.Equal("BARCODE 123456 4 False", Text(Assert.Single(_sent)));
        }

        [Fact]
        public void KeyboardWedge_SentinelsAndInputMaskDecideWhatIsAScan()
        {
            DriverKeyboardWedge wedge = (DriverKeyboardWedge)Start(Wedge)[0];
            Type(wedge, "654321?\r", 0);   // no start sentinel: ordinary typing
            // Has the start sentinel but no ? before the terminator, so an end-sentinel error is
            // sent.
            Type(wedge, "%654321\r", 0);
            // Five digits pass the character mask but fail ^[0-9]{6}$, so an input-mask error is
            // sent.
            Type(wedge, "%54321?\r", 0);

            Assert.Equal(new[] { "BARCODEERROR End sentinel not received", "BARCODEERROR Barcode does not match the input mask: 54321" },
                _sent.Select(Text));
            // Replace alters both the character mask and the input mask into unclosed bracket
            // patterns; loading must then fail, with the exception checked by type name.
            Assert.Equal("ConfigurationException", Record.Exception(() => Load(Wedge.Replace("[0-9]", "[0-9"))).GetType().Name);
        }

        [Fact]
        public void SerialBarcodeReader_RequestDoesNothing_TestDialogSendsBarcode()
        {
            // Not initialized, so no port is opened and the port name need not exist.
            Start(SerialReader("/dev/ttyS-none"), false);
            // A barcode request to the reader is expected to send nothing back.
            Receive(2, "REQUESTBARCODE");
            Assert.Empty(_sent);

            // Arranged before DeviceTest, which shows the dialog and returns once the dialog
            // closes.
            OnTestDialog(f => { f.Controls["txtBarcode"].Text = "TEST-1"; ((Button)f.Controls["btnBarcodeTest"]).PerformClick(); });
            ((IDriverTestable)_devices[0]).DeviceTest();
            Assert.Equal("BARCODE TEST-1 7 False", Text(Assert.Single(_sent)));
            ((IDriver)_devices[0]).DeviceTerminate();   // at exit every driver is stopped, also one whose port never opened
        }

        [Fact]
        public void SerialBarcodeReader_SeparatorScannerNumberAndMemberNumber()
        {
            Start(SerialReader("/dev/ttyS-none"), false);
            // Receive is private, so raw port text is passed to it by reflection, bypassing the
            // port.
            foreach (string data in new[] { "ST12345|3EN\r", "ST999EN\r", "12345" })
                _devices[0].GetType().GetMethod("Receive", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_devices[0], new object[] { data });

            // Traced: ST and EN are stripped and | splits 12345 from scanner 3; with no separator,
            // the configured scanner 7 is used; text without the \r terminator is an error.
            Assert.Equal(new[] { "BARCODE 12345 3 True", "BARCODE 999 7 True", "BARCODEERROR Terminating character not received" }, _sent.Select(Text));
        }

        [Fact]
        public void Nortech_OpenGateBarcodeLineAndTestDialog()
        {
            Pty pty = Own(new Pty());
            Start("<GateController Id='3' Driver='Nortech'><PortName>" + pty.Port + "</PortName><GateList>1,2</GateList><GateOpenTime>5</GateOpenTime></GateController>");

            // Gate 2 with GateOpenTime 5 gives G, the gate, a colon, the open time as two digits
            // and \r, which is six characters.
            Receive(3, "OPENGATE", "GATENUMBER", "2");
            Assert.Equal("G2:05\r", pty.Read(6));
            // An R line gives barcode 998877, with its gate 1 reported as the scanner number.
            DataReceived(pty, "R1:998877\r");
            Assert.Equal("BARCODE 998877 1 False", Text(Assert.Single(_sent)));
            // The dialog's open-gate button is expected to write the gate 1 command with the same
            // open time.
            OnTestDialog(f => ((Button)f.Controls["btnOpenGateTest"]).PerformClick());
            ((IDriverTestable)_devices[0]).DeviceTest();
            Assert.Equal("G1:05\r", pty.Read(6));
        }

        [Fact]
        public void Nortech_PartialLinesWaitForTheTerminator_BadLinesAreErrors()
        {
            Pty pty = Own(new Pty());
            Start("<GateController Id='3' Driver='Nortech'><PortName>" + pty.Port + "</PortName></GateController>");
            // Fed piece by piece: the stray * yields nothing, and R3:12 waits until 34\r completes
            // it. R1:111\rR2:2 yields one barcode while R2:2 waits for 22\r. Each of the last
            // three complete lines breaks one format rule.
            foreach (string data in new[] { "*", "R3:12", "34\r", "R1:111\rR2:2", "22\r", "X1:55\r", "Ra:55\r", "R123\r" })
                DataReceived(pty, data);

            Assert.Equal(new[] { "BARCODE 1234 3 False", "BARCODE 111 1 False", "BARCODE 222 2 False", "BARCODEERROR Nortech message does not start with 'R' (message=X1:55)",
                "BARCODEERROR Nortech message gate number not numeric (message=Ra:55)", "BARCODEERROR Nortech message does not include colon (message=R123)" },
                _sent.Select(Text));
        }

        [Fact]
        public void GateKickers_OpenGateGoesToTheKickerOfThatGate_MultiKickerSendsTheGate()
        {
            Pty gate1 = Own(new Pty()), gate2 = Own(new Pty()), multi = Own(new Pty());
            Start("<GateKicker Id='4' Driver='GateKicker'><PortName>" + gate1.Port + "</PortName><GateNumber>1</GateNumber></GateKicker>"
                + "<GateKicker Id='5' Driver='GateKicker'><PortName>" + gate2.Port + "</PortName><GateNumber>2</GateNumber></GateKicker>"
                + "<GateKickerMulti Id='6' Driver='GateKickerMulti'><PortName>" + multi.Port + "</PortName></GateKickerMulti>");

            // Addressed to device 4, yet the kicker configured for gate 2 (device 5) writes o; the
            // gate number, not the device id, picks the kicker.
            Receive(4, "OPENGATE", "GATENUMBER", "2");
            // The multi kicker writes g, the gate number and \r\n.
            Receive(6, "OPENGATE", "GATENUMBER", "3");
            Assert.Equal("o", gate2.Read(1));
            Assert.Equal("g3\r\n", multi.Read(4));
            // Gate 1's kicker must stay silent; the short 300 ms wait returns whatever arrived,
            // here nothing.
            Assert.Equal("", gate1.Read(1, 300));

            ((IDriverTestable)_devices[0]).DeviceTest();
            // Only the multi kicker's test reads the gate from the dialog's txtGateNo; the single
            // kicker's test above opened gate 1 without it.
            OnTestDialog(f => { f.Controls["txtGateNo"].Text = "5"; ((Button)f.Controls["btnOpenGateTest"]).PerformClick(); });
            ((IDriverTestable)_devices[2]).DeviceTest();
            Assert.Equal("o", gate1.Read(1));
            Assert.Equal("g5\r\n", multi.Read(4));
        }

        [Fact]
        public void GateKicker_FirstKickerHoldingTheGateOpensIt_NoneHoldingItOpensNothing()
        {
            DeviceCollection devices = new DeviceCollection();
            // Device ids follow the count, 1 to 3, holding gates 1, 2 and 2.
            foreach (string gate in new[] { "1", "2", "2" })
                devices.Add(new RecordingKicker { DeviceId = devices.Count + 1, GateNumber = gate });
            Start(devices);

            // Gate 2 is held by devices 2 and 3, but only device 2 records it; gate 9 matches no
            // kicker and records nothing.
            Receive(1, "OPENGATE", "GATENUMBER", "2");
            Receive(1, "OPENGATE", "GATENUMBER", "9");
            Assert.Equal(new[] { "", "2", "" }, devices.Select(d => string.Concat(((RecordingKicker)d).Opened)));
        }

        [Fact]
        public void TillDrawers_SerialWritesPopCode_DaisyChainedPrintsDrawerCodeOnItsPrinter()
        {
            Pty pty = Own(new Pty());
            Start("<TillDrawer Id='7' Driver='SerialTillDrawer'><PortName>" + pty.Port + "</PortName><PopCode>27,112,0,25,120</PopCode></TillDrawer>"
                + "<TillDrawer Id='9' Driver='DaisyChainedTillDrawer' ParentId='8' />");
            // Added after Start, so parent 8 is in the collection by the time drawer 9 is opened.
            RecordingPrinter printer = new RecordingPrinter { DeviceId = 8, TillDrawerCode = "27,112,1,60,120" };
            _devices.Add(printer);

            Receive(7, "OPENDRAWER");
            ((IDriverTestable)_devices[0]).DeviceTest();
            Receive(9, "OPENDRAWER");
            ((IDriverTestable)_devices[1]).DeviceTest();
            // Drawer 7 opened twice, by message and by test, each time writing its five pop-code
            // characters: 10 in all.
            Assert.Equal("\x1bp\0\x19x\x1bp\0\x19x", pty.Read(10));
            // Drawer 9 prints its parent's TillDrawerCode, with 60 becoming <, once per opening.
            Assert.Equal(new[] { "\x1bp\x01<x", "\x1bp\x01<x" }, printer.Printed);
        }

        [Fact]
        public void ByteCodes_AreCommaSeparatedDecimalBytes()
        {
            // Each decimal becomes one character of that code, so 27,112,0,25,120 gives five
            // characters.
            Assert.Equal("\x1bp\0\x19x", new SerialTillDrawer { PopCode = "27,112,0,25,120" }.PopCodeAscii);
            Assert.Equal("", new SerialTillDrawer { PopCode = "" }.PopCodeAscii);
            // With a semicolon there is no comma to split on, so 27;112 fails to parse as a
            // number.
            Assert.Throws<FormatException>(() => new SerialTillDrawer { PopCode = "27;112" }.PopCodeAscii);
        }

        [Fact]
        public void ApgDrawer_OpensThroughThePlugIn_AndShowsTheDrawersDisplayString()
        {
            string folder = Pump.TempDir(), workingFolder = Environment.CurrentDirectory;
            try
            {
                // The builder loads the plug-in from the working folder, which is the exe's folder when started as the README says.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // A folder that does not exist, for which initialization is expected to fail.
                Environment.SetEnvironmentVariable("APG_DRAWER_DIR", Path.Combine(folder, "absent"));
                // Loaded but not started, so the failing driver is not added to _started.
                DriverAPGUSBTillDrawer absent = (DriverAPGUSBTillDrawer)Load(Apg)[0];
                Assert.Throws<DriverInitialisationFailure>(() => absent.DeviceInitialize());

                Environment.SetEnvironmentVariable("APG_DRAWER_DIR", folder);
                Start(Apg);
                // Opening the drawer is expected to add exactly one line to the file opened in the
                // plug-in folder.
                Receive(10, "OPENDRAWER");
                Assert.Single(File.ReadAllLines(Path.Combine(folder, "opened")));
                Assert.Equal("Cash Drawer # APG0001 (F/W v1.0) Version 1.2.3.4", _devices[0].GetDeviceDetails());
            }
            finally
            {
                // Restored so later tests, which run one at a time, see the original working
                // folder and no plug-in folder.
                Environment.CurrentDirectory = workingFolder;
                Environment.SetEnvironmentVariable("APG_DRAWER_DIR", null);
            }
        }

        #region Devices and program

        /// <summary>
        /// Keys must come within 50 ms of each other. A scan lies between % and ?, ends at \r,
        /// keeps only digits, must then be exactly six digits, and reports scanner 4.
        /// </summary>
        private const string Wedge = "<BarcodeScanner Id='1' Driver='KeyboardWedge'><TerminatingCharacter>\\r</TerminatingCharacter>"
            + "<MaxTimeBetweenKeys>50</MaxTimeBetweenKeys><KeyboardWedgeStartSentinel>%</KeyboardWedgeStartSentinel>"
            + "<KeyboardWedgeEndSentinel>?</KeyboardWedgeEndSentinel><CharacterMask>[0-9]</CharacterMask>"
            + "<InputMask>^[0-9]{6}$</InputMask><ScannerNumber>4</ScannerNumber></BarcodeScanner>";

        private const string Apg = "<APGUSBTillDrawer Id='10' Driver='APGUSBTillDrawer' />";

        private static string SerialReader(string port)
        {
            // Reader 2 takes text between ST and EN ended by \r, with an optional scanner number
            // after |; otherwise it uses scanner 7 and flags member numbers.
            return "<BarcodeScanner Id='2' Driver='SerialPort'><PortName>" + port + "</PortName><TerminatingCharacter>\\r</TerminatingCharacter>"
                + "<MaxTimeBetweenChars>50</MaxTimeBetweenChars><SerialPortStartSentinel>ST</SerialPortStartSentinel>"
                + "<SerialPortEndSentinel>EN</SerialPortEndSentinel><ScannerNumberSeparator>|</ScannerNumberSeparator>"
                + "<ScannerNumber>7</ScannerNumber><IsMemberNo>true</IsMemberNo></BarcodeScanner>";
        }

        private static DeviceCollection Load(string devicesXml)
        {
            return ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
        }

        /// <summary>Loads and starts the devices as the program does, and builds the program around them.</summary>
        private DeviceCollection Start(string devicesXml, bool initialize = true)
        {
            DeviceCollection devices = Load(devicesXml);
            if (initialize)
            {
                foreach (IDriver driver in devices)
                {
                    // A driver that throws here is not added to _started, and the exception fails
                    // the test.
                    driver.DeviceInitialize();
                    _started.Add(driver);
                }
            }
            return Start(devices);
        }

        private DeviceCollection Start(DeviceCollection devices)
        {
            // A control with a created handle, given to the program as its invoker; it is owned so
            // it is disposed with the test.
            Control invoker = Own(new Control());
            invoker.CreateControl();
            _devices = devices;
            _program = new CustomClientProgram(devices, invoker);
            // Messages with a device id of zero or less are left out of _sent.
            _program.OnMessageSent += m => { if (m.DeviceId > 0) _sent.Add(m); };
            return devices;
        }

        private void Receive(int deviceId, string subject, params string[] nameValues)
        {
            Message message = new Message(deviceId, subject);
            // Values come as name, value pairs; an odd count throws at nameValues[i + 1].
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            // Called directly, in place of the communicator delivering an incoming message.
            _program.Communicator_MessageReceived(message);
        }

        private static string Value(Message message, string name)
        {
            return message.MessageParameters[name].Value;
        }

        private static string Text(Message m)
        {
            // Barcode messages become subject, number, scanner and member flag; others become
            // subject and error text, e.g. BARCODEERROR End sentinel not received.
            return m.Subject == "BARCODE"
                ? string.Join(" ", m.Subject, Value(m, "BARCODENUMBER"), Value(m, "SCANNERNUMBER"), Value(m, "ISMEMBERNO"))
                : m.Subject + " " + Value(m, "ERRORMSG");
        }

        /// <summary>Key presses as the message loop hands them to the wedge's filter, gapMs apart.</summary>
        private static void Type(DriverKeyboardWedge wedge, string keys, int gapMs)
        {
            foreach (char key in keys)
            {
                // The gap comes before every key, the first included, so keys are at least gapMs
                // apart.
                Thread.Sleep(gapMs);
                // WM_KEYDOWN then WM_CHAR, each carrying the character as wParam, as one key press
                // reaches the filter.
                foreach (int msg in new[] { 0x0100, 0x0102 })
                {
                    System.Windows.Forms.Message m = System.Windows.Forms.Message.Create(IntPtr.Zero, msg, (IntPtr)key, IntPtr.Zero);
                    wedge.PreFilterMessage(ref m);
                }
            }
        }

        /// <summary>Acts on the next test dialog once it shows (its modal loop runs this timer).</summary>
        private static void OnTestDialog(Action<frmBarcodeScanTest> act)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Ticks run on the UI thread while the dialog's modal loop pumps; until a visible
                // dialog exists, a tick does nothing.
                frmBarcodeScanTest form = Application.OpenForms.OfType<frmBarcodeScanTest>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Disposed before acting, so the action runs only once.
                timer.Dispose();
                // Closing in finally ends the modal loop, so DeviceTest returns even when the
                // action throws.
                try { act(form); }
                finally { form.Close(); }
            };
            timer.Start();
        }

        /// <summary>The device side writes; once the bytes wait at the port, the driver's DataReceived handler runs.</summary>
        private void DataReceived(Pty pty, string data)
        {
            Device driver = _devices[0];
            // The port is a private field; its BytesToRead shows when the written data has
            // arrived.
            SerialPort port = (SerialPort)driver.GetType().GetField("_port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
            pty.Write(data);
            // Latin-1 maps characters to bytes one to one, so data.Length bytes are awaited.
            Assert.True(Pump.Until(() => port.BytesToRead >= data.Length, 5000), "data did not reach the port");
            // The private handler is invoked with the port as sender and null event args.
            driver.GetType().GetMethod("_port_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(driver, new object[] { port, null });
        }

        private T Own<T>(T item) where T : IDisposable
        {
            _owned.Add(item);
            return item;
        }

        public void Dispose()
        {
            // Terminates only the drivers Start initialized.
            _started.ForEach(d => d.DeviceTerminate());
            (_program?.Communicator as IDisposable)?.Dispose();
            _owned.ForEach(o => o.Dispose());
        }

        private class RecordingKicker : GateKicker
        {
            /// <summary>
            /// Gate numbers passed to OpenGate, in call order.
            /// </summary>
            public readonly List<string> Opened = new List<string>();
            /// <summary>
            /// Records the gate instead of writing to a port, so no serial port is needed.
            /// </summary>
            public override void OpenGate(string gateNumber) { Opened.Add(gateNumber); }
        }

        private class RecordingPrinter : ReceiptPrinter
        {
            public readonly List<string> Printed = new List<string>();
            /// <summary>
            /// Records the text instead of printing it.
            /// </summary>
            public override void PrintText(string text) { Printed.Add(text); }
        }

        #endregion

        /// <summary>
        /// A socat pty pair: the program's side is linked as /dev/ttyS&lt;N&gt; (so the drivers' port checks find it), the
        /// device's side is read and written here.
        /// </summary>
        private sealed class Pty : IDisposable
        {
            /// <summary>
            /// Code page 28591, ISO-8859-1, maps each byte 0 to 255 to the character with the same
            /// code and back, so control bytes such as 27 survive the round trip.
            /// </summary>
            private static readonly Encoding Bytes = Encoding.GetEncoding(28591);
            private readonly Process _socat;
            private readonly FileStream _device;
            private readonly StringBuilder _read = new StringBuilder();
            private readonly string _devicePath;
            public readonly string Port;

            public Pty()
            {
                // Looks for the shim among the libraries mapped into this process, and fails with
                // build instructions when it is absent.
                Assert.True(File.ReadAllText("/proc/self/maps").Contains("ptyshim"),
                    "SerialPort.Open on a pty needs socat and LD_PRELOAD=libptyshim.so (gcc -shared -fPIC -o libptyshim.so ../shared/ptyshim.c -ldl)");
                Random random = new Random();
                // Random.Next's upper bound is exclusive, so names run from ttyS100 to ttyS999;
                // one that already exists is skipped.
                do Port = "/dev/ttyS" + random.Next(100, 1000); while (File.Exists(Port));
                _devicePath = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
                // Both ends are raw with echo off, so bytes pass unchanged and writes are not
                // echoed back.
                _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + _devicePath) { UseShellExecute = false });
                Assert.True(SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(_devicePath), 5000), "socat made no pty pair");
                _device = new FileStream(_devicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                // The background reader collects everything the program writes until the stream
                // ends, or until it fails once disposed.
                new Thread(() =>
                {
                    byte[] buffer = new byte[256];
                    try
                    {
                        for (int n; (n = _device.Read(buffer, 0, buffer.Length)) > 0;)
                            lock (_read) _read.Append(Bytes.GetString(buffer, 0, n));
                    }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
            }

            /// <summary>What the program wrote, once count characters are there (or the wait ends).</summary>
            public string Read(int count, int timeoutMs = 5000)
            {
                // Waits for at least count characters, then returns and clears everything
                // buffered, which may be more than count; on timeout it returns what arrived,
                // possibly nothing.
                Pump.Until(() => { lock (_read) return _read.Length >= count; }, timeoutMs);
                lock (_read)
                {
                    string text = _read.ToString();
                    _read.Clear();
                    return text;
                }
            }

            public void Write(string data)
            {
                byte[] bytes = Bytes.GetBytes(data);
                _device.Write(bytes, 0, bytes.Length);
                // Flushed so the bytes reach the pty at once.
                _device.Flush();
            }

            public void Dispose()
            {
                // Kill throws InvalidOperationException when socat has already exited.
                try { _socat.Kill(); } catch (InvalidOperationException) { }
                _socat.WaitForExit(2000);
                _device.Dispose();
                File.Delete(Port);          // killed socat leaves its links
                File.Delete(_devicePath);
            }
        }
    }
}
