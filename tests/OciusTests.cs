using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using DALTATO.OciusCtrl;
using OciusStub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 010's socket control against the Ocius service stand-in on free loopback ports.
    /// </summary>
    public class OciusTests
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void Sale_WhenNotLoggedIn_LogsInWithStoredIdAndResends()
        {
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "1234", "5678"))
            {
                Assert.True(ctl.Ocius.SendTxnRecord("12.50", "REF1", "ACC9"));

                Ocius.StatusMessageArgs paid = ctl.WaitFor(Ocius.StatusCodes.SuccesfullPayment);
                Assert.Equal(new[] { "T", "L2", "T" }, server.Requests.Select(r => r.Split(',')[0]));
                Assert.Equal("L2,1234,5678,*", server.Requests[1]);
                string[] sale = server.Requests[2].Split(',');
                Assert.Equal(30, sale.Length);
                Assert.Equal(new[] { "01", "0000", "12.50", "REF1", "ACC9" }, new[] { sale[2], sale[3], sale[10], sale[22], sale[23] });
                Assert.Contains(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.PedUserNotLoggedIn);
                Assert.Contains(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.AwaitingCard && m.ScreenMessage == "Present/Insert Card");
                Ocius.TRecordResponse result = Ocius.BuildTxnResponse(paid.Parameters);
                Assert.Equal(Ocius.TxnResponseCodes.Completed, result.Result);
                Assert.Equal("12.50", result.TotalTxnValueProcessed);
                Assert.NotEqual("", result.AuthCode);
            }
        }

        [Fact]
        public void Unattended_SignaturePromptIsRejected_PaymentUnsuccessful()
        {
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "", ""))
            {
                Assert.True(ctl.Ocius.Login(true, "1234", "5678"));
                ctl.WaitFor(Ocius.StatusCodes.LoginSuccess);
                ctl.WaitUntilIdle();
                server.Prompts.Add("signature");

                Assert.True(ctl.Ocius.SendTxnRecord("20", "REF2", ""));

                Ocius.StatusMessageArgs refused = ctl.WaitFor(Ocius.StatusCodes.UnsuccesfullPayment);
                Assert.Contains("CONTTXN,4,", server.Requests);
                Assert.Equal(Ocius.TxnResponseCodes.Rejected, Ocius.BuildTxnResponse(refused.Parameters).Result);
            }
        }

        [Fact]
        public void Cancel_WhileAwaitingCard_ReportsTransactionCancelled()
        {
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "", ""))
            {
                Assert.True(ctl.Ocius.Login(true, "1234", "5678"));
                ctl.WaitFor(Ocius.StatusCodes.LoginSuccess);
                ctl.WaitUntilIdle();
                server.HoldCard = true;
                Assert.True(ctl.Ocius.SendTxnRecord("5.00", "REF3", ""));
                ctl.WaitFor(Ocius.StatusCodes.AwaitingCard);

                Assert.True(ctl.Ocius.ContinueTxn(Ocius.ContinueActionIDs.CancelTransaction));

                ctl.WaitFor(Ocius.StatusCodes.TransactionCancelled);
                Assert.Contains("CONTTXN,12,", server.Requests);
                Assert.DoesNotContain(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.SuccesfullPayment);
            }
        }

        [Fact]
        public void TxnRecord_FieldsInOrder_AccountOnlyForVx820()
        {
            Ocius ocius = (Ocius)FormatterServices.GetUninitializedObject(typeof(Ocius));
            Ocius.TRecord record = new Ocius.TRecord
            {
                transType = Ocius.TxnTypes.refund,
                modifier = Ocius.POSClientModifiers.unattendedDevice + Ocius.POSClientModifiers.online,
                TxnValue = "7.25",
                TxnReference = "R9",
                AccoundID = "77"
            };
            ocius.SetupUnattendedMode(Ocius.DeviceTypes.Vx820, true);
            Assert.Equal("T,,02,0104,,,,,,,7.25,,,,,,,,,,,,R9,77,,,1,,1,1\r\n", Ocius.BuildTxnCmd(record));
            ocius.SetupUnattendedMode(Ocius.DeviceTypes.UX, true);
            Assert.Equal("T,,02,0104,,,,,,,7.25,,,,,,,,,,,,R9,,,,1,,1,1\r\n", Ocius.BuildTxnCmd(record));
            ocius.SetupUnattendedMode(Ocius.DeviceTypes.NotSelected, true);
            Assert.Equal("", Ocius.BuildTxnCmd(record));
        }

        [Fact]
        public void TxnResponse_ExtendedFieldsOnlyForKnownLengths()
        {
            string head = "0,1,12.50,0.00,0.00,4761****0119,2812,,,20240131235958,M1,T1,VISA,,0042,AUTH1,,PIN VERIFIED";
            Ocius.TRecordResponse full = Ocius.BuildTxnResponse(head + ",ICC" + new string(',', 19) + "TXN1,SRV,1");
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 58), full.TxnDateTime);
            Assert.Equal(new[] { "AUTH1", "PIN VERIFIED", "ICC", "TXN1", "1" },
                new[] { full.AuthCode, full.CustomerVerificationMethod, full.CaptureMethod, full.TransactionID, full.CardSchemeNo });

            Ocius.TRecordResponse basic = Ocius.BuildTxnResponse(head + ",ICC,826");
            Assert.Equal("PIN VERIFIED", basic.CustomerVerificationMethod);
            Assert.Null(basic.CaptureMethod);

            Ocius.TRecordResponse broken = Ocius.BuildTxnResponse("-85,1,0.00");
            Assert.Equal(Ocius.TxnResponseCodes.Completed, broken.Result);
            Assert.Null(broken.CustomerVerificationMethod);
        }

        [Fact]
        public void StatusLines_SplitAcrossReads_AreJoinedBeforeParsing()
        {
            TcpListener status = new TcpListener(IPAddress.Loopback, 0);
            status.Start();
            using (Control010 ctl = new Control010(null, "", "", 1, ((IPEndPoint)status.LocalEndpoint).Port))
            using (TcpClient service = status.AcceptTcpClient())
            {
                ctl.Ocius.SetupUnattendedMode(Ocius.DeviceTypes.Vx820, false);
                NetworkStream stream = service.GetStream();
                Action<string> send = text => { stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length); stream.Flush(); System.Threading.Thread.Sleep(100); };
                send("T1,1,4");
                send("6,Ready,\r\nT1,2,12,Pin Entry,\r\nT1,3,");
                send("24,Voice Referral,0800 123\r\n");

                ctl.WaitFor(Ocius.StatusCodes.VoiceReferral);
                Assert.Equal(new[] { Ocius.StatusCodes.Ready, Ocius.StatusCodes.PinEntry, Ocius.StatusCodes.VoiceReferral },
                    ctl.Messages.Select(m => m.StatusCode).Where(c => c != Ocius.StatusCodes.StatusSocketConnected && c != Ocius.StatusCodes.TxnSocketError).ToArray());
                Assert.Equal("Enter PIN", ctl.Messages.Single(m => m.StatusCode == Ocius.StatusCodes.PinEntry).ScreenMessage);
                status.Stop();
            }
        }

        [Fact]
        public void Amount_WithSeparatorOrSign_IsRefusedAndNothingSent()
        {
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "", ""))
            {
                Assert.False(ctl.Ocius.SendTxnRecord("1,000.00", "R", ""));
                Assert.False(ctl.Ocius.SendTxnRecord("-5", "R", ""));
                Assert.Equal(2, ctl.Messages.Count(m => m.StatusCode == Ocius.StatusCodes.GeneralError && m.StatusDescription == "Invalid Amount Format"));
                Assert.Empty(server.Requests);
            }
        }

        private static OciusServer startServer()
        {
            OciusServer server = new OciusServer(0, 0) { StepDelayMs = 5, CardTimeoutMs = 10000 };
            server.Users["1234"] = "5678";
            server.Start();
            return server;
        }

        /// <summary>
        /// Part 010's constructor cannot run under Mono: its body names WPF's System.Printing
        /// (LocalPrintServer), which Mono lacks, so the whole constructor fails to compile at run
        /// time with FileNotFoundException before its first line. The control is therefore made
        /// without it and given what the constructor sets for a Vx820 in unattended mode without
        /// receipt printing: device and mode (SetupUnattendedMode), the two end points, the stored
        /// ID and PIN, and the status connection it opens last. Its messages are static, so they
        /// are collected here and the handler is removed at the end.
        /// </summary>
        private sealed class Control010 : IDisposable
        {
            private readonly List<Ocius.StatusMessageArgs> _messages = new List<Ocius.StatusMessageArgs>();

            public Control010(OciusServer server, string userId, string pin, int txnPort = 0, int statusPort = 0)
            {
                Ocius.MessageReceived += collect;
                Ocius = (Ocius)FormatterServices.GetUninitializedObject(typeof(Ocius));
                Ocius.SetupUnattendedMode(Ocius.DeviceTypes.Vx820, true);
                set("remoteCmdEP", new IPEndPoint(IPAddress.Loopback, server != null ? server.TxnPort : txnPort));
                set("remoteStatusEP", new IPEndPoint(IPAddress.Loopback, server != null ? server.StatusPort : statusPort));
                set("partialMessage", "");
                typeof(Ocius).GetProperty("PedUserID", Private).SetValue(null, userId);
                typeof(Ocius).GetProperty("PedUserPIN", Private).SetValue(null, pin);
                typeof(Ocius).GetMethod("CreateStatusSocket", Private).Invoke(Ocius, null);
                if (server != null)
                    WaitFor(Ocius.StatusCodes.StatusSocketConnected);
            }

            public Ocius Ocius { get; private set; }

            public List<Ocius.StatusMessageArgs> Messages
            {
                get { lock (_messages) return _messages.ToList(); }
            }

            public Ocius.StatusMessageArgs WaitFor(Ocius.StatusCodes code)
            {
                Assert.True(Pump.Until(() => Messages.Any(m => m.StatusCode == code)), "no " + code + " in " + string.Join(", ", Messages.Select(m => m.StatusCode)));
                return Messages.First(m => m.StatusCode == code);
            }

            /// <summary>The control takes no new command until the service has closed the last transaction connection.</summary>
            public void WaitUntilIdle()
            {
                Assert.True(Pump.Until(() => !Ocius.TxnInProgress));
            }

            private void set(string field, object value)
            {
                typeof(Ocius).GetField(field, Private).SetValue(Ocius, value);
            }

            private void collect(Ocius.StatusMessageArgs message)
            {
                lock (_messages) _messages.Add(message);
            }

            public void Dispose()
            {
                Ocius.CloseCtrl();
                Ocius.MessageReceived -= collect;
                Pump.Until(() => !Ocius.TxnInProgress, 3000);
            }
        }
    }
}
