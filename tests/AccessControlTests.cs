/*
 * Each test builds a program around one or more drivers with Start, feeds it requests from the
 * till with Receive, and checks what it sent by flattening the collected messages with Text, or
 * the GAT answers with Texts. Waits go through Pump.Until. Start records each started driver and
 * hands the program an invoker control. Every server, listener or file a test brings up registers
 * its own teardown in _cleanup. Dispose then stops the drivers first, then the communicator, then
 * runs the cleanup actions in the order they were added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GatStub;
using IevoStub;
using Newtonsoft.Json.Linq;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Gantner;
using Torrador.Win.DeviceHandling.Plugins.Paxton;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// Access control through the program: the Gantner, Paxton and ievo drivers are loaded from a
    /// devices XML and started, requests go to CustomClientProgram and what it sends is collected
    /// from OnMessageSent, with the GAT, Net2 and ievo stand-ins on free loopback ports. The Gantner
    /// library is static and keeps every client that is not disposed subscribed, so this class
    /// shares the "GAT" collection (and its files) with GantnerTests.
    /// </summary>
    [Collection("GAT")]
    public class AccessControlTests : IDisposable
    {
        /// <summary>
        /// Supplied by xUnit through the GAT collection; only the frame test uses it, to hold an
        /// empty devices file.
        /// </summary>
        private readonly GantnerTests.TempFolder _folder;
        /// <summary>
        /// Messages the program sent that belong to a device (DeviceId above 0), in send order.
        /// </summary>
        private readonly List<Message> _sent = new List<Message>();
        /// <summary>
        /// Each notify message of the started devices as "Title: Message"; it is written and read
        /// under its own lock.
        /// </summary>
        private readonly List<string> _notes = new List<string>();
        /// <summary>
        /// Only drivers whose DeviceInitialize returned are added. Dispose terminates them, and the
        /// Gantner test terminates the first one itself.
        /// </summary>
        private readonly List<IDriver> _started = new List<IDriver>();
        /// <summary>
        /// Teardown actions, run by Dispose in the order they were registered, after the drivers
        /// have stopped.
        /// </summary>
        private readonly List<Action> _cleanup = new List<Action>();
        /// <summary>
        /// Stays null in tests that never call Start, which is why Dispose reaches it with ?.
        /// </summary>
        private CustomClientProgram _program;

        public AccessControlTests(GantnerTests.TempFolder folder)
        {
            _folder = folder;
        }

        [Fact]
        public void Gantner_CardsBecomeBarcodesAndAreAnsweredByOpenGateOrByTheGateList()
        {
            // The password must match the <Password> the driver is configured with below, or the
            // driver cannot log in.
            GatServer gat = new GatServer(0, "secret");
            gat.Start();
            _cleanup.Add(gat.Stop);
            var answers = new List<JObject>();
            // Only the card identification responses are kept: the answer the server got for each
            // request.
            gat.CommandReceived += c => { if ((string)c["Caption"] == "FL_CardIdentificationResponse") lock (answers) answers.Add(c); };
            // Gives the flattened answer for a request id, or null while none has come back.
            Func<Guid, string> answer = id => { lock (answers) return Texts(answers.FirstOrDefault(a => (Guid)a["RequestId"] == id)); };
            string devicesFile = Utility.GetGantnerConfiguredDevicesFileFullName();
            // Two access gates and one writer, written to the file the driver reads after logging
            // in.
            File.WriteAllText(devicesFile, "<Devices><GATAccess><Id>Gate1</Id><IpAddress>10.0.0.5</IpAddress><Port>3001</Port></GATAccess>"
                + "<GATAccess><Id>Exit1</Id><IpAddress>10.0.0.6</IpAddress><Port>3001</Port></GATAccess>"
                + "<GATWriter6000F><Id>Writer1</Id><IpAddress>10.0.0.7</IpAddress><Port>3002</Port></GATWriter6000F></Devices>");
            // The file is emptied again so that the devices do not carry over to the other tests
            // of the collection.
            _cleanup.Add(() => File.WriteAllText(devicesFile, ""));
            Start("<Gantner Id='1' Driver='Gantner'><IpAddress>127.0.0.1</IpAddress><Port>" + gat.Port + "</Port><Password>secret</Password></Gantner>");
            // Logged in, the driver adds the devices of its file.
            Assert.True(Pump.Until(() => new[] { "Gate1", "Exit1", "Writer1" }.All(id => gat.Devices.Any(d => (string)d["DeviceId"] == id))));
            // Each pair names a gate and flags it. The answers below show Exit1, flagged True,
            // acting as the exit gate.
            Receive(1, "SENDGATELIST", "Gate1", "False", "Exit1", "True");

            // The till never answers this request. It still goes up as the first BARCODE, because
            // 302 is 0x12E.
            Guid unanswered = gat.SendCardIdentificationRequest("Exit1", "302", false, "1");
            Assert.True(Pump.Until(() => _sent.Count == 1));
            // At an exit gate the second antenna lets out at once, and a locker still in use is refused.
            Guid leaving = gat.SendCardIdentificationRequest("Exit1", "300", false, "2");
            Guid inUse = gat.SendCardIdentificationRequest("Exit1", "301", true, "1");
            Guid entry = gat.SendCardIdentificationRequest("Gate1", "255", false, "1");
            // Only the Gate1 request (255 = 0xFF) reached the till. The two Exit1 requests were
            // answered by the driver from the gate list alone.
            Assert.True(Pump.Until(() => _sent.Count == 2));
            Receive(1, "OPENGATE", "GATENUMBER", "Gate1");
            Guid again = gat.SendCardIdentificationRequest("Gate1", "4096", false, "1");
            Assert.True(Pump.Until(() => _sent.Count == 3));
            // Release option False comes back as ReleaseImmediately false in the "again" answer
            // (4096 = 0x1000).
            Receive(1, "OPENGATEWITHRELEASEOPTION", "GATENUMBER", "Gate1", "GATE_RELEASE_IMMEDIATELY", "False");
            // 4660 is 0x1234. A writer gives no gate name, hence the trailing space in "BARCODE
            // 1234 ".
            gat.SendCardDetectedNotification("Writer1", "4660");
            // Also waits for the driver's own refusal of the request the till left unanswered.
            Assert.True(Pump.Until(() => _sent.Count == 4 && answer(unanswered) != null));     // the till did not answer in time

            // Card numbers go up as hex; a card at a gate names the gate, a card read at a writer names none.
            Assert.Equal(new[] { "BARCODE 12E Exit1", "BARCODE FF Gate1", "BARCODE 1000 Gate1", "BARCODE 1234 " }, _sent.Select(Text));
            Assert.Equal(new[] { "true true Welcome!", "true false See you soon", "true true See you soon", "false false Locker in use!", "false false Access Denied!" },
                new[] { entry, again, leaving, inUse, unanswered }.Select(answer));
            Assert.True(Pump.Until(() => { lock (_notes) return _notes.Contains("GAT Connect: Scanning Devices on the network..."); }, 5000));

            // Stopped, the driver leaves the server.
            _started[0].DeviceTerminate();
            // Terminating the driver logs it out, so no client is left logged in.
            Assert.True(Pump.Until(() => gat.LoggedInClients.Count == 0));
        }

        [Fact]
        public void Paxton_OpenGateOpensTheDoorAndSwipesAtEntryDoorsBecomeBarcodes()
        {
            // The operator is "gate" with password "pw"; door "12" is at address 5 and door "13"
            // at 7.
            Net2Server.Net2Server net2 = StartNet2();
            Start(Paxton(net2.Port, "pw"));

            Receive(2, "SENDGATELIST", "12", "False", "13", "True");
            // The open reaches the server as address 5 with the GateOpenTime of 4500 from the
            // driver XML.
            Receive(2, "OPENGATE", "GATENUMBER", "12");
            net2.PresentCard(7, 999);       // exit door: not monitored
            // Address 5 is door "12", which is flagged False, so the swipe goes up naming gate 12.
            net2.PresentCard(5, 4321);
            Assert.True(Pump.Until(() => _sent.Count > 0));

            // Monitored is a list, so this also proves door 5 was asked for exactly once and exit
            // door 7 never.
            Assert.Equal(new[] { 5 }, net2.Monitored);
            Assert.Equal(new[] { "5 4500" }, net2.Opened);
            Assert.Equal("BARCODE 4321 12", Text(Assert.Single(_sent)));
        }

        [Fact]
        public void Paxton_AWrongOperatorPasswordStopsTheStart()
        {
            Net2Server.Net2Server net2 = StartNet2();
            // Authentication fails, so Start throws before the driver is added to _started and
            // nothing is left to terminate.
            var ex = Assert.Throws<DriverInitialisationFailure>(() => Start(Paxton(net2.Port, "wrong")));
            Assert.Equal("Error connecting with Paxton. Authentication Failure!", ex.Message);
        }

        [Fact]
        public void Paxton_GatesAreTheDoorsNamedWithANumber_SwipesAreInvalidCardEvents()
        {
            Net2Server.Net2Server net2 = StartNet2();
            // Uses the Paxton library directly, without the driver or the program.
            IPaxton paxton = PaxtonBuilder.GetPaxton();
            _cleanup.Add(paxton.CleanUp);
            var swipes = new List<string>();
            paxton.OnPaxtonCardSwipped += (s, e) => { lock (swipes) swipes.Add(e.CardNo + " at " + e.GateNo); };
            Assert.True(paxton.Connect("127.0.0.1", net2.Port, "gate", "pw", ""));

            // Gate numbers are matched against door names: no door is named "6", so the door at
            // address 6 does not count.
            Assert.False(paxton.MonitorGate(6));        // "Front" at address 6 is no gate
            Assert.True(paxton.MonitorGate(12));
            // Any event type other than 23, the default of PresentCard, is not reported as a
            // swipe.
            net2.PresentCard(5, 777, eventType: 20);    // another event at the door
            net2.PresentCard(5, 4321);
            Assert.True(Pump.Until(() => { lock (swipes) return swipes.Count > 0; }, 5000));
            // The swipe names the gate "12", not the controller address 5.
            Assert.Equal(new[] { "4321 at 12" }, swipes);
        }

        [Fact]
        public void Ievo_AnIdentificationBecomesABarcodeOfItsReader()
        {
            IevoReader reader = new IevoReader(0);
            _cleanup.Add(reader.Dispose);
            Start(Ievo(reader.Port));
            Assert.True(Pump.Until(() => reader.ClientCount == 1));

            // Scanner 2 is OUT and scanner 1 is IN, from ScannerNumber2 and ScannerNumber1 in the
            // driver XML.
            reader.Identify(2, "U200");
            reader.Identify(1, "U100");
            Assert.True(Pump.Until(() => _sent.Count == 2));
            Assert.Equal(new[] { "BARCODE U200 OUT", "BARCODE U100 IN" }, _sent.Select(Text));
        }

        [Fact]
        public void Ievo_LinesAreReadWhateverTheReads_OthersAreErrors()
        {
            // A bare listener, so the test decides how the bytes are split across reads.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _cleanup.Add(listener.Stop);
            Start(Ievo(((IPEndPoint)listener.LocalEndpoint).Port));
            // Blocks until the driver connects.
            TcpClient controller = listener.AcceptTcpClient();
            _cleanup.Add(controller.Close);     // after the driver stops, else it waits to reconnect
            // Traced line by line: "1,U7" gives U7 IN; the empty line gives nothing; " 2 , U8 "
            // ends in a bare \n and is trimmed to U8 OUT; scanner 3 is not configured; "2," has no
            // id; "U10" has no comma. That makes five messages.
            byte[] bytes = Encoding.ASCII.GetBytes("1,U7\r\n\r\n 2 , U8 \n3,U9\r\n2,\r\nU10\r\n");
            // Only "1,U" goes first, so the first line is cut across two reads.
            controller.GetStream().Write(bytes, 0, 3);
            Thread.Sleep(100);
            controller.GetStream().Write(bytes, 3, bytes.Length - 3);
            Assert.True(Pump.Until(() => _sent.Count == 5));
            Assert.Equal(new[] { "BARCODE U7 IN", "BARCODE U8 OUT", "BARCODEERROR Unrecognised fingerprint reader message: 3,U9",
                "BARCODEERROR Unrecognised fingerprint reader message: 2,", "BARCODEERROR Unrecognised fingerprint reader message: U10" },
                _sent.Select(Text));
        }

        [Fact]
        public void GatFramesAreCutFromTheStreamHoweverTheyArrive()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _cleanup.Add(listener.Stop);
            // An empty devices file, so the client adds no devices.
            string none = Path.Combine(_folder.Path, "none.xml");
            File.WriteAllText(none, "");
            var client = new GantnerClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "pw", "Till", none);
            var cards = new List<string>();
            client.CardDetected += (s, e) => { lock (cards) cards.Add(e.DeviceId + ":" + e.CardNo); };
            Assert.True(client.Connect());
            _cleanup.Add(client.Disconnect);
            using (TcpClient gat = listener.AcceptTcpClient())
            {
                Func<string, string> card = n => "{\"Caption\":\"CR_CardDetectedNotification\",\"IsNotification\":true,\"UniqueDeviceId\":\"W1\",\"Parameters\":{\"CardUniqueNumber\":\"" + n + "\"}}";
                var zipped = new MemoryStream();
                // The string length is used as the byte count, which holds because the JSON is all
                // ASCII.
                using (var gzip = new GZipStream(zipped, CompressionMode.Compress))
                    gzip.Write(Encoding.UTF8.GetBytes(card("3")), 0, card("3").Length);
                // Bytes before a frame are dropped, a frame may come in pieces, several in one read,
                // and a "*ziped*" frame carries base64 gzip.
                byte[] bytes = Encoding.UTF8.GetBytes("noise\x02" + card("1") + "\x03\x02" + card("2") + "\x03\x02*ziped*" + Convert.ToBase64String(zipped.ToArray()) + "\x03");
                // The first 30 bytes are "noise", STX and 24 bytes of the first frame, so that
                // frame is cut in two.
                gat.GetStream().Write(bytes, 0, 30);
                Thread.Sleep(200);
                gat.GetStream().Write(bytes, 30, bytes.Length - 30);
                Assert.True(Pump.Until(() => { lock (cards) return cards.Count == 3; }, 5000));
            }
            // The cards come out in the order their frames were sent.
            Assert.Equal(new[] { "W1:1", "W1:2", "W1:3" }, cards);
        }

        /// <summary>A Net2 stand-in with operator "gate" (password "pw") and doors "12" at 5, "13" at 7, "Front" at 6.</summary>
        private Net2Server.Net2Server StartNet2()
        {
            var net2 = new Net2Server.Net2Server(0);
            // Operator 1 has no password entry, so an AUTH for id 1 answers FAIL.
            net2.Operators[1] = "admin";
            net2.Operators[2] = "gate";
            net2.Passwords[2] = "pw";
            // Door names double as gate numbers; "Front" is not a number.
            net2.Doors[5] = "12";
            net2.Doors[7] = "13";
            net2.Doors[6] = "Front";
            net2.Start();
            _cleanup.Add(net2.Stop);
            return net2;
        }

        private static string Paxton(int port, string password)
        {
            // Id 2 is the device id the tests pass to Receive.
            return "<Paxton Id='2' Driver='Paxton'><Host>127.0.0.1</Host><Port>" + port + "</Port><LoginName>gate</LoginName><Password>"
                + password + "</Password><GateOpenTime>4500</GateOpenTime></Paxton>";
        }

        private static string Ievo(int port)
        {
            return "<IevoFingerPrintReader Id='3' Driver='IevoFingerPrintReader'><IpAddress>127.0.0.1</IpAddress><IpPort>" + port
                + "</IpPort><ScannerNumber1>IN</ScannerNumber1><ScannerNumber2>OUT</ScannerNumber2></IevoFingerPrintReader>";
        }

        /// <summary>Loads and starts the device as the program does, and builds the program around it.</summary>
        private void Start(string deviceXml)
        {
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices>" + deviceXml + "</Devices>", true);
            // The control gets its handle here on the test thread and is handed to the program as
            // its invoker.
            var invoker = new Control();
            invoker.CreateControl();
            _cleanup.Add(invoker.Dispose);
            _program = new CustomClientProgram(devices, invoker);
            _program.OnMessageSent += m => { if (m.DeviceId > 0) _sent.Add(m); };
            foreach (Device device in devices)
            {
                ((ISupportsNotifyMessage)device).OnNotifyMessage += (s, e) => { lock (_notes) _notes.Add(e.Title + ": " + e.Message); };
                ((IDriver)device).DeviceInitialize();
                _started.Add((IDriver)device);
            }
        }

        private void Receive(int deviceId, string subject, params string[] nameValues)
        {
            // nameValues is read in name/value pairs; an odd count throws on the last name.
            Message message = new Message(deviceId, subject);
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            // Calls the program's receive handler directly, as if the message had come from the
            // till.
            _program.Communicator_MessageReceived(message);
        }

        private static string Text(Message m)
        {
            Func<string, string> value = name => m.MessageParameters[name].Value;
            // For example, a BARCODE with BARCODENUMBER "12E" and SCANNERNUMBER "Exit1" gives
            // "BARCODE 12E Exit1". Any other subject shows its ERRORMSG.
            return m.Subject == "BARCODE" ? "BARCODE " + value("BARCODENUMBER") + " " + value("SCANNERNUMBER") : m.Subject + " " + value("ERRORMSG");
        }

        private static string Texts(JObject answer)
        {
            // Null lets the answer lookup report that no response has arrived yet.
            if (answer == null)
                return null;
            JToken p = answer["Parameters"];
            return p["IsAuthorized"] + " " + p["ReleaseImmediately"] + " " + p["Texts"];
        }

        public void Dispose()
        {
            // The drivers stop before the servers they talk to are shut down by the cleanup
            // actions.
            _started.ForEach(d => d.DeviceTerminate());
            (_program?.Communicator as IDisposable)?.Dispose();
            _cleanup.ForEach(a => a());
        }
    }
}
