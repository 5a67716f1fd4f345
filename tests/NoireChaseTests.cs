using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ChaseStub;
using NoireStub;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Noire terminal's HTTP stand-in and the Chase pinpad's TCP stand-in on free loopback
    /// ports, through the program.
    /// </summary>
    public class NoireChaseTests
    {
        [Fact]
        public void Noire_StartBalloonSaysUninitialised_AndSuchATerminalRefuses()
        {
            using (NoireServer terminal = startNoire(null))
            using (ProgramRig rig = new ProgramRig(noire(terminal)))
            {
                // The status is asked once, 3 s after the start.
                Assert.True(Pump.Until(() => rig.Notices.Any(), 6000));
                Assert.StartsWith("ERROR: The Terminal has not been initialized.", rig.Notices.Single());
                // The request recorded below shows how the payment becomes terminal XML: "12.50"
                // is sent as 1250 minor units, and the reference INV0012345 as its last six
                // characters, 012345.
                rig.Receive(5, "REQUESTPAYMENT", ProgramRig.Payment("INV0012345", "12.50", false));

                // 91 is the result code the refusal carries, and the value comes back as 12.5.
                Assert.Equal(new[] { "91", "12.5" }, ProgramRig.Values(rig.Single("PAYMENTREFUSED"), "TRANSACTIONRESULT", "TRANSACTIONVALUE"));
                Assert.Equal("POST /cgi-bin/cardpayment <Request Type=\"Purchase\" TranId=\"M1\" Version=\"1.0\"><Amount>1250</Amount><RefNumber>012345</RefNumber><Receipt>1</Receipt></Request>",
                    terminal.Requests.Last());
            }
        }

        [Fact]
        public void Noire_DiagnosticsInitialiseTheTerminal_ThenSaleRefundAndDayClose()
        {
            using (NoireServer terminal = startNoire(null))
            using (ProgramRig rig = new ProgramRig(noire(terminal)))
            {
                var texts = new List<string>();
                // Initialise, sync and both downloads each need a confirmation answered Yes before
                // their result box appears, while Query shows only its result.
                diagnostics(rig, texts, "btnQueryTerminal", "btnInitializeTerminal", "btnSync", "btnHost1Download", "btnHost2Download");
                rig.Receive(5, "REQUESTPAYMENT", ProgramRig.Payment("S1", "12.50", false));
                // A refund with notPresent set goes to the terminal as a PhoneMailRefund of 305
                // minor units.
                rig.Receive(5, "REQUESTPAYMENT", ProgramRig.Payment("R1", "3.05", true, notPresent: true));
                diagnostics(rig, texts, "btnCloseBusinessDay");

                Assert.Equal(new[] { "Terminal (not initialised) asked as T0001; TDMS (none); 0 payments since day close", "This can take few minutes to finish. Are you sure you want to continue?",
                    "Response:Completed", "Are you sure you want to call the sync function?", "Success", "Are you sure you want to call the Host1Download function?", "Success",
                    "Are you sure you want to call the Host2Download function?", "Success", "Are you sure you want to close the business day?", "Business day closed successfully!" }, texts);
                // Both payments come back as PAYMENTRECEIVED, in the order they were sent.
                Assert.Equal(new[] { "12.5", "3.05" }, rig.Sent.Select(m => ProgramRig.Values(m, "TRANSACTIONVALUE")[0]).ToArray());
                Assert.All(rig.Sent, m => Assert.Equal("PAYMENTRECEIVED", m.Subject));
                Assert.Contains("<Request Type=\"PhoneMailRefund\" TranId=\"M1\" Version=\"1.0\"><Amount>305</Amount>", terminal.Requests.Single(r => r.Contains("R1")));
                Assert.Equal("WARNING: The Business Day not closed.", rig.Notices.Last());
            }
        }

        [Fact]
        public void Noire_NoTerminalOrWrongPassword_FailsTheStart()
        {
            int port = freePort();
            // Nothing listens on this port, so building the rig fails with
            // DriverInitialisationFailure naming the address and port.
            Exception down = Record.Exception(() => new ProgramRig(noire(port, "secret")));
            using (NoireServer terminal = startNoire("T0001"))
            {
                // The server turns the wrong password away with HTTP 401, and the refused request
                // is not added to Requests.
                Exception refused = Record.Exception(() => new ProgramRig(noire(terminal.Port, "wrong")));
                Assert.Contains("(401) Unauthorized", refused.Message);
                Assert.Empty(terminal.Requests);
            }
            Assert.IsType<DriverInitialisationFailure>(down);
            Assert.StartsWith("Failed to connect to Noire Payment Device. Ip Address: 127.0.0.1:" + port, down.Message);
        }

        [Fact]
        public void NoireReplies_AmountsInMinorUnits_StatusBitsInHex_QueryCutFromSurroundingText()
        {
            // Amounts arrive in minor units, so 123456 becomes 1234.56, and Date and Time join
            // into one DateTime.
            NoireCardPaymentResponse paid = NoireCardPaymentResponse.FromXml("<Response Type=\"PhoneMailPurchase\" TranID=\"7\"><TotalAmount>123456</TotalAmount>"
                + "<ResponseCode>000</ResponseCode><Date>20240131</Date><Time>235958</Time><AppStatusCode>101</AppStatusCode></Response>");
            Assert.Equal(1234.56m, paid.TotalAmount);
            // The PhoneMailPurchase type attribute maps to CustomerNotPresentPurchase.
            Assert.Equal(NoireTransactionType.CustomerNotPresentPurchase, paid.TransactionType);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 58), paid.DateTime);
            // AppStatusCode is read as hex: "101" is 0x101, two set bits that together equal these
            // two flags.
            Assert.Equal(NoireAppStatusCode.TerminalNotInitialized | NoireAppStatusCode.BusinessDayCloseFailed, paid.AppStatusCode);
            // ResponseCode 000 counts as success; 005 below does not.
            Assert.True(paid.IsSuccess);

            // Text before <Response> is skipped, and DeviceInfo is still read although it follows
            // the Response element.
            NoireClientQueryResponse query = NoireClientQueryResponse.FromXml("HTTP junk <Response><TerminalID>T1</TerminalID><ResponseCode>005</ResponseCode>"
                + "<AppStatusCode>0</AppStatusCode></Response><DeviceInfo>serial 9</DeviceInfo>");
            Assert.Equal(new[] { "T1", "serial 9" }, new[] { query.TerminalId, query.DeviceInfo });
            Assert.False(query.IsSuccess);
            // A Response without the needed fields makes FromXml throw with "Device Query Failed".
            Assert.Contains("Device Query Failed", Record.Exception(() => NoireClientQueryResponse.FromXml("<Response></Response>")).Message);
        }

        [Fact]
        public void Chase_SaleAndRefundFramesReachThePinpad_HeartbeatIsRead()
        {
            using (ChasePinpadServer pinpad = new ChasePinpadServer(0) { HeartbeatMs = 60000 })
            {
                pinpad.Start();
                // The program applies the culture saved in its settings at start; a Chase site's is en-US.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // Amounts such as "1234.50" are parsed under the current culture, so en-US is set
                // to get 123450 in the frame; the finally puts the thread's own culture back.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                try
                {
                    using (ProgramRig rig = new ProgramRig("<ChasePinpad Id='7' Driver='ChasePinpad'><IpAddress>127.0.0.1</IpAddress><IpPort>" + pinpad.Port + "</IpPort><Timeout>30</Timeout></ChasePinpad>"))
                    {
                        // One heartbeat is counted once the driver connects, and the waits below
                        // expect one more after each payment frame.
                        Assert.True(Pump.Until(() => pinpad.HeartbeatsSent == 1));
                        rig.Receive(7, "REQUESTPAYMENT", ProgramRig.Payment("INV42", "1234.50", false));
                        Assert.True(Pump.Until(() => pinpad.Frames.Count == 1 && pinpad.HeartbeatsSent == 2));
                        rig.Receive(7, "REQUESTPAYMENT", ProgramRig.Payment("R9", "3.05", true));
                        Assert.True(Pump.Until(() => pinpad.Frames.Count == 2 && pinpad.HeartbeatsSent == 3));

                        // Each request's one read, 50 ms later, takes the heartbeats waiting.
                        TcpClient client = (TcpClient)typeof(ChasePinpadClientIP).GetField("_tcpClient", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(typeof(DriverChasePinpad).GetField("_pinpadClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rig.Devices.GetDeviceById(7)));
                        // Reflection reaches the driver's private socket; Available at zero means
                        // the heartbeats that were waiting have been read off it.
                        Assert.True(Pump.Until(() => client.Available == 0));
                        // Neither payment sends anything back to the back office while the rig is
                        // open.
                        Assert.Empty(rig.Sent);
                    }
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                // The sale uses code 00 and the refund 03; 1234.50 becomes 123450 and 3.05 becomes
                // 305.
                Assert.Equal(new[] { "00 123450 INV42", "03 305 R9" }, pinpad.Frames.Select(f => f.TransactionCode + " " + f.Amount + " " + f.Reference));
            }
        }

        [Fact]
        public void ChaseFrame_CodeThenSeparatedTaggedFields_EmptyOnesLeftOut()
        {
            DriverChasePinpad driver = new DriverChasePinpad();
            // The result is hex text: the transaction code first, then each non-empty field after
            // a 1C separator, each field led by its three-digit tag.
            Assert.Equal("3030" + "1C" + "303031313233" + "1C" + "303130414243", driver.BuildPaymentRequest("00", "123", "ABC"));
            // An empty reference leaves out both its separator and its field, so this frame has
            // only the amount field.
            Assert.Equal("3033" + "1C" + "30303135", driver.BuildPaymentRequest("03", "5", ""));
            // Tags are zero-padded to three digits, and 1000 keeps all four.
            Assert.Equal(new[] { "001", "010", "100", "1000" }, new[] { 1, 10, 100, 1000 }.Select(driver.FormatTagThreeDigit));
        }

        /// <summary>Opens the Diagnostics window the Devices window offers, clicks the buttons in turn and answers each message box (Yes, then OK).</summary>
        private static void diagnostics(ProgramRig rig, List<string> texts, params string[] buttons)
        {
            // "button2" is queued after the requested buttons and is clicked last.
            Queue<string> next = new Queue<string>(buttons.Concat(new[] { "button2" }));
            // The handler runs for every form shown. Message boxes are answered Yes and their text
            // added to texts. On the Diagnostics window with no message box open, the next button
            // is clicked and dequeued only after the click, so each button's boxes are answered
            // before the next one.
            using (Dialogs.Answer(f => Dialogs.MessageBox(f, texts, DialogResult.Yes)
                ?? (f is Torrador.CustomClient.UI.frmNoireExtraConfig && !Application.OpenForms.Cast<Form>().Any(o => o.GetType().Name == "MessageBoxForm") && next.Count > 0
                    ? Dialogs.Click(f, next.Peek(), () => next.Dequeue()) : null)))
                ((IHasExtraConfig)rig.Devices.GetDeviceById(5)).ExtraConfigure();
        }

        private static NoireServer startNoire(string terminalId)
        {
            // The login pos and password secret match those noire writes into device 5's XML.
            NoireServer terminal = new NoireServer(freePort(), "pos", "secret") { TerminalId = terminalId };
            terminal.Start();
            return terminal;
        }

        private static string noire(NoireServer terminal)
        {
            return noire(terminal.Port, "secret");
        }

        private static string noire(int port, string password)
        {
            // Id 5 is the id that Receive and GetDeviceById use in the tests above.
            return "<Noire Id='5' Driver='Noire'><TerminalId>T0001</TerminalId><TerminalIpAddress>127.0.0.1:" + port + "</TerminalIpAddress><TDMSIpAddress>127.0.0.2</TDMSIpAddress>"
                + "<TDMSIpAddressPort>7001</TDMSIpAddressPort><Timeout>10</Timeout><LoginName>pos</LoginName><Password>" + password + "</Password></Noire>";
        }

        private static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
