/*
 * Drives a GantnerClient against a GatServer on a loopback port and checks login, how the device
 * list is kept in the config file, card identification and card detection, plus one JSON reply
 * parsed without any server. Each test starts its own server, writes a fresh config file under the
 * collection's TempFolder, connects, and polls the server's or client's state through waitFor.
 * connectAndLogIn attaches to the shared LoginCompleted event only for the length of one Connect
 * call, so a test sees only its own login result. Config files get new GUID names, so no two tests
 * ever share a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GatStub;
using Newtonsoft.Json.Linq;
using Torrador.Win.DeviceHandling.Gantner;
using Torrador.Win.DeviceHandling.Gantner.Controllers;
using Torrador.Win.DeviceHandling.Gantner.Entities;
using Torrador.Win.DeviceHandling.Gantner.Enums;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GantnerClient against the GAT stand-in on a free loopback port. The library's controllers
    /// are static and shared by every GantnerClient, and a disposed client stays subscribed: it
    /// still adds the devices of its config file and runs its scan steps after each later login.
    /// So the tests of this class run one at a time, detach their own handlers, wait for states
    /// rather than for single events, and keep the config files until the class is done.
    /// </summary>
    [Collection("GAT")]
    public class GantnerTests
    {
        /// <summary>
        /// The server is started with this password in startServer, and tests that expect a login
        /// send it; WrongPassword_FailsLogin sends another one.
        /// </summary>
        private const string Password = "secret";
        /// <summary>
        /// Config XML naming a single GATAccess device; after login the client adds it, and
        /// hasDevice then finds it on the server.
        /// </summary>
        private const string OneLocker = "<Devices><GATAccess><Id>Locker1</Id><IpAddress>10.0.0.5</IpAddress><Port>3001</Port></GATAccess></Devices>";

        /// <summary>
        /// The collection fixture, shared with every class of the "GAT" collection and deleted only
        /// when the whole collection ends.
        /// </summary>
        private readonly TempFolder _folder;

        /// <summary>
        /// xUnit passes in the TempFolder because the class belongs to the "GAT" collection.
        /// </summary>
        public GantnerTests(TempFolder folder)
        {
            _folder = folder;
        }

        [Fact]
        public void Connect_LogsInWithPasswordAndClientName()
        {
            // An empty config file gives the client no devices to add after login.
            using (GatServer server = startServer())
            using (GantnerClient client = new GantnerClient("127.0.0.1", server.Port, Password, "TestTill", configFile("")))
            {
                Assert.True(connectAndLogIn(client));
                // The server records the client name of each login, so exactly one login named
                // "TestTill" is expected.
                Assert.Equal(new[] { "TestTill" }, server.LoggedInClients);
            }
        }

        [Fact]
        public void WrongPassword_FailsLogin()
        {
            using (GatServer server = startServer())
            using (GantnerClient client = new GantnerClient("127.0.0.1", server.Port, "wrong", "TestTill", configFile("")))
            {
                // connectAndLogIn has already asserted that Connect returned true; false here
                // comes from LoginCompleted reporting a failed login.
                Assert.False(connectAndLogIn(client));
                Assert.Empty(server.LoggedInClients);
            }
        }

        [Fact]
        public void DeviceList_IsReceivedAndStoredInConfigFile()
        {
            string file = configFile(OneLocker);
            using (GatServer server = startServer())
            using (GantnerClient client = new GantnerClient("127.0.0.1", server.Port, Password, "TestTill", file))
            {
                Assert.True(connectAndLogIn(client));
                // Locker1 is added from the config file after the login.
                Assert.True(waitFor(() => hasDevice(server, "Locker1")));
                // Writer1 is added from the client side with a fresh request id, and the steps
                // below wait for it to appear in the file.
                client.SendAddDeviceRequest(Guid.NewGuid(), "Writer1", ManagedDeviceType.GATWriter6000F, "10.0.0.6", 3002);

                // The client scans, starts and scans again 2 s apart; the second scan is written.
                Assert.True(waitFor(() => readFile(file).Contains("Writer1")
                                          && client.Devices.Any(d => d.DeviceId == "Writer1" && d.State == "Started"), 20000));
                // Reading back with ConfigurationStore checks what the client wrote; the ids are
                // sorted because the order within the file is not asserted.
                List<DeviceEntity> stored = ConfigurationStore.GetDevices(file);
                Assert.Equal(new[] { "Locker1", "Writer1" }, stored.Select(d => d.DeviceId).OrderBy(id => id));
                DeviceEntity writer = stored.Single(d => d.DeviceId == "Writer1");
                Assert.Equal(ManagedDeviceType.GATWriter6000F, writer.DeviceType);
                Assert.Equal("10.0.0.6", writer.RemoteLocation);
                Assert.Equal(3002, writer.Port);
                // Once the wait has passed, every device the client knows, not only Writer1, must
                // be Started.
                Assert.All(client.Devices, d => Assert.Equal("Started", d.State));
            }
        }

        [Fact]
        public void CardIdentificationRequest_IsRaisedAndTheAnswerReachesTheServer()
        {
            using (GatServer server = startServer())
            using (GantnerClient client = new GantnerClient("127.0.0.1", server.Port, Password, "TestTill", configFile(OneLocker)))
            {
                JObject answer = null;
                // Fires for each command the server receives; only the card identification
                // response is kept, and waitFor polls for it.
                server.CommandReceived += c => { if ((string)c["Caption"] == "FL_CardIdentificationResponse") answer = c; };
                CardIdentificationRequestEventArgs request = null;
                // The handler answers from inside the event, and it is held in a variable so the
                // finally block can detach this exact delegate.
                EventHandler<CardIdentificationRequestEventArgs> handler = (s, e) =>
                {
                    request = e;
                    client.SendCardIdentificationResponse(e.RequestId, true, "Welcome!", true);
                };
                client.CardIdentificationRequest += handler;
                try
                {
                    Assert.True(connectAndLogIn(client));
                    Assert.True(waitFor(() => hasDevice(server, "Locker1")));

                    // The server returns the id of the request it sent, which is compared with
                    // both the event arguments and the response.
                    Guid requestId = server.SendCardIdentificationRequest("Locker1", "255", true, "2");

                    Assert.True(waitFor(() => answer != null));
                    Assert.Equal("255", request.CardNo);
                    Assert.Equal("Locker1", request.DeviceId);
                    Assert.Equal(requestId, request.RequestId);
                    Assert.True(request.LockerInUse);
                    Assert.Equal("2", request.AntennaNumber);
                    Assert.Equal(requestId, (Guid)answer["RequestId"]);
                    // Boolean parameters arrive in the command JSON as the strings "true".
                    Assert.Equal("true", (string)answer["Parameters"]["IsAuthorized"]);
                    Assert.Equal("true", (string)answer["Parameters"]["ReleaseImmediately"]);
                    Assert.Equal("Welcome!", (string)answer["Parameters"]["Texts"]);
                }
                finally
                {
                    client.CardIdentificationRequest -= handler;
                }
            }
        }

        [Fact]
        public void CardDetectedNotification_RaisesCardDetected()
        {
            using (GatServer server = startServer())
            using (GantnerClient client = new GantnerClient("127.0.0.1", server.Port, Password, "TestTill", configFile(OneLocker)))
            {
                CardDetectedEventArgs detected = null;
                // Attached before login; the notification is sent only after the server knows
                // Locker1.
                client.CardDetected += (s, e) => detected = e;
                Assert.True(connectAndLogIn(client));
                Assert.True(waitFor(() => hasDevice(server, "Locker1")));

                server.SendCardDetectedNotification("Locker1", "4660");

                Assert.True(waitFor(() => detected != null));
                Assert.Equal("4660", detected.CardNo);
                Assert.Equal("Locker1", detected.DeviceId);
            }
        }

        [Fact]
        public void ReplyParameters_AWholeNumberIsReadAsAnInt()
        {
            // Parses a JSON command directly through the static command controller; IsResponse
            // true makes the result castable to CommandResponse.
            var reply = (Torrador.Win.DeviceHandling.Gantner.Commands.CommandResponse)MainController.CommandController.CreateCommandFromJson(
                "{\"Caption\":\"FL_StartResponse\",\"IsResponse\":true,\"Parameters\":{\"Count\":3,\"Name\":\"G\"}}");
            // "Count" is the JSON integer 3 and the default passed is the int 0, so the value
            // compares equal to the int 3; "Name" comes back as a string with an empty string as
            // default.
            Assert.Equal(3, reply.GetParameterValue("Count", 0));
            Assert.Equal("G", reply.GetParameterValue("Name", ""));
        }

        /// <summary>
        /// server.Devices holds JObjects whose "DeviceId" property is read as a string.
        /// </summary>
        private static bool hasDevice(GatServer server, string deviceId)
        {
            return server.Devices.Any(d => (string)d["DeviceId"] == deviceId);
        }

        private static GatServer startServer()
        {
            // Port 0 lets the system pick a free port; the tests read server.Port once Start has
            // run.
            GatServer server = new GatServer(0, Password);
            server.Start();
            return server;
        }

        /// <summary>
        /// Connects and returns the login result reported through LoginCompleted.
        /// </summary>
        private static bool connectAndLogIn(GantnerClient client)
        {
            // Null means "not reported yet", which keeps a failed login apart from a login still
            // in progress.
            bool? loggedIn = null;
            CommunicationController.LoginCompletedEventHandler handler = ok => loggedIn = ok;
            MainController.CommunicationController.LoginCompleted += handler;
            try
            {
                // Connect's result covers only the connection; the login result comes later
                // through the event.
                Assert.True(client.Connect());
                Assert.True(waitFor(() => loggedIn.HasValue));
                return loggedIn.Value;
            }
            finally
            {
                MainController.CommunicationController.LoginCompleted -= handler;
            }
        }

        private string configFile(string xml)
        {
            // A GUID file name keeps every test's config file apart inside the shared folder.
            string file = Path.Combine(_folder.Path, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        /// <summary>
        /// An IOException reads as "", so a poll that catches the client while it is writing the
        /// file simply tries again.
        /// </summary>
        private static string readFile(string file)
        {
            try
            {
                return File.ReadAllText(file);
            }
            catch (IOException)
            {
                return "";
            }
        }

        /// <summary>
        /// Checks the condition, then gives up only once more than timeoutMs has passed, sleeping
        /// 50 ms between checks; the default 10000 ms allows about 200 checks.
        /// </summary>
        private static bool waitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Shared by the classes of the "GAT" collection: the files outlive every client of both.</summary>
        [CollectionDefinition("GAT")]
        public class GatCollection : ICollectionFixture<TempFolder>
        {
        }

        /// <summary>
        /// Created once for the collection; the folder outlives every test that writes into it.
        /// </summary>
        public class TempFolder : IDisposable
        {
            public TempFolder()
            {
                // A GUID in the folder name keeps separate runs from sharing a temp folder.
                Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gantner-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path);
            }

            public string Path { get; private set; }

            public void Dispose()
            {
                // Recursive delete removes every config file written during the collection.
                Directory.Delete(Path, true);
            }
        }
    }
}
