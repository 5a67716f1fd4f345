/*
 * Checks three message paths: a pair of file-based ends, a pair of VCCOM sessions, and
 * MessageService parsing a string. Each test starts its ends, waits with Pump.Until for a status
 * or for messages, and asserts on what the events collected; the file test also shows that an
 * unreadable record is reported once and skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Message = Torrador.Win.DeviceHandling.Comms.Message;
using Torrador.Win.DeviceHandling.Comms;
using Xunit;

namespace Tests
{
    public class LinkTests
    {
        [Fact]
        public void FileLinkConnectsExchangesMessagesAndTestsTheLink()
        {
            string dir = Pump.TempDir();
            string toServer = Path.Combine(dir, "in.txt"), toClient = Path.Combine(dir, "out.txt");
            // The paths are crossed between the two ends, so what one writes the other reads.
            var client = new FileCommunicatorClient("CLIENT", toClient, toServer, 50);
            var server = new FileCommunicatorServer("SERVER", toServer, toClient, 50);
            var atServer = new List<Message>();
            var atClient = new List<Message>();
            int tested = 0;
            server.OnMessageReceived += m => atServer.Add(m);
            client.OnMessageReceived += m => atClient.Add(m);
            client.OnLinkTested += (size, time) => tested = size;

            // Both ends must reach Connected, and the client then knows the server's name.
            server.InitLink();
            client.InitLink();
            Assert.True(Pump.Until(() => client.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected
                                      && server.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected));
            Assert.Equal("SERVER", client.CommunicatorStatus.ServerProgram);

            var hello = new Message(3, "OPENGATE");
            hello.MessageParameters.Add(new MessageParameter("GATE", "7"));
            server.SendMessage(hello);
            client.SendMessage(new Message(4, "BARCODE"));
            Assert.True(Pump.Until(() => atClient.Any(m => m.Subject == "OPENGATE") && atServer.Any(m => m.Subject == "BARCODE")));
            Assert.Equal("7", atClient.First(m => m.Subject == "OPENGATE").MessageParameters["GATE"].Value);

            // The test expects OnLinkTested to report the same size, 100.
            client.RequestTest(100);
            Assert.True(Pump.Until(() => tested == 100));

            // A record that cannot be read is reported once and skipped; the link goes on polling.
            var errors = new List<System.Exception>();
            client.OnErrorOccurred += (type, data, ex) => errors.Add(ex);
            // The device id "three" is not a number; it is appended straight to the file the
            // client reads.
            File.AppendAllText(toClient, "<message deviceid=\"three\" subject=\"OPENGATE\"></message>\r\n");
            Assert.True(Pump.Until(() => errors.Count > 0));
            server.SendMessage(new Message(5, "PRINTRECEIPT"));
            Assert.True(Pump.Until(() => atClient.Any(m => m.Subject == "PRINTRECEIPT")));
            // One error after a later message arrives: the bad record is not reported again on
            // each poll.
            Assert.Single(errors);
            client.Dispose();
            server.Dispose();
        }

        [Fact]
        public void VcComLinkConnectsAndReassemblesSlicedMessages()
        {
            var ctl = new Control();
            ctl.CreateControl();
            // Reading Handle forces the window to exist before the sessions use the control.
            var handle = ctl.Handle;
            // A names B as its target and B names none; once A connects, B must list A in
            // ConnectTo.
            var program = new VcComSessionCommunicator("CC_TEST_A", "CC_TEST_B", ctl, 40, "", "", "", false);
            var backOffice = new VcComSessionCommunicator("CC_TEST_B", "", ctl, 0, "", "", "", false);
            var atBackOffice = new List<Message>();
            backOffice.OnMessageReceived += m => atBackOffice.Add(m);

            backOffice.InitLink();
            program.InitLink();
            Assert.True(Pump.Until(() => program.CommunicatorStatus.ConnectionStatus == ConnectionStatus.Connected));
            Assert.Contains("CC_TEST_A", backOffice.ConnectTo.Cast<string>());

            var big = new Message(1, "PRINTRECEIPT");
            // 500 characters, expected to go out in several slices and arrive rebuilt whole.
            big.MessageParameters.Add(new MessageParameter("TEXT", new string('x', 500)));
            var sent = new List<Message>();
            program.OnMessageSent += m => sent.Add(m);
            program.SendMessage(big);
            // OnMessageSent has been raised by the time SendMessage returns.
            Assert.Contains(big, sent);
            Assert.True(Pump.Until(() => atBackOffice.Any(m => m.Subject == "PRINTRECEIPT")));
            Assert.Equal(500, atBackOffice.First(m => m.Subject == "PRINTRECEIPT").MessageParameters["TEXT"].Value.Length);
        }

        [Fact]
        public void MessagingServiceSplitsSeveralMessagesInOneCall()
        {
            var service = new MessageService("TEST");
            var received = new List<Message>();
            service.OnMessageRecieved += (sender, args) => received.Add(args.MessageRecieved);

            // Two serialized messages in one string must raise one event each, in order.
            service.SendMessage(Message.Serialize(new Message(1, "OPENGATE")) + Message.Serialize(new Message(2, "OPENDRAWER")));

            Assert.Equal(new[] { "OPENGATE", "OPENDRAWER" }, received.Select(m => m.Subject));
        }
    }
}
