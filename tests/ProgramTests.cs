/*
 * Starts the program the ways it is started in use and checks what the back office sees. RunMain
 * invokes Program.Main on the test thread, which reads the devices file named in the registry,
 * while Exit and InOwnLoop keep Windows Forms quits on this thread's loop. FileRig builds the
 * program over two files in a temp folder, with a FileCommunicatorServer as back office.
 * AppSettings and SavedRegistry hold the appSettings and registry values a test changes and
 * restore them on Dispose. Other links are reached through reflection on their private fields.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// The program from its start: the devices file, its links (file, messaging plug-in, VCCOM) and
    /// the messages it answers without a device. The back office is the other end of each link.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Two devices with ids 1 and 2; "\\r" is the literal pair backslash and r in the XML.
        /// </summary>
        internal const string SampleDevices = "<Devices><BarcodeScanner Id='1' Driver='KeyboardWedge'><TerminatingCharacter>\\r</TerminatingCharacter>"
            + "<MaxTimeBetweenKeys>50</MaxTimeBetweenKeys></BarcodeScanner><Camera Id='2' Driver='PhotoSelector' /></Devices>";

        private readonly string _dir = Pump.TempDir();
        /// <summary>
        /// Captured when xUnit builds the test object, before the test writes the registry, and
        /// restored in Dispose.
        /// </summary>
        private readonly SavedRegistry _registry = new SavedRegistry();

        public void Dispose()
        {
            _registry.Dispose();
        }

        [Fact]
        public void StartRunsTheLinkFromTheDevicesFileAndExitEndsIt()
        {
            File.WriteAllText(Path.Combine(_dir, "devices.xml"), SampleDevices);
            // The registry value is how Main finds the devices file.
            Utility.SetDevicesFileInRegistry(Path.Combine(_dir, "devices.xml"));
            // The settings give the program a file link on To.txt and From.txt, and the back
            // office server uses the same two files.
            using (FileRig.Settings(_dir))
            using (FileCommunicatorServer backOffice = new FileCommunicatorServer("BACKOFFICE", Path.Combine(_dir, "From.txt"), Path.Combine(_dir, "To.txt"), 50))
            {
                List<Message> received = new List<Message>();
                backOffice.OnMessageReceived += m => received.Add(m);
                backOffice.InitLink();
                // What the back office does while the program runs; Exit in the tray menu is Application.Exit.
                Control here = new Control();
                here.CreateControl();
                System.Windows.Forms.Timer script = new System.Windows.Forms.Timer { Interval = 100 };
                DateTime end = DateTime.Now.AddSeconds(15);
                bool asked = false;
                script.Tick += (s, e) =>
                {
                    // Ends the run once both NEWDEVICE messages have arrived, or after 15 s so a
                    // failing run still returns.
                    if (received.Count(m => m.Subject == "NEWDEVICE") == 2 || DateTime.Now > end)
                    {
                        script.Stop();
                        // The quit is posted to this thread, so it ends Main's loop and no other.
                        Exit(here);
                    }
                    else if (backOffice.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected && !asked)
                    {
                        asked = true;
                        backOffice.SendMessage(new Message(-1, "REQUESTDEVICES"));
                    }
                };
                script.Start();
                // Blocks until the quit posted by Exit ends Main's message loop.
                RunMain();
                script.Dispose();
                here.Dispose();

                Assert.Equal(new[] { "1", "2" }, received.Where(m => m.Subject == "NEWDEVICE").Select(m => m.MessageParameters["ID"].Value));
                // Exiting the program sends TERMINATELINK; if it never comes, the failure lists
                // every subject received.
                Assert.True(Pump.Until(() => received.Any(m => m.Subject == "TERMINATELINK")), string.Join(",", received.Select(m => m.Subject)));
            }
        }

        [Fact]
        public void StartReportsAMistakenOrMissingDevicesFileAndStops()
        {
            string file = Path.Combine(_dir, "devices.xml");
            Utility.SetDevicesFileInRegistry(file);
            List<string> texts = new List<string>();
            using (Dialogs.Answer(f => Dialogs.MessageBox(f, texts, DialogResult.OK)))
            {
                // No file exists yet, so the first run reports the missing file, with its path in
                // the text.
                RunMain();
                // A device without a Driver attribute.
                File.WriteAllText(file, "<Devices><Camera Id='2' /></Devices>");
                RunMain();
                // A driver name that matches no known driver.
                File.WriteAllText(file, "<Devices><Camera Id='2' Driver='Teleporter' /></Devices>");
                RunMain();
            }
            // Each run shows one box, answered OK, and Main returns instead of starting.
            Assert.Equal(3, texts.Count);
            Assert.Contains(file, texts[0]);
            Assert.Equal("There is no driver called 'Teleporter'.", texts[2]);
        }

        [Fact]
        public void LoaderChecksIdsAndTypesAndKeepsUnknownDriversOnlyWithoutValidation()
        {
            // ValidateXML returns the first error as text, or "" when the XML passes.
            Assert.Equal("The Id of the device with driver 'PhotoSelector' must be greater than zero.", Utility.ValidateXML("<Devices><Camera Id='0' Driver='PhotoSelector' /></Devices>"));
            Assert.Equal("The device with driver 'PhotoSelector' has no Id.", Utility.ValidateXML("<Devices><Camera Driver='PhotoSelector' /></Devices>"));
            Assert.Equal("The device type 'Camera' does not match the driver 'KeyboardWedge'.", Utility.ValidateXML("<Devices><Camera Id='1' Driver='KeyboardWedge' /></Devices>"));
            Assert.Equal("", Utility.ValidateXML(SampleDevices));

            // With validation off, Id 0 is kept, an unknown driver yields a plain Device, the
            // comment node is skipped and ParentId is read.
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices><!-- note --><Camera Id='0' ParentId='7' Driver='Teleporter' /></Devices>", false);
            Assert.Equal(typeof(Device), devices[0].GetType());
            Assert.Equal(7, devices[0].ParentDeviceId);
        }

        [Fact]
        public void FileLinkTestsItsQualityAndClearsDownTheOutputFile()
        {
            // Link tests are turned on, and clear-down with an interval of 400.
            using (FileRig rig = new FileRig(_dir, SampleDevices, true, "ConnectionTestEnabled", "Y", "FileCleardownEnabled", "Y", "FileCleardownInterval", "400"))
            {
                CommunicatorStatus status = rig.Program.Communicator.CommunicatorStatus;
                Assert.Equal("BACKOFFICE", status.ServerProgram);
                Assert.True(Pump.Until(() => status.PerformanceIndex > 0));
                // The output file is deleted and begins again with a link test.
                string output = Path.Combine(_dir, "From.txt");
                // CONNECTACKNOWLEDGE was written to From.txt when the link came up, so TESTLINK
                // without it shows that the file was removed and started again.
                Assert.True(Pump.Until(() => File.Exists(output) && File.ReadAllText(output).Contains("TESTLINK") && !File.ReadAllText(output).Contains("CONNECTACKNOWLEDGE")));
            }
        }

        [Fact]
        public void AnswersRequestsThatNeedNoDeviceAndResendsAnUnacknowledgedPaymentOnce()
        {
            using (FileRig rig = new FileRig(_dir, SampleDevices, true))
            {
                // An unknown subject gets no answer: nothing for it appears in the subject list
                // below.
                rig.Send("NOSUCHSUBJECT");
                rig.Send("REQUESTDEVICES");
                rig.Send("QUERYCONNECTIONSTATUS", "TOKENID", "tok-42");
                Message ack = rig.WaitFor("QUERYCONNECTIONSTATUSACK");
                Assert.Equal("tok-42", ack.MessageParameters["TOKENID"].Value);
                // Each device gives one NEWDEVICE carrying its ID and DRIVER, in device order.
                Assert.Equal(new[] { "1:KeyboardWedge", "2:PhotoSelector" }, rig.AtBackOffice.Where(m => m.Subject == "NEWDEVICE")
                    .Select(m => m.MessageParameters["ID"].Value + ":" + m.MessageParameters["DRIVER"].Value));
                // CONNECT and CONNECTACKNOWLEDGE come from the connect done in the FileRig
                // constructor.
                Assert.Equal(new[] { "CONNECT", "CONNECTACKNOWLEDGE", "NEWDEVICE", "NEWDEVICE", "QUERYCONNECTIONSTATUSACK" }, rig.AtBackOffice.Select(m => m.Subject));

                // A second CONNECT with RETRYPAYMENTMSG True turns payment retries on and is
                // acknowledged again.
                rig.Send("CONNECT", "PROGRAMNAME", "BACKOFFICE", "RETRYPAYMENTMSG", "True");
                Assert.True(Pump.Until(() => rig.AtBackOffice.Count(m => m.Subject == "CONNECTACKNOWLEDGE") == 2));
                Message payment = new Message(2, "PAYMENTRECEIVED");
                // The payment goes out through the program's link, and no PAYMENTMSGACK follows
                // it.
                rig.Program.Communicator.SendMessage(payment);
                // The resend arrives within 6 s, flagged IsRetry and carrying the first MsgId.
                Assert.True(Pump.Until(() => rig.AtBackOffice.Count(m => m.Subject == "PAYMENTRECEIVED") == 2, 6000));
                Message resent = rig.AtBackOffice.Last(m => m.Subject == "PAYMENTRECEIVED");
                Assert.True(resent.IsRetry);
                Assert.Equal(payment.MsgId, resent.MsgId);
            }
        }

        [Fact]
        public void PaymentAcknowledgementClearsOnlyTheResultItNames()
        {
            using (FileRig rig = new FileRig(_dir, SampleDevices, false))
            {
                // Reflection reads the private field that holds the payment message awaiting
                // acknowledgement.
                FieldInfo held = typeof(CustomClientProgram).GetField("_paymentMessagePrevious", BindingFlags.NonPublic | BindingFlags.Instance);
                Message payment = new Message(2, "TOKENGENERATED");
                rig.Program.Communicator.SendMessage(payment);
                Assert.Null(held.GetValue(rig.Program));    // nothing is held until CONNECT asks for retries

                // Receive bypasses the link, which is why the rig was built without connecting;
                // lowercase "true" also turns retries on.
                rig.Receive("CONNECT", "PROGRAMNAME", "BACKOFFICE", "RETRYPAYMENTMSG", "true");
                rig.Program.Communicator.SendMessage(payment);
                // The held message is still the TOKENGENERATED one after PAYMENTERROR is sent, and
                // after an ack with another id and one with no id.
                rig.Program.Communicator.SendMessage(new Message(2, "PAYMENTERROR"));
                rig.Receive("PAYMENTMSGACK", "ACKMSGID", Guid.NewGuid().ToString());
                rig.Receive("PAYMENTMSGACK");
                Assert.Equal(payment.MsgId, ((Message)held.GetValue(rig.Program)).MsgId);
                // Only an ack naming the held MsgId clears it.
                rig.Receive("PAYMENTMSGACK", "ACKMSGID", payment.MsgId.ToString());
                Assert.Null(held.GetValue(rig.Program));
            }
        }

        [Fact]
        public void MessagingLinkLoadsThePlugInAndAnswersWhatItsServiceReceives()
        {
            // This setting makes the program load its messaging link from
            // Torrador.Win.DeviceHandling.Comms.dll.
            using (new AppSettings("CommunicationMethod", Constants.MessagingService))
            using (Control invoker = new Control())
            {
                invoker.CreateControl();
                CustomClientProgram program = new CustomClientProgram(ConfigurationController.GetConfiguredDevices(SampleDevices, true), invoker);
                List<Message> sent = new List<Message>();
                program.OnMessageSent += m => sent.Add(m);
                CommunicatorBase link = program.Communicator;
                Assert.Equal("Torrador.Win.DeviceHandling.Comms.dll", Path.GetFileName(link.GetType().Assembly.Location));
                // The link's private service stands in for the back office: whatever it is handed
                // is received by the program.
                object service = link.GetType().GetField("_messageService", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
                try
                {
                    Message query = new Message(-1, "QUERYCONNECTIONSTATUS");
                    query.MessageParameters.Add(new MessageParameter("TOKENID", "t1"));
                    // Two serialized messages in one string are both read and answered in order.
                    service.GetType().GetMethod("SendMessage").Invoke(service, new object[] { Message.Serialize(new Message(-1, "REQUESTDEVICES")) + Message.Serialize(query) });
                    Assert.Equal(new[] { "NEWDEVICE", "NEWDEVICE", "QUERYCONNECTIONSTATUSACK" }, sent.Select(m => m.Subject));
                }
                finally
                {
                    // ShutDown runs in finally, so the service is released even when the assertion
                    // fails.
                    link.GetType().GetMethod("ShutDown").Invoke(link, null);
                }
            }
        }

        [Fact]
        public void VcComLinkExchangesSlicedMessagesWithAPeerAndLogsWhatItCannotRead()
        {
            string log = Path.Combine(_dir, "client.log");
            // Messages the link cannot read are written to this log.
            Utility.SetLogFileInRegistry(log);
            // A MaxMessageSize of 150 makes any longer message go out in slices.
            using (new AppSettings("CommunicationMethod", Constants.VcCom, "MaxMessageSize", "150"))
            using (Control invoker = new Control())
            {
                invoker.CreateControl();
                CustomClientProgram program = new CustomClientProgram(ConfigurationController.GetConfiguredDevices(SampleDevices, true), invoker);
                List<Message> atBackOffice = new List<Message>();
                // A back office session with a unique name, talking to the program's fixed name
                // Constants.Identifer.
                VcComSessionCommunicator backOffice = new VcComSessionCommunicator("CC_BO_" + Guid.NewGuid().ToString("N"), Constants.Identifer, invoker, 100, "", "", "", false);
                backOffice.OnMessageReceived += m => atBackOffice.Add(m);
                backOffice.InitLink();
                Assert.True(Pump.Until(() => program.ConnectionStatus == ConnectionStatus.Connected && backOffice.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected));

                // A raw session sends half a message straight to the program, which cannot parse
                // it and logs VCCOM_RECIEVE.
                using (VCCOMLib.VcComSessionClass raw = new VCCOMLib.VcComSessionClass())
                {
                    raw.SetName("CC_RAW_" + Guid.NewGuid().ToString("N"));
                    raw.SendToName(Constants.Identifer, "<message deviceid=\"1\" subject=\"BROKEN\"><parameters name=");
                }
                Message query = new Message(-1, "QUERYCONNECTIONSTATUS");
                // A 600-character token, far over 150, is sliced on the way there and back, and
                // comes back whole in the ack.
                query.MessageParameters.Add(new MessageParameter("TOKENID", new string('t', 600)));
                backOffice.SendMessage(new Message(-1, "REQUESTDEVICES"));
                backOffice.SendMessage(query);
                // The program's DoEvents before each request may answer the second one first.
                Assert.True(Pump.Until(() => atBackOffice.Any(m => m.Subject == "QUERYCONNECTIONSTATUSACK") && atBackOffice.Count(m => m.Subject == "NEWDEVICE") == 2));
                Assert.Equal(600, atBackOffice.Single(m => m.Subject == "QUERYCONNECTIONSTATUSACK").MessageParameters["TOKENID"].Value.Length);
                Assert.Contains("VCCOM_RECIEVE", File.ReadAllText(log));
                // Clearing the program ends the link with TERMINATELINK to the back office.
                program.ClearGracefully();
                Assert.True(Pump.Until(() => atBackOffice.Any(m => m.Subject == "TERMINATELINK")));
            }
        }

        /// <summary>
        /// What the tray menu's Exit (Application.Exit) does to the program's loop. Mono posts that
        /// quit to the first thread that used Windows Forms, which in this runner need not be the
        /// test's (where it would end another test's loop), so it is posted to this thread's loop.
        /// </summary>
        internal static void Exit(Control onThisThread)
        {
            // Reflection reaches Mono's internal Msg enum and XplatUI.PostMessage to post the quit
            // to this control's window, so only the loop on this thread receives it.
            Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
            typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null).Invoke(null, new object[] { onThisThread.Handle, Enum.ToObject(msg, 0x12), IntPtr.Zero, IntPtr.Zero });
        }

        /// <summary>
        /// Runs an action that may end in Application.Exit (a saving window) inside a loop of this
        /// thread whose main form takes that quit; any other loop would be ended by it.
        /// </summary>
        internal static void InOwnLoop(Action action)
        {
            // The action's exception is kept and rethrown after the loop ends, rather than thrown
            // inside the Tick handler.
            Exception error = null;
            using (Form host = new Form { ShowInTaskbar = false })
            using (System.Windows.Forms.Timer start = new System.Windows.Forms.Timer { Interval = 10 })
            {
                start.Tick += (s, e) =>
                {
                    // The timer stops itself first, so the action runs once, after the loop has
                    // started.
                    start.Stop();
                    try { action(); }
                    catch (Exception ex) { error = ex; }
                    // The action may already have closed the host; closing it ends the Run loop.
                    if (!host.IsDisposed)
                        host.Close();
                };
                start.Start();
                // host is the main form of this loop, so a quit from the action ends this loop and
                // no other.
                Application.Run(new ApplicationContext(host));
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs the program's Main on this thread, as the README's start command does, and puts the culture back.</summary>
        internal static void RunMain()
        {
            // Main sets both cultures from its saved settings, so they are put back in finally.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
            Pump.Until(() => false, 100);   // a quit left by an earlier Application.Exit would end the loop at once
            try
            {
                // Main is a non-public static method of Torrador.CustomClient.Program, so it is
                // invoked through reflection.
                typeof(CustomClientProgram).Assembly.GetType("Torrador.CustomClient.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }

    /// <summary>
    /// The program over the file link in a folder of its own, its drivers started as Main starts
    /// them, and a back office at the other end of the two files.
    /// </summary>
    internal sealed class FileRig : IDisposable
    {
        /// <summary>
        /// Messages the back office received, in arrival order.
        /// </summary>
        public readonly List<Message> AtBackOffice = new List<Message>();
        public readonly CustomClientProgram Program;
        public readonly DeviceCollection Devices;
        public readonly FileCommunicatorServer BackOffice;
        private readonly AppSettings _settings;
        private readonly Control _invoker = new Control();

        public FileRig(string dir, string devicesXml, bool connect, params string[] settings)
        {
            // The settings are in place before the program is built.
            _settings = Settings(dir, settings);
            _invoker.CreateControl();
            Devices = ConfigurationController.GetConfiguredDevices(devicesXml, true);
            Program = new CustomClientProgram(Devices, _invoker);
            // Drivers are initialised after the program is built around them, in collection order.
            foreach (IDriver driver in Devices.OfType<IDriver>())
                driver.DeviceInitialize();
            BackOffice = new FileCommunicatorServer("BACKOFFICE", Path.Combine(dir, "From.txt"), Path.Combine(dir, "To.txt"), 50);
            BackOffice.OnMessageReceived += m => AtBackOffice.Add(m);
            // With connect false, no link is brought up and tests call Receive directly.
            if (connect)
                Connect();
        }

        public static AppSettings Settings(string dir, params string[] more)
        {
            // The defaults are a file link, refresh interval 50, link tests and clear-down off,
            // and MaxMessageSize 0. The extra pairs come after them, and since Set removes a key
            // before adding it, the later value wins: with "ConnectionTestEnabled","Y" in more,
            // the setting ends as Y.
            return new AppSettings(new[] { "CommunicationMethod", "File", "FileTransferInputPath", Path.Combine(dir, "To.txt"), "FileTransferOutputPath", Path.Combine(dir, "From.txt"),
                "FilesystemRefreshInterval", "50", "ConnectionTestEnabled", "N", "FileCleardownEnabled", "N", "MaxMessageSize", "0" }.Concat(more).ToArray());
        }

        public void Connect()
        {
            BackOffice.InitLink();
            // Waits until both ends report Connected, so messages sent afterwards are not lost.
            Assert.True(Pump.Until(() => Program.ConnectionStatus == ConnectionStatus.Connected && BackOffice.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected));
        }

        /// <summary>The back office sends a message through the files.</summary>
        public void Send(string subject, params string[] nameValues)
        {
            BackOffice.SendMessage(Build(subject, nameValues));
        }

        /// <summary>A message reaches the program as its link hands it on.</summary>
        public void Receive(string subject, params string[] nameValues)
        {
            // Skips the files, so the program handles the message at once on this thread.
            Program.Communicator_MessageReceived(Build(subject, nameValues));
        }

        public Message WaitFor(string subject)
        {
            Assert.True(Pump.Until(() => AtBackOffice.Any(m => m.Subject == subject)), "no " + subject + " in " + string.Join(", ", AtBackOffice.Select(m => m.Subject)));
            // Returns the last message with that subject; the failure message lists the subjects
            // that did arrive.
            return AtBackOffice.Last(m => m.Subject == subject);
        }

        private static Message Build(string subject, string[] nameValues)
        {
            Message message = new Message(-1, subject);
            // Names and values alternate in nameValues.
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            return message;
        }

        public void Dispose()
        {
            // Drivers end before the link closes, and the settings are restored last, after
            // everything that reads them has gone.
            foreach (IDriver driver in Devices.OfType<IDriver>())
                driver.DeviceTerminate();
            ((IDisposable)Program.Communicator).Dispose();
            BackOffice.Dispose();
            _invoker.Dispose();
            _settings.Dispose();
        }
    }

    /// <summary>
    /// Sets appSettings for the program's AppConfiguration while it lives. Mono keeps
    /// Tests.dll.config parsed in its configuration system and rereads no file, so the parsed
    /// settings are changed, and put back at the end.
    /// </summary>
    internal sealed class AppSettings : IDisposable
    {
        private readonly KeyValueConfigurationCollection _settings;
        private readonly Dictionary<string, string> _old = new Dictionary<string, string>();

        public AppSettings(params string[] keyValues)
        {
            // Reflection reaches ConfigurationManager's private configSystem and its parsed
            // Configuration, whose AppSettings collection the program reads.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            PropertyInfo configuration = system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            _settings = ((System.Configuration.Configuration)configuration.GetValue(system, null)).AppSettings.Settings;
            for (int i = 0; i < keyValues.Length; i += 2)
            {
                // Only the first old value of a key is kept, so a key set twice in one call, as
                // FileRig.Settings does, is restored to what it was before.
                if (!_old.ContainsKey(keyValues[i]))
                    _old[keyValues[i]] = _settings[keyValues[i]] == null ? null : _settings[keyValues[i]].Value;
                Set(keyValues[i], keyValues[i + 1]);
            }
        }

        private void Set(string key, string value)
        {
            // Removing first leaves one value under the key, and a null value leaves the key
            // absent.
            _settings.Remove(key);
            if (value != null)
                _settings.Add(key, value);
        }

        public void Dispose()
        {
            // Putting back a null removes the key again.
            foreach (KeyValuePair<string, string> old in _old)
                Set(old.Key, old.Value);
        }
    }

    /// <summary>Keeps the program's registry values (Mono's registry under HOME) and puts them back.</summary>
    internal sealed class SavedRegistry : IDisposable
    {
        private const string Key = @"Software\Torrador\CustomClient";
        private readonly Dictionary<string, object> _old = new Dictionary<string, object>();

        public SavedRegistry()
        {
            // CreateSubKey opens the key and creates it when absent; on a first run every value
            // read is null.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                foreach (string name in new[] { "DevicesFile", "GantnerDevicesFile", "LogFile", "Culture" })
                    _old[name] = key.GetValue(name);
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                foreach (KeyValuePair<string, object> old in _old)
                {
                    // Values that were absent are deleted again; false stops DeleteValue from
                    // throwing when the value is missing.
                    if (old.Value == null)
                        key.DeleteValue(old.Key, false);
                    else
                        key.SetValue(old.Key, old.Value);
                }
        }
    }
}
