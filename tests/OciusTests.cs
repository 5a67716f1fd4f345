/*
 * Tests the Ocius payment path at three levels: the DALTATO.OciusCtrl Ocius control with its
 * transaction and status TCP connections, the windowless plug-in, and the program's OciusPayware
 * (device 3) and Ocius (device 4) drivers. Control010 builds an Ocius control by reflection and
 * collects its static status messages. ProgramRig loads devices from XML into a
 * CustomClientProgram, feeds it messages and records what it sends, and Dialogs answers the modal
 * windows the drivers open. Most tests start an OciusServer with two users, then check the
 * requests it records and the status codes or program messages that come back. A few use raw
 * TcpListeners instead, to deliver status and reply text in chosen pieces.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using DALTATO.OciusCtrl;
using OciusStub;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.Win.DeviceHandling.Plugins.OciusWindowless;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;
using Ocius = DALTATO.OciusCtrl.Ocius;

namespace Tests
{
    /// <summary>
    /// The Ocius service stand-in on free loopback ports, driven by DALTATO.OciusCtrl's socket control, by
    /// the windowless plug-in, and through the program by the OciusPayware and Ocius drivers.
    /// </summary>
    public class OciusTests
    {
        /// <summary>
        /// The control's stored ID and PIN are static properties, while its end points and
        /// CreateStatusSocket are instance members, so both Static and Instance are needed.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void Sale_WhenNotLoggedIn_LogsInWithStoredIdAndResends()
        {
            // The control holds "1234"/"5678" as its stored ID and PIN but is not logged in yet.
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "1234", "5678"))
            {
                Assert.True(ctl.Ocius.SendTxnRecord("12.50", "REF1", "ACC9"));

                Ocius.StatusMessageArgs paid = ctl.WaitFor(Ocius.StatusCodes.SuccesfullPayment);
                // The first T record is refused because no user is logged in; the control then
                // sends L2 with the stored ID and PIN and sends the same T record again.
                Assert.Equal(new[] { "T", "L2", "T" }, server.Requests.Select(r => r.Split(',')[0]));
                Assert.Equal("L2,1234,5678,*", server.Requests[1]);
                string[] sale = server.Requests[2].Split(',');
                // A transaction record has 30 comma-separated fields; the positions checked next
                // hold the values BuildTxnCmd puts there for a sale, followed by the amount, the
                // reference and the account.
                Assert.Equal(30, sale.Length);
                Assert.Equal(new[] { "01", "0000", "12.50", "REF1", "ACC9" }, new[] { sale[2], sale[3], sale[10], sale[22], sale[23] });
                Assert.Contains(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.PedUserNotLoggedIn);
                Assert.Contains(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.AwaitingCard && m.ScreenMessage == "Present/Insert Card");
                // BuildTxnResponse parses the parameter text of the payment message into a
                // TRecordResponse.
                Ocius.TRecordResponse result = Ocius.BuildTxnResponse(paid.Parameters);
                Assert.Equal(Ocius.TxnResponseCodes.Completed, result.Result);
                Assert.Equal("12.50", result.TotalTxnValueProcessed);
                Assert.NotEqual("", result.AuthCode);
            }
        }

        [Fact]
        public void Unattended_SignaturePromptIsRejected_PaymentUnsuccessful()
        {
            // With an empty stored ID and PIN the control cannot log in by itself, so the test
            // calls Login.
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "", ""))
            {
                Assert.True(ctl.Ocius.Login(true, "1234", "5678"));
                ctl.WaitFor(Ocius.StatusCodes.LoginSuccess);
                ctl.WaitUntilIdle();
                // Queued prompts are raised during the next transaction, so this one falls on the
                // sale below and not on the login.
                server.Prompts.Add("signature");

                Assert.True(ctl.Ocius.SendTxnRecord("20", "REF2", ""));

                Ocius.StatusMessageArgs refused = ctl.WaitFor(Ocius.StatusCodes.UnsuccesfullPayment);
                // In unattended mode the control answers the signature prompt itself with this
                // request, and the payment then ends unsuccessful.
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
                // With HoldCard the server stays at Awaiting Card, which gives the cancel time to
                // arrive.
                server.HoldCard = true;
                Assert.True(ctl.Ocius.SendTxnRecord("5.00", "REF3", ""));
                ctl.WaitFor(Ocius.StatusCodes.AwaitingCard);

                // ContinueTxn sends a CONTTXN request carrying the action's code, which is checked
                // below.
                Assert.True(ctl.Ocius.ContinueTxn(Ocius.ContinueActionIDs.CancelTransaction));

                ctl.WaitFor(Ocius.StatusCodes.TransactionCancelled);
                Assert.Contains("CONTTXN,12,", server.Requests);
                Assert.DoesNotContain(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.SuccesfullPayment);
            }
        }

        [Fact]
        public void TxnRecord_FieldsInOrder_AccountOnlyForVx820()
        {
            // The constructor is skipped because only the device type and mode matter here;
            // BuildTxnCmd is static, yet its output follows SetupUnattendedMode, so that setting
            // is kept in shared state.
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
            // With Vx820 the account "77" fills field 23, with UX that field stays empty, and with
            // no device selected nothing is built at all.
            Assert.Equal("T,,02,0104,,,,,,,7.25,,,,,,,,,,,,R9,77,,,1,,1,1\r\n", Ocius.BuildTxnCmd(record));
            ocius.SetupUnattendedMode(Ocius.DeviceTypes.UX, true);
            Assert.Equal("T,,02,0104,,,,,,,7.25,,,,,,,,,,,,R9,,,,1,,1,1\r\n", Ocius.BuildTxnCmd(record));
            ocius.SetupUnattendedMode(Ocius.DeviceTypes.NotSelected, true);
            Assert.Equal("", Ocius.BuildTxnCmd(record));
        }

        [Fact]
        public void TxnResponse_ExtendedFieldsOnlyForKnownLengths()
        {
            // Eighteen fields; the tenth, 20240131235958, is read as yyyyMMddHHmmss, which gives
            // 31 Jan 2024 23:59:58.
            string head = "0,1,12.50,0.00,0.00,4761****0119,2812,,,20240131235958,M1,T1,VISA,,0042,AUTH1,,PIN VERIFIED";
            // ICC becomes field 19 and the 19 commas push TXN1 to field 38, so the reply has 40
            // fields and every extended field is filled.
            Ocius.TRecordResponse full = Ocius.BuildTxnResponse(head + ",ICC" + new string(',', 19) + "TXN1,SRV,1");
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 58), full.TxnDateTime);
            Assert.Equal(new[] { "AUTH1", "PIN VERIFIED", "ICC", "TXN1", "1" },
                new[] { full.AuthCode, full.CustomerVerificationMethod, full.CaptureMethod, full.TransactionID, full.CardSchemeNo });

            // Twenty fields: the first eighteen are still read, but CaptureMethod stays null.
            Ocius.TRecordResponse basic = Ocius.BuildTxnResponse(head + ",ICC,826");
            Assert.Equal("PIN VERIFIED", basic.CustomerVerificationMethod);
            Assert.Null(basic.CaptureMethod);

            // Three fields yield only the result, which the assertions below expect to read as
            // Completed.
            Ocius.TRecordResponse broken = Ocius.BuildTxnResponse("-85,1,0.00");
            Assert.Equal(Ocius.TxnResponseCodes.Completed, broken.Result);
            Assert.Null(broken.CustomerVerificationMethod);
        }

        [Fact]
        public void StatusLines_SplitAcrossReads_AreJoinedBeforeParsing()
        {
            // Only a status listener is needed, so the transaction port passed is 1; with no
            // server, Control010 does not wait, and the accept below takes the connection
            // CreateStatusSocket opened.
            TcpListener status = new TcpListener(IPAddress.Loopback, 0);
            status.Start();
            using (Control010 ctl = new Control010(null, "", "", 1, ((IPEndPoint)status.LocalEndpoint).Port))
            using (TcpClient service = status.AcceptTcpClient())
            {
                ctl.Ocius.SetupUnattendedMode(Ocius.DeviceTypes.Vx820, false);
                NetworkStream stream = service.GetStream();
                // Writes ASCII text, then sleeps 100 ms so each piece tends to reach the control
                // in a read of its own.
                Action<string> send = text => { stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length); stream.Flush(); System.Threading.Thread.Sleep(100); };
                send("T1,1,4");
                // "T1,1,4" and "6,Ready," join into "T1,1,46,Ready,"; "T1,3," is held back until
                // the next piece completes it.
                send("6,Ready,\r\nT1,2,12,Pin Entry,\r\nT1,3,");
                send("24,Voice Referral,0800 123\r\n");

                ctl.WaitFor(Ocius.StatusCodes.VoiceReferral);
                Assert.Equal(new[] { Ocius.StatusCodes.Ready, Ocius.StatusCodes.PinEntry, Ocius.StatusCodes.VoiceReferral },
                    ctl.Messages.Select(m => m.StatusCode).Where(c => c != Ocius.StatusCodes.StatusSocketConnected && c != Ocius.StatusCodes.TxnSocketError).ToArray());
                // The line carries "Pin Entry", but the control reports its own screen text for
                // that code.
                Assert.Equal("Enter PIN", ctl.Messages.Single(m => m.StatusCode == Ocius.StatusCodes.PinEntry).ScreenMessage);
                status.Stop();
            }
        }

        [Fact]
        public void TxnReplies_TwoInOneReadAndALineEndInOneByte_AreEachParsed()
        {
            // The control opens the transaction connection only when it sends, so that listener is
            // accepted after SendTxnRecord.
            TcpListener txn = new TcpListener(IPAddress.Loopback, 0), status = new TcpListener(IPAddress.Loopback, 0);
            txn.Start();
            status.Start();
            using (Control010 ctl = new Control010(null, "", "", ((IPEndPoint)txn.LocalEndpoint).Port, ((IPEndPoint)status.LocalEndpoint).Port))
            using (TcpClient service = status.AcceptTcpClient())
            {
                Assert.True(ctl.Ocius.SendTxnRecord("12.50", "R1", ""));
                using (TcpClient terminal = txn.AcceptTcpClient())
                {
                    NetworkStream stream = terminal.GetStream();
                    Action<string> send = text => { stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length); stream.Flush(); System.Threading.Thread.Sleep(100); };
                    // Two replies arrive in one read and the second ends with "\r"; the "\n" comes
                    // in a separate read, and both replies must still be parsed.
                    send("-135,0,,,,,,,,,,,,,,,,Timeout\r\n0,1,12.50,,,,,,,,,,,,,,,PIN VERIFIED\r");
                    send("\n");

                    Ocius.StatusMessageArgs paid = ctl.WaitFor(Ocius.StatusCodes.SuccesfullPayment);
                    Assert.Contains(ctl.Messages, m => m.StatusCode == Ocius.StatusCodes.TimeoutWaitingForCard);
                    Assert.Equal("12.50", Ocius.BuildTxnResponse(paid.Parameters).TotalTxnValueProcessed);
                }
                txn.Stop();
                status.Stop();
            }
        }

        [Fact]
        public void Amount_WithSeparatorOrSign_IsRefusedAndNothingSent()
        {
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "", ""))
            {
                // A thousands separator and a sign are each refused with a GeneralError, and
                // nothing reaches the server.
                Assert.False(ctl.Ocius.SendTxnRecord("1,000.00", "R", ""));
                Assert.False(ctl.Ocius.SendTxnRecord("-5", "R", ""));
                Assert.Equal(2, ctl.Messages.Count(m => m.StatusCode == Ocius.StatusCodes.GeneralError && m.StatusDescription == "Invalid Amount Format"));
                Assert.Empty(server.Requests);
            }
        }

        [Fact]
        public void WindowlessPlugin_LoadsAndStopsAtTheControlsConstructor_ItsHandlerMapsResults()
        {
            // The Plugins builder loads the plug-in beside the program; its Initialize subscribes to the
            // control's messages and then builds the DALTATO.OciusCtrl control, which Mono cannot compile.
            IOciusWindowless plugin = OciusWindowlessBuilder.GetOciusWindowless();
            Exception stop = Record.Exception(() => plugin.Initialize("", "127.0.0.1", 1, "PDF", Path.GetTempPath(), "r.txt"));
            // The failure leaves the plug-in object usable, and the subscription made before it is
            // still in place.
            Assert.Contains("System.Printing", stop.Message);

            var paid = new List<PaymentSuccessfullEventArgs>();
            var cancelled = new List<Torrador.Win.DeviceHandling.Plugins.OciusWindowless.PaymentCancelledEventArgs>();
            // Because Initialize subscribed to the control's static messages, the Control010 below
            // raises these handlers too.
            plugin.OnPaymentSuccessfull += a => paid.Add(a);
            plugin.OnPaymentCancelled += a => cancelled.Add(a);
            using (OciusServer server = startServer())
            using (Control010 ctl = new Control010(server, "1234", "5678"))
            {
                // Where the decimal separator is a comma, the terminal's "12.50" is still read as 12.50.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    Assert.True(ctl.Ocius.SendTxnRecord("12.50", "W1", "A1"));
                    ctl.WaitFor(Ocius.StatusCodes.SuccesfullPayment);
                    ctl.WaitUntilIdle();
                }
                finally { System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null; }
                // Clearing makes the next WaitFor match the refund's Awaiting Card instead of the
                // sale's, since WaitFor returns the first match.
                ctl.Clear();
                server.HoldCard = true;
                // A refund asked of the plug-in goes out as one, through the control it would have built.
                plugin.GetType().GetField("_ociusCtrl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(plugin, ctl.Ocius);
                plugin.CollectPayment("A1", "W2", 3m, true);
                ctl.WaitFor(Ocius.StatusCodes.AwaitingCard);
                // Field 2 of the last T record is "02", the same value the TxnRecord test shows
                // for a refund.
                Assert.Equal("02", server.Requests.Last(r => r.StartsWith("T,")).Split(',')[2]);
                server.CancelOnTerminal();
                ctl.WaitFor(Ocius.StatusCodes.TransactionCancelled);
            }
            // Only the sale succeeded; its amount is 12.50 even though the de-DE culture was in
            // force while it was parsed.
            PaymentSuccessfullEventArgs sale = Assert.Single(paid);
            Assert.Equal(12.50m, sale.Amount);
            Assert.Equal("22160001", sale.TerminalId);
            Assert.NotEqual("", sale.AuthCode);
            // The refund cancelled on the terminal reaches the plug-in's cancel handler with this
            // text.
            Assert.Equal("Transaction Cancelled", Assert.Single(cancelled).Message);
        }

        [Fact]
        public void Payware_LoginThenAnotherAccountReplacesItWithTheManagerPin()
        {
            using (OciusServer server = startServer())
            using (ProgramRig rig = new ProgramRig(payware(server)))
            {
                paywareLogin(rig, "5678");
                // The first login goes to user 1234.
                Assert.Equal("1234", server.LoggedInUser);

                // A login for another account makes the login window show its input panel; the
                // chooser then types the manager PIN and presses Replace Account.
                using (Dialogs.Answer(f => f is frmOciusPaywareLogin && Dialogs.Find(f, "pnlUserInput").Visible
                    ? Dialogs.Type(f, "txtInput", "9999", "btnReplaceAccount") : null))
                    rig.Receive(3, "PAYMENTLOGIN", "USERID", "4321", "PASSWORD", "8765", "OPTIONS", "");

                Assert.Equal("4321", server.LoggedInUser);
                // The server expects the manager PIN, "9999" from startServer, in this request
                // before it switches to user 4321.
                Assert.Contains("CONTTXN,34,MGRPIN=9999", server.Requests);
                // Logins produce no program messages, so nothing was sent.
                Assert.Empty(rig.Sent);
            }
        }

        [Fact]
        public void Payware_SaleAnswersTheCashbackReferralSignatureAndReceiptPrompts()
        {
            using (OciusServer server = startServer())
            using (ProgramRig rig = new ProgramRig(payware(server)))
            {
                paywareLogin(rig, "5678");
                foreach (string prompt in new[] { "cashback", "referral", "signature", "receipt" })
                    server.Prompts.Add(prompt);

                // Only pinpad windows are answered: the referral's code is typed when the input
                // box is shown, and every other prompt just gets Yes.
                using (Dialogs.Answer(f => !(f is frmOciusPaywarePinpad) ? null
                    : Dialogs.Find(f, "txtInput").Visible ? Dialogs.Type(f, "txtInput", "AB12CD", "btnYes") : Dialogs.Click(f, "btnYes")))
                    rig.Receive(3, "REQUESTPAYMENT", ProgramRig.Payment("INV42", "25.00", false));

                // One CONTTXN per queued prompt, in the order the prompts were added; only the
                // second one carries the typed code.
                Assert.Equal(new[] { "CONTTXN,30", "CONTTXN,7,AUTHCODE=AB12CD", "CONTTXN,3", "CONTTXN,73" }, server.Requests.Where(r => r.StartsWith("CONTTXN")).ToArray());
                Message paid = rig.Single("PAYMENTRECEIVED");
                Assert.Equal(new[] { "25.00", "AB12CD", "SIGNATURE VERIFIED", "22160001" },
                    ProgramRig.Values(paid, "TRANSACTIONVALUE", "AUTHORISATIONCODE", "CUSTOMERVERIFICATIONMETHOD", "TERMINALID"));
                Assert.Equal(new[] { "SALE", "True", "INV42", "25.00" }, ProgramRig.Values(rig.Single("SAVEPAYMENTDATA"), "TRANTYPE", "APPROVED", "ORDERID", "AMOUNT"));
            }
        }

        [Fact]
        public void Payware_RefundAndTokenRegistration()
        {
            using (OciusServer server = startServer())
            using (ProgramRig rig = new ProgramRig(payware(server)))
            {
                paywareLogin(rig, "5678");
                rig.Receive(3, "REQUESTPAYMENT", ProgramRig.Payment("RF7", "4.20", true));
                rig.Receive(3, "REQUESTTOKEN", "MERCHANTACCOUNTNUMBER", "M1", "MERCHANTREFERENCE", "TK1", "CARDHOLDERNOTPRESENT", "False", "ACCOUNTID", "");

                string[][] records = server.Requests.Where(r => r.StartsWith("T,")).Select(r => r.Split(',')).ToArray();
                // The refund record has "02", the amount and "1" in field 26; the token
                // registration has "01", "0.00" and "3", the field TRecord's RegisterForAccount
                // fills in the Payware record test.
                Assert.Equal(new[] { "02", "4.20", "1" }, new[] { records[0][2], records[0][10], records[0][26] });
                Assert.Equal(new[] { "01", "0.00", "3" }, new[] { records[1][2], records[1][10], records[1][26] });
                Assert.Equal("4.20", ProgramRig.Values(rig.Single("PAYMENTRECEIVED"), "TRANSACTIONVALUE")[0]);
                Assert.Equal("REFUND", ProgramRig.Values(rig.Single("SAVEPAYMENTDATA"), "TRANTYPE")[0]);
                Assert.StartsWith("TKN", ProgramRig.Values(rig.Single("TOKENGENERATED"), "GENERATEDTOKEN")[0]);

                // Where the decimal separator is a comma, the record still carries a decimal point.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // Both the current thread and new threads get fr-FR, so an amount of "1,50" must
                // still go out as "1.50".
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                try { rig.Receive(3, "REQUESTPAYMENT", ProgramRig.Payment("RF8", "1,50", false)); }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null; }
                Assert.Equal("1.50", server.Requests.Last(r => r.StartsWith("T,")).Split(',')[10]);
            }
        }

        [Fact]
        public void Payware_ReportCommandAndConfigureWindowButtons_ThenLogout()
        {
            using (OciusServer server = startServer())
            using (ProgramRig rig = new ProgramRig(payware(server)))
            {
                paywareLogin(rig, "5678");
                // The command text is passed as it stands, and success comes back through a
                // callback message.
                rig.Receive(3, "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE", "COMMAND", "REP,2");
                Assert.Equal(new[] { "False", "Command triggered" }, ProgramRig.Values(rig.Single("CUSTOMCOMMANDONPAYMENTDEVICECALLBACK"), "ISERROR", "MESSAGE"));

                // Z - Report, and once its window has closed, Close.
                bool clicked = false;
                // Only the configuration window is answered, and nothing is done while a reports
                // window is open; the first answer clicks Z - Report and sets clicked, and the
                // next one clicks Close.
                using (Dialogs.Answer(f => !(f is frmOciusPaywareConfiguration) || Application.OpenForms.OfType<frmOciusPaywareReports>().Any() ? null
                    : !clicked ? Dialogs.Click(f, "btnReportsZ", () => clicked = true) : Dialogs.Click(f, "btnClose")))
                    ((IHasExtraConfig)rig.Devices.GetDeviceById(3)).ExtraConfigure();
                rig.Receive(3, "PAYMENTLOGOUT");
                Assert.True(Pump.Until(() => server.LoggedInUser == null));

                // Skip(1) leaves out the login request; the Z button results in "REP,1" and the
                // logout in "O,0".
                Assert.Equal(new[] { "REP,2", "REP,1", "O,0" }, server.Requests.Skip(1));
            }
        }

        [Fact]
        public void Payware_RefusedLoginDeclinedAndCancelledSales_NoService()
        {
            // The rig is declared outside so it outlives the server; the last login then runs with
            // no service.
            ProgramRig rig;
            using (OciusServer server = startServer())
            {
                rig = new ProgramRig(payware(server));
                // PIN "0000" is wrong for user 1234, so the last message sent is a PAYMENTERROR.
                paywareLogin(rig, "0000");
                Assert.Equal("PAYMENTERROR", rig.Sent.Last().Subject);
                paywareLogin(rig, "5678");
                // A card limit of 10 declines the sale of 10.01.
                server.CardLimit = 10m;
                rig.Receive(3, "REQUESTPAYMENT", ProgramRig.Payment("D1", "10.01", false));
                Assert.Equal(new[] { "7", "5: Declined" }, ProgramRig.Values(rig.Single("PAYMENTREFUSED"), "TRANSACTIONRESULT", "ErrorString"));
                server.HoldCard = true;
                // The chooser cancels on the terminal once the pinpad window is open and the
                // server's last status line shows Awaiting Card.
                using (Dialogs.Answer(f => f is frmOciusPaywarePinpad && server.StatusSent.Last().Contains(",3,Awaiting Card") ? server.CancelOnTerminal : (Action)null))
                    rig.Receive(3, "REQUESTPAYMENT", ProgramRig.Payment("C1", "5.00", false));
                Assert.Equal("Cancelled", ProgramRig.Values(rig.Single("PAYMENTCANCELLED"), "ERRORMSG")[0]);
            }
            using (rig)
            {
                paywareLogin(rig, "5678");
                // With the server disposed, the login fails with a message starting "Login
                // Error:".
                Assert.StartsWith("Login Error:", ProgramRig.Values(rig.Sent.Last(), "ERRORMSG")[0]);
            }
        }

        [Fact]
        public void Ocius_LoginSaleAndCardNotPresentSaleWithConfirmedAuthorisation()
        {
            using (OciusServer server = startServer())
            using (ProgramRig rig = new ProgramRig(ocius(server)))
            {
                // The Ocius driver reports login results as notices, not as program messages.
                rig.Receive(4, "PAYMENTLOGIN", "USERID", "1234", "PASSWORD", "5678", "OPTIONS", "*");
                rig.WaitForNotice("Login Success");
                rig.Receive(4, "REQUESTPAYMENT", ProgramRig.Payment("OC1", "15.75", false));
                rig.WaitFor("PAYMENTRECEIVED");
                rig.Receive(4, "REQUESTPAYMENT", ProgramRig.Payment("OC2", "5.75", false, notPresent: true));
                // Both payments must have produced a PAYMENTRECEIVED before the requests are
                // compared.
                Assert.True(Pump.Until(() => rig.Sent.Count == 2));

                // Apart from amount and reference, the two records differ only in field 3, "1000"
                // for the card-not-present sale, and the authorisation is then confirmed with
                // "CONTTXN,20".
                Assert.Equal(new[] { "L2,1234,5678,*", "T,,01,0000,,,,,,,15.75,,,,,,,,,,,,OC1,AC1,,,1,,1,1", "T,,01,1000,,,,,,,5.75,,,,,,,,,,,,OC2,AC1,,,1,,1,1", "CONTTXN,20" },
                    server.Requests);
                Assert.Equal(new[] { "15.75", "ICC" }, ProgramRig.Values(rig.Sent[0], "TRANSACTIONVALUE", "CAPTUREMETHOD"));
                Assert.Equal(new[] { "PAYMENTRECEIVED", "5.75", "KEYED" }, new[] { rig.Sent[1].Subject }.Concat(ProgramRig.Values(rig.Sent[1], "TRANSACTIONVALUE", "CAPTUREMETHOD")));
            }
        }

        [Fact]
        public void Ocius_RefusedLoginDeclinedAndCancelledSales_NoService()
        {
            ProgramRig rig;
            using (OciusServer server = startServer())
            {
                rig = new ProgramRig(ocius(server));
                rig.Receive(4, "PAYMENTLOGIN", "USERID", "1234", "PASSWORD", "0000", "OPTIONS", "*");
                rig.WaitForNotice("Invalid User ID or PIN");
                rig.Receive(4, "PAYMENTLOGIN", "USERID", "1234", "PASSWORD", "5678", "OPTIONS", "*");
                rig.WaitForNotice("Login Success");
                server.CardLimit = 10m;
                rig.Receive(4, "REQUESTPAYMENT", ProgramRig.Payment("D1", "10.01", false));
                // This driver's ErrorString is the plain "Declined", without the "5: " the Payware
                // driver puts in front.
                Assert.Equal(new[] { "7", "Declined" }, ProgramRig.Values(rig.WaitFor("PAYMENTREFUSED"), "TRANSACTIONRESULT", "ErrorString"));
                server.HoldCard = true;
                rig.Receive(4, "REQUESTPAYMENT", ProgramRig.Payment("C1", "5.00", false));
                Assert.True(Pump.Until(() => server.StatusSent.Last().Contains(",3,Awaiting Card")));
                // The cancel is sent while the server still holds the card step.
                rig.Receive(4, "PAYMENTCANCEL");
                Assert.Equal("Transaction Cancelled", ProgramRig.Values(rig.WaitFor("PAYMENTCANCELLED"), "ERRORMSG")[0]);
                Assert.Equal(new[] { "PAYMENTREFUSED", "PAYMENTCANCELLED" }, rig.Sent.Select(m => m.Subject));
            }
            using (rig)
            {
                rig.Receive(4, "REQUESTPAYMENT", ProgramRig.Payment("N1", "1.00", false));
                // After the server is disposed, a payment ends in a communication error.
                Assert.StartsWith("Ocius communication error:", ProgramRig.Values(rig.WaitFor("PAYMENTERROR"), "ERRORMSG")[0]);
            }
        }

        [Fact]
        public void PaywareRecords_FieldsInOrder_ResponseNeedsEighteenFields()
        {
            string record = OciusPaywareCommunicator.BuildTxnCmd(new TRecord { transType = 2, modifier = 1000, TxnValue = "7.25", TxnReference = "R9", AccoundID = "77", RegisterForAccount = 3 });
            // RegisterForAccount 3 lands in field 26 and the account "77" in field 23; the record
            // ends with Environment.NewLine.
            Assert.Equal("T,,02,1000,,,,,,,7.25,,,,,,,,,,,,R9,77,,,3,,1,1" + Environment.NewLine, record);

            // ICC is field 19 and the 21 commas put "1" in field 40.
            TRecordResponse full = OciusPaywareCommunicator.BuildTxnResponse("0,1,12.50,0.00,0.00,4761****0119,2812,,,20240131235958,M1,T1,VISA,,0042,AUTH1,,PIN VERIFIED,ICC" + new string(',', 21) + "1");
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 58), full.TxnDateTime);
            Assert.Equal(new[] { "12.50", "AUTH1", "PIN VERIFIED", "ICC", "1" }, new[] { full.TotalTxnValueProcessed, full.AuthCode, full.CustomerVerificationMethod, full.CaptureMethod, full.CardSchemeNo });
            // Three fields are too few for this parser, which indexes past the end of the split
            // array.
            Assert.Throws<IndexOutOfRangeException>(() => OciusPaywareCommunicator.BuildTxnResponse("-85,1,0.00"));
        }

        /// <summary>
        /// Logs in, then lets the login window's closed status connection finish: under Mono its
        /// pending read ends with "interrupted" a moment after it was closed, and an error from it
        /// would reach the next window the driver opens (the communicator raises errors of any of
        /// its status connections).
        /// </summary>
        private static void paywareLogin(ProgramRig rig, string pin)
        {
            rig.Receive(3, "PAYMENTLOGIN", "USERID", "1234", "PASSWORD", pin, "OPTIONS", "");
            // A condition that never holds turns this call into a plain 300 ms wait.
            Pump.Until(() => false, 300);
        }

        private static string payware(OciusServer server)
        {
            // ProgramRig wraps this element in <Devices>; the Payware driver takes separate
            // transaction and status ports.
            return string.Format("<PaymentDevice Id='3' Driver='OciusPayware'><IpAddress>127.0.0.1</IpAddress><TxnPort>{0}</TxnPort><StatusPort>{1}</StatusPort></PaymentDevice>",
                server.TxnPort, server.StatusPort);
        }

        private static string ocius(OciusServer server)
        {
            // The Ocius driver is given only the transaction port, with a Timeout of 10.
            return string.Format("<PaymentDevice Id='4' Driver='Ocius'><IpAddress>127.0.0.1</IpAddress><IpPort>{0}</IpPort><Timeout>10</Timeout></PaymentDevice>", server.TxnPort);
        }

        private static OciusServer startServer()
        {
            // Port 0 for both connections lets the system choose; the short step delay keeps tests
            // fast, and the manager PIN matches the one Payware_Login types.
            OciusServer server = new OciusServer(0, 0) { StepDelayMs = 5, CardTimeoutMs = 10000, ManagerPin = "9999" };
            server.Users["1234"] = "5678";
            server.Users["4321"] = "8765";
            server.Start();
            return server;
        }

        /// <summary>
        /// The DALTATO.OciusCtrl constructor cannot run under Mono: its body names WPF's System.Printing
        /// (LocalPrintServer), which Mono lacks, so the whole constructor fails to compile at run
        /// time with FileNotFoundException before its first line. The control is therefore made
        /// without it and given what the constructor sets for a Vx820 in unattended mode without
        /// receipt printing: device and mode (SetupUnattendedMode), the two end points, the stored
        /// ID and PIN, and the status connection it opens last. Its messages are static, so they
        /// are collected here and the handler is removed at the end.
        /// </summary>
        private sealed class Control010 : IDisposable
        {
            /// <summary>
            /// Every access holds the lock, and Messages returns a copy, so a test can enumerate
            /// the list while more messages arrive.
            /// </summary>
            private readonly List<Ocius.StatusMessageArgs> _messages = new List<Ocius.StatusMessageArgs>();

            public Control010(OciusServer server, string userId, string pin, int txnPort = 0, int statusPort = 0)
            {
                // Subscribing before the status socket is opened keeps StatusSocketConnected from
                // being missed.
                Ocius.MessageReceived += collect;
                Ocius = (Ocius)FormatterServices.GetUninitializedObject(typeof(Ocius));
                Ocius.SetupUnattendedMode(Ocius.DeviceTypes.Vx820, true);
                set("remoteCmdEP", new IPEndPoint(IPAddress.Loopback, server != null ? server.TxnPort : txnPort));
                set("remoteStatusEP", new IPEndPoint(IPAddress.Loopback, server != null ? server.StatusPort : statusPort));
                set("partialMessage", "");
                typeof(Ocius).GetProperty("PedUserID", Private).SetValue(null, userId);
                typeof(Ocius).GetProperty("PedUserPIN", Private).SetValue(null, pin);
                typeof(Ocius).GetMethod("CreateStatusSocket", Private).Invoke(Ocius, null);
                // Without a server the caller accepts the connection on its own listener, so there
                // is nothing to wait for here.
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
                // On failure the message lists every status code received so far.
                Assert.True(Pump.Until(() => Messages.Any(m => m.StatusCode == code)), "no " + code + " in " + string.Join(", ", Messages.Select(m => m.StatusCode)));
                // First returns the earliest match, which is why Clear is needed before reusing a
                // code.
                return Messages.First(m => m.StatusCode == code);
            }

            public void Clear()
            {
                lock (_messages) _messages.Clear();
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
                // The handler is removed after CloseCtrl, then the method waits up to 3 s for the
                // transaction to end and ignores the result.
                Ocius.CloseCtrl();
                Ocius.MessageReceived -= collect;
                Pump.Until(() => !Ocius.TxnInProgress, 3000);
            }
        }
    }

    /// <summary>
    /// The program around devices loaded from a devices XML and started as its Main starts them;
    /// requests go in through its message handling and what it sends, and the devices' notices,
    /// are collected.
    /// </summary>
    internal sealed class ProgramRig : IDisposable
    {
        /// <summary>
        /// Only messages with a DeviceId above 0 are kept.
        /// </summary>
        private readonly List<Message> _sent = new List<Message>();
        private readonly List<string> _notices = new List<string>();
        /// <summary>
        /// CreateControl gives the invoker a window handle, which Control.Invoke needs.
        /// </summary>
        private readonly Control _invoker = new Control();

        public ProgramRig(string devicesXml)
        {
            _invoker.CreateControl();
            // The fragment is wrapped in a <Devices> root before it is parsed.
            Devices = ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
            Program = new CustomClientProgram(Devices, _invoker);
            Program.OnMessageSent += m => { if (m.DeviceId > 0) lock (_sent) _sent.Add(m); };
            try
            {
                // Each device is subscribed for notices before DeviceInitialize; if any step
                // throws, the communicator and invoker are disposed here, because a using block
                // does not call Dispose when the constructor fails.
                foreach (Device device in Devices)
                {
                    if (device is ISupportsNotifyMessage)
                        ((ISupportsNotifyMessage)device).OnNotifyMessage += (s, e) => { lock (_notices) _notices.Add(e.Message); };
                    ((IDriver)device).DeviceInitialize();
                }
            }
            catch (Exception)
            {
                ((IDisposable)Program.Communicator).Dispose();
                _invoker.Dispose();
                throw;
            }
        }

        public DeviceCollection Devices { get; private set; }
        public CustomClientProgram Program { get; private set; }
        public List<Message> Sent { get { lock (_sent) return _sent.ToList(); } }
        public List<string> Notices { get { lock (_notices) return _notices.ToList(); } }

        public static string[] Payment(string reference, string amount, bool refund, bool notPresent = false)
        {
            // Flat name/value pairs for Receive; the booleans go out through ToString as "True" or
            // "False".
            return new[] { "MERCHANTACCOUNTNUMBER", "M1", "MERCHANTREFERENCE", reference, "AMOUNT", amount, "CASHBACKAMOUNT", "0", "REFUND", refund.ToString(),
                "OFFLINE", "False", "FORCEONLINE", "False", "CARDHOLDERNOTPRESENT", notPresent.ToString(), "AUTHORISEONLY", "False", "CONTINUOUSAUTHORITY", "False",
                "RECOVEREDTRANSACTION", "False", "ALLOWZEROVALUE", "False", "UNATTENDEDDEVICE", "False", "ELECTRONICCOMMERCE", "False", "ALLOWCNPBETTING", "False", "ACCOUNTID", "AC1" };
        }

        public static string[] Values(Message message, params string[] names)
        {
            return names.Select(n => message.MessageParameters[n].Value).ToArray();
        }

        public void Receive(int deviceId, string subject, params string[] nameValues)
        {
            Message message = new Message(deviceId, subject);
            // Entries are taken in pairs, so an odd count throws at i + 1.
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            // Feeds the message into the program's handler as if it came from the communicator.
            Program.Communicator_MessageReceived(message);
        }

        public Message Single(string subject)
        {
            // Fails unless exactly one message with the subject has been sent.
            return Assert.Single(Sent, m => m.Subject == subject);
        }

        public Message WaitFor(string subject)
        {
            Assert.True(Pump.Until(() => Sent.Any(m => m.Subject == subject)), "no " + subject + " in " + string.Join(", ", Sent.Select(m => m.Subject)));
            // Returns the newest match.
            return Sent.Last(m => m.Subject == subject);
        }

        public void WaitForNotice(string text)
        {
            Assert.True(Pump.Until(() => Notices.Contains(text)), "no '" + text + "' in " + string.Join(" | ", Notices));
        }

        public void Dispose()
        {
            // Each driver is terminated first, then the program is cleared and the communicator
            // and invoker are disposed.
            foreach (IDriver driver in Devices)
                driver.DeviceTerminate();
            Program.ClearGracefully();
            ((IDisposable)Program.Communicator).Dispose();
            _invoker.Dispose();
        }
    }

    /// <summary>
    /// Answers the program's modal windows: a timer, which their modal loops also run, offers every
    /// visible window to a chooser; what it returns is done later from the message queue, so that
    /// a window it opens runs its own loop. All windows are disposed after 20 s, ending a stuck call.
    /// </summary>
    internal static class Dialogs
    {
        public static IDisposable Answer(Func<Form, Action> choose)
        {
            // A WinForms timer ticks on the UI thread, including inside a modal window's loop.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            Stopwatch watch = Stopwatch.StartNew();
            // While an action is queued, no further choices are made, so only one action is
            // pending at a time.
            bool pending = false;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    // After 20 s every visible window is disposed instead of being offered to the
                    // chooser.
                    if (watch.ElapsedMilliseconds > 20000)
                    {
                        form.Dispose();
                        continue;
                    }
                    Action act = pending ? null : choose(form);
                    if (act == null)
                        continue;
                    pending = true;
                    // BeginInvoke lets the tick return first, so a window the action opens runs
                    // its own loop outside the tick.
                    form.BeginInvoke((MethodInvoker)(() => { pending = false; act(); }));
                }
            };
            timer.Start();
            return timer;
        }

        public static Control Find(Form form, string name)
        {
            // Searches child controls too and fails unless exactly one control has the name.
            return form.Controls.Find(name, true).Single();
        }

        public static Action Click(Form form, string button, Action then = null)
        {
            Control b = Find(form, button);
            // A hidden or disabled button yields null, and the chooser is asked again on a later
            // tick.
            if (!b.Visible || !b.Enabled)
                return null;
            return () => { if (then != null) then(); ((Button)b).PerformClick(); };
        }

        public static Action Type(Form form, string box, string text, string button)
        {
            Action click = Click(form, button);
            // Whether the button can be clicked is checked at choice time; the text is set only
            // when the action runs.
            return click == null ? null : (Action)(() => { Find(form, box).Text = text; click(); });
        }

        /// <summary>Mono's MessageBox window: its text and the button giving the result asked for.</summary>
        public static Action MessageBox(Form form, List<string> texts, DialogResult press)
        {
            // The window is recognised by its type name, and its text is read from the private
            // field msgbox_text.
            if (form.GetType().Name != "MessageBoxForm")
                return null;
            // Falls back to the first button when none carries the requested DialogResult.
            Button button = form.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == press) ?? form.Controls.OfType<Button>().First();
            return () => { texts.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)); button.PerformClick(); };
        }
    }
}
