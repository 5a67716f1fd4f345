/*
 * Runs card payment drivers end to end through the program. Start parses a devices XML, adds a
 * recording printer with Id 1, initializes each driver and wraps the collection in a
 * CustomClientProgram. Its OnMessageSent handler collects outbound messages in _sent. Tests push
 * inbound messages through Receive and Pay, then block in Wait until a message with the wanted
 * subject appears, and compare printed receipts as strings. Dispose terminates the started
 * drivers, disposes the communicator and every owned resource, then restores the runner's
 * synchronization context. The last test region checks receipt and message parsing directly,
 * without the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Nst;
using Torrador.CustomClient;
using Torrador.CustomClient.Configuration;
using Torrador.CustomClient.Drivers;
using Torrador.CustomClient.Drivers.GlobalPaymentsUK;
using Torrador.CustomClient.Drivers.MonerisCloud;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using Xunit;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Tests
{
    /// <summary>
    /// Card payment devices through the program: each is loaded from a devices XML with a recording receipt printer
    /// as its parent, started, and driven with the back office's messages; its gateway or pinpad is a stand-in on a
    /// free loopback port (the Moneris pinpad sits on a socat pty pair, which needs the ptyshim preloaded). Events
    /// come back on the test thread through a Windows Forms context, as on the program's UI thread.
    /// </summary>
    public class PaymentGatewayTests : IDisposable
    {
        /// <summary>
        /// Every outbound message with a positive DeviceId, in sending order; Wait and the
        /// assertions read it.
        /// </summary>
        private readonly List<Message> _sent = new List<Message>();
        /// <summary>
        /// Disposed only after the drivers are terminated, so servers, pads and ports outlive the
        /// drivers that talk to them.
        /// </summary>
        private readonly List<IDisposable> _owned = new List<IDisposable>();
        /// <summary>
        /// A driver is added only once its DeviceInitialize has returned, so Dispose never
        /// terminates a driver that failed to start.
        /// </summary>
        private readonly List<IDriver> _started = new List<IDriver>();
        /// <summary>
        /// DeviceId 1 matches ParentId='1' in the devices XML, which is how a driver gets its
        /// receipt printer; XML without ParentId gives the missing-printer error in the errors
        /// test.
        /// </summary>
        private readonly RecordingPrinter _printer = new RecordingPrinter { DeviceId = 1 };
        /// <summary>
        /// Captured when the test class is constructed, before Start swaps in a Windows Forms
        /// context, so that Dispose can restore it.
        /// </summary>
        private readonly SynchronizationContext _runnersContext = SynchronizationContext.Current;
        /// <summary>
        /// Set by Start; it stays null in parts that only call InitializeError, hence the
        /// null-conditional in Dispose.
        /// </summary>
        private CustomClientProgram _program;

        [Fact]
        public void Moneris_PaysWithReceiptsInTheCardholdersLanguage_AndADeclinedTokenIsRefused()
        {
            var pad = new MonerisPinpad.Pinpad { Language = "French" };
            PadPort port = Own(new PadPort(pad));
            Start("<Moneris Id='7' ParentId='1' Driver='Moneris'><Host>127.0.0.1</Host><COMPort>" + port.Port + "</COMPort><CommandTimeout>5</CommandTimeout></Moneris>");
            // OPTIONS is split on '¬' into receipt header lines, as the merchant copy assertion
            // below shows with newlines between them.
            Receive(7, "PAYMENTLOGIN", "USERID", "store7", "PASSWORD", "token", "OPTIONS", "Corner Cafe¬1 High St¬Toronto");

            Pay(7, "M1", "12.27", false);
            Assert.Equal("12.27", Value(Wait("PAYMENTRECEIVED"), "TRANSACTIONVALUE"));
            Assert.Equal("M1", Value(Wait("SAVEPAYMENTDATA"), "ORDERID"));
            // Two printouts per approved payment here: the customer copy first, then the merchant
            // copy.
            Assert.True(Pump.Until(() => _printer.Count == 2));
            Assert.Contains("Type:achat", _printer.Printed[0]);        // customer copy, in the cardholder's French
            Assert.Contains("Type:purchase", _printer.Printed[1]);     // merchant copy, always English
            Assert.Contains("Corner Cafe" + Environment.NewLine + "1 High St" + Environment.NewLine + "Toronto", _printer.Printed[1]);
            // Where the decimal separator is a comma, the receipt's "3.10" is still read as 3.10.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-CA");
            try
            {
                Pay(7, "M2", "3,10", false);
                // The M1 PAYMENTRECEIVED is still in _sent, so the test waits for a second one
                // before Wait returns the newest.
                Assert.True(Pump.Until(() => _sent.Count(m => m.Subject == "PAYMENTRECEIVED") == 2));
                Assert.Equal("3,10", Value(Wait("PAYMENTRECEIVED"), "TRANSACTIONVALUE"));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // A receipt that comes back without a date is dated now.
            pad.CardDeclined = pad.Undated = true;
            Receive(7, "REQUESTTOKEN", "MERCHANTACCOUNTNUMBER", "1", "MERCHANTREFERENCE", "T1", "CARDHOLDERNOTPRESENT", "False", "ACCOUNTID", "");
            // With the pad set to decline, the token request ends in both TOKENREFUSED and
            // PAYMENTREFUSED; the refusal carries 0.10 although the request sent no amount.
            Assert.Equal("051: DECLINED", Value(Wait("TOKENREFUSED"), "ErrorString"));
            Assert.Equal("0.10", Value(Wait("PAYMENTREFUSED"), "TRANSACTIONVALUE"));
            Assert.DoesNotContain(_sent, m => m.Subject == "TOKENGENERATEDPARTIALLY");
        }

        [Fact]
        public void MonerisCloud_PollsTheReceiptUntilCompleted_AndATimedOutPaymentIsCancelled()
        {
            var server = Own(new MonerisCloudServer.MonerisCloudServer(FreePort()));
            server.Start();
            // PollingInterval is 20, so the receipt is polled often enough for the test to finish
            // quickly.
            Start("<MonerisCloud Id='2' ParentId='1' Driver='MonerisCloud'><GatewayUrl>http://127.0.0.1:" + server.Port
                + "/</GatewayUrl><TerminalId>P1</TerminalId><PollingInterval>20</PollingInterval></MonerisCloud>");
            Receive(2, "PAYMENTLOGIN", "USERID", "store1", "PASSWORD", "token", "OPTIONS", "Corner Cafe¬1 High St¬Toronto");

            Pay(2, "C1", "12.27", false);
            Message paid = Wait("PAYMENTRECEIVED");
            Assert.Equal(new[] { "12.27", "P1", "ICC" }, new[] { Value(paid, "TRANSACTIONVALUE"), Value(paid, "TERMINALID"), Value(paid, "CAPTUREMETHOD") });
            Assert.Contains("<ResponseCode>027</ResponseCode>", Value(Wait("SAVEPAYMENTDATA"), "PAYMENTDATA"));
            Assert.True(Pump.Until(() => _printer.Count == 2));
            Assert.Contains("Approved - THANK YOU", _printer.Printed[1]);
            Assert.All(_printer.Printed, p => Assert.Contains("$12.27", p));
            Assert.Contains(_printer.Printed, p => p.Contains("Customers with visual impairments"));

            // The test expects this second payment to end in PAYMENTCANCELLED with the timeout
            // text, not in PAYMENTERROR.
            Pay(2, "C2", "5.99", false);
            Assert.Equal("Payment has timed out. Try again!", Value(Wait("PAYMENTCANCELLED"), "ERRORMSG"));
        }

        [Fact]
        public void MonerisCloud_CommandsWindow_ClosesTheBatchWithTheDaysTotals()
        {
            var server = Own(new MonerisCloudServer.MonerisCloudServer(FreePort()));
            server.Start();
            Start("<MonerisCloud Id='2' ParentId='1' Driver='MonerisCloud'><GatewayUrl>http://127.0.0.1:" + server.Port
                + "/</GatewayUrl><TerminalId>P1</TerminalId><PollingInterval>20</PollingInterval></MonerisCloud>");
            Receive(2, "PAYMENTLOGIN", "USERID", "store1", "PASSWORD", "token", "OPTIONS", "Cafe¬Street¬Town");
            Pay(2, "C1", "12.27", false);
            Wait("PAYMENTRECEIVED");

            string output = null;
            // OnDialog is armed first because its timer must already be running when
            // ExtraConfigure opens the dialog and blocks in its loop. output is therefore only
            // read after ExtraConfigure has returned and the dialog has closed.
            OnDialog<frmMonerisCloudConfiguration>(form => ((Button)form.Controls["btnBatchClose"]).PerformClick(),
                form => (output = form.Controls["lblOutput"].Text).Contains("Host Purchase Total"));
            ((IHasExtraConfig)_program.Devices.GetDeviceById(2)).ExtraConfigure();
            Assert.Contains("BatchClose Completed Approved", output);
            Assert.Contains("Host Purchase Count: 1" + Environment.NewLine + " Host Purchase Total: 12.27", output);
        }

        [Fact]
        public void GlobalPayments_PaysWithTheLoginsCredentials_PrintsReceipts_AndReprintsSavedData()
        {
            var gateway = Own(new GlobalPaymentsXLink.XLinkServer(FreePort()));
            gateway.Start();
            Start("<GlobalPaymentsPinpad Id='3' ParentId='1' Driver='GlobalPaymentsPinpad'><GatewayUrl>http://127.0.0.1:" + gateway.Port
                + "</GatewayUrl><Timeout>10</Timeout></GlobalPaymentsPinpad>");
            // OPTIONS here is JSON rather than '¬'-separated text. CreditWebId and
            // CreditWebTerminalId reappear as XWEBID in the gateway request and as TERMINALID in
            // the result.
            Receive(3, "PAYMENTLOGIN", "USERID", "u", "PASSWORD", "p", "OPTIONS",
                "{\"CreditWebId\":\"C1\",\"CreditWebTerminalId\":\"CT1\",\"CreditWebAuthKey\":\"ck\",\"RecieptStoreName\":\"Corner Shop\"}");

            Pay(3, "G1", "12.3", false);
            Message paid = Wait("PAYMENTRECEIVED");
            Assert.Equal(new[] { "CT1", "VISA" }, new[] { Value(paid, "TERMINALID"), Value(paid, "SCHEMENAME") });
            // Only the first 11 characters are compared: a dd-MMM-yyyy date such as "05-Mar-2024".
            Assert.Equal(DateTime.Now.ToString("dd-MMM-yyyy"), Value(paid, "TRANSACTIONDATETIME").Substring(0, 11));
            // The amount "12.3" is sent with two decimals as 12.30.
            Assert.Contains("<AMOUNT>12.30</AMOUNT>", gateway.Requests[0]);
            Assert.Contains("<XWEBID>C1</XWEBID>", gateway.Requests[0]);
            // In this driver the merchant copy prints before the customer copy; each is identified
            // by its last non-blank line.
            Assert.Equal(new[] { "MERCHANT COPY", "CUSTOMER COPY" }, _printer.Printed.Select(p => p.Trim().Split('\n').Last()));
            Assert.StartsWith(Environment.NewLine + "Corner Shop", _printer.Printed[1]);

            // Sending the saved PAYMENTDATA back reprints a customer copy identical to the first
            // one.
            Receive(3, "PRINTPAYMENTDATA", "PAYMENTDATA", Value(Wait("SAVEPAYMENTDATA"), "PAYMENTDATA"));
            Assert.Equal(_printer.Printed[1], _printer.Printed[2]);

            Pay(3, "G2", "12.60", false);
            Assert.Equal("DECLINED: Declined by issuer", Value(Wait("PAYMENTREFUSED"), "ErrorString"));
        }

        [Fact]
        public void GlobalPaymentsUK_BuildCheckCancelsPayments_AndStoredReceiptsReprint()
        {
            int port = FreePort();
            // The driver is initialized before the pinpad on that port is created.
            Start("<GlobalPaymentsUKPinpad Id='5' ParentId='1' Driver='GlobalPaymentsUKPinpad'><IpPort>" + port + "</IpPort></GlobalPaymentsUKPinpad>");
            Own(new GlobalPaymentsUKPinpad.Pinpad(port));
            Receive(5, "PAYMENTLOGIN", "USERID", "u", "PASSWORD", "p", "OPTIONS", "{\"EPosNumber\":7}");

            Pay(5, "K1", "12.27", false);
            Assert.Equal("Wrong custom client build installed. Please install NET45 version", Value(Wait("PAYMENTCANCELLED"), "ERRORMSG"));

            Receive(5, "PRINTPAYMENTDATA", "PAYMENTDATA", "<Receipt reversed=\"True\"><MetaData /><CardHolderReceipt>PAID</CardHolderReceipt><CardHolderReceiptVoid>VOID</CardHolderReceiptVoid></Receipt>");
            // The receipt is marked reversed, so only the void text prints. The expected string
            // holds literal backslash-n pairs, not newlines.
            Assert.Equal(new[] { "\\n\\nVOID\\n\\n\\n\\n\\n\\n" }, _printer.Printed);
        }

        [Fact]
        public void GlobalPaymentsUK_CommandsWindow_SendsTheReportCommandAndPrintsThePinpadsReport()
        {
            int port = FreePort();
            // The host is built directly rather than through the devices XML, so the form can be
            // given it below; the program started with no devices supplies the Forms context.
            var host = new GlobalPaymentsUKServiceHost(null, port);
            var connected = false;
            host.ClientConnected += (s, e) => connected = true;
            Start("");
            host.Start();
            var pinpad = Own(new GlobalPaymentsUKPinpad.Pinpad(port));
            var requests = new List<string>();
            pinpad.Received = r => { lock (requests) requests.Add(r); };
            // The pinpad runs on a background thread so the test thread stays free to pump
            // messages while the host accepts it.
            new Thread(pinpad.Run) { IsBackground = true }.Start();
            Assert.True(Pump.Until(() => connected));

            using (var form = new frmGlobalPaymensUKConfiguration { Host = host, LoginInfo = new GlobalPaymentsUKLoginInfo { EPosNumber = 7 }, Printer = _printer })
            {
                form.Show();
                // Processes pending messages so the shown form is ready before the button click.
                Application.DoEvents();
                ((Button)form.Controls["btnZBalance"]).PerformClick();
                Assert.True(Pump.Until(() => _printer.Count == 1));
                // lblOutput carries a prefix before " >> "; only the text after the first
                // separator is compared.
                Assert.Equal("Sent to printer", form.Controls["lblOutput"].Text.Split(new[] { " >> " }, 2, StringSplitOptions.None)[1]);
            }
            // The host is closed before requests is read, so the pinpad has no further exchange
            // with it.
            host.Close();
            Assert.Equal("0700000000101826ZBAL000000A010B010", requests.Single());
            // The report header also starts with literal backslash-n pairs and shows EPosNumber 7
            // as two digits, "07".
            Assert.StartsWith("\\n\\nEPOS 07  Z BALANCE\n", _printer.Printed[0]);
        }

        [Fact]
        public void Capita_ReportsPinpadProgress_TheResult_AndReprintsSavedData()
        {
            var gateway = Own(new CapitaSmartGateway.SmartGatewayServer(FreePort()));
            // Constructed with port 0; Port is read after Start to build the XML.
            var smartClient = Own(new CapitaSmartGateway.SmartClient(0) { StepMs = 500 });
            gateway.Start();
            smartClient.Start();
            Start("<CapitaPinpad Id='4' ParentId='1' Driver='CapitaPinpad'><SmartGatewayServiceUrl>http://127.0.0.1:" + gateway.Port
                + "/</SmartGatewayServiceUrl><SmartClientAddress>127.0.0.1</SmartClientAddress><SmartClientPort>" + smartClient.Port + "</SmartClientPort></CapitaPinpad>");

            Pay(4, "C1", "12.27", false);
            Message paid = Wait("PAYMENTRECEIVED");
            Assert.Equal(new[] { "12.27", "VISA", "ICC" }, new[] { Value(paid, "TRANSACTIONVALUE"), Value(paid, "SCHEMENAME"), Value(paid, "CAPTUREMETHOD") });
            // At least one progress message is sent while the payment runs, besides the final
            // result.
            Assert.Contains(_sent, m => m.Subject == "PAYMENTPROGRESS");
            Message saved = Wait("SAVEPAYMENTDATA");
            Assert.Equal(new[] { "C1", "True", "Purchase" }, new[] { Value(saved, "ORDERID"), Value(saved, "APPROVED"), Value(saved, "TRANTYPE") });

            Receive(4, "PRINTPAYMENTDATA", "PAYMENTDATA", Value(saved, "PAYMENTDATA"));
            // Assert.Single holds only if the payment itself printed nothing; the one printout is
            // the reprint.
            Assert.EndsWith("CUSTOMER COPY" + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine, Assert.Single(_printer.Printed));
        }

        [Fact]
        public void Errors_MissingPrinter_BuildCheck_AndUnreachableGateways()
        {
            // Without ParentId the driver has no printer and refuses to initialize.
            Assert.Equal("No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.", InitializeError(
                "<MonerisCloud Id='2' Driver='MonerisCloud'><GatewayUrl>http://127.0.0.1:1/</GatewayUrl><TerminalId>P1</TerminalId></MonerisCloud>"));
            Assert.Equal("No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.", InitializeError(
                "<GlobalPaymentsUKPinpad Id='5' Driver='GlobalPaymentsUKPinpad'><IpPort>" + FreePort() + "</IpPort></GlobalPaymentsUKPinpad>"));
            // This driver has a ParentId, yet initialization still fails, with the build message
            // instead.
            Assert.Equal("Wrong custom client build installed. Please install NET45 version", InitializeError(
                "<PaymentExpressPinpad Id='6' ParentId='1' Driver='PaymentExpressPinpad'><GatewayUrl>http://127.0.0.1:1/</GatewayUrl></PaymentExpressPinpad>"));

            // FreePort releases the port before returning, so nothing listens there and both
            // drivers' connections fail.
            int closed = FreePort();
            Start("<GlobalPaymentsPinpad Id='3' ParentId='1' Driver='GlobalPaymentsPinpad'><GatewayUrl>http://127.0.0.1:" + closed + "/</GatewayUrl><Timeout>5</Timeout></GlobalPaymentsPinpad>"
                + "<CapitaPinpad Id='4' ParentId='1' Driver='CapitaPinpad'><SmartGatewayServiceUrl>http://127.0.0.1:" + closed
                + "/</SmartGatewayServiceUrl><SmartClientAddress>127.0.0.1</SmartClientAddress><SmartClientPort>1</SmartClientPort></CapitaPinpad>");
            Pay(3, "G1", "1.00", false);
            // Before PAYMENTLOGIN a payment is cancelled straight away and is the only message
            // sent.
            Assert.Equal("PAYMENTCANCELLED", _sent.Single().Subject);   // not logged in yet
            Receive(3, "PAYMENTLOGIN", "USERID", "u", "PASSWORD", "p", "OPTIONS", "{}");
            Pay(3, "G2", "1.00", false);
            Pay(4, "C1", "1.00", false);
            // Both drivers report PAYMENTERROR separately; the messages are then told apart by
            // DeviceId.
            Assert.True(Pump.Until(() => _sent.Count(m => m.Subject == "PAYMENTERROR") == 2));
            Assert.StartsWith("Error communicating with the Global Payments gateway: ", Value(_sent.First(m => m.DeviceId == 3 && m.Subject == "PAYMENTERROR"), "ERRORMSG"));
            Assert.StartsWith("Capita SmartGateway error: ", Value(_sent.First(m => m.DeviceId == 4 && m.Subject == "PAYMENTERROR"), "ERRORMSG"));
        }

        #region Rules the drivers rest on

        [Fact]
        public void MonerisReceipt_ResponseCodesDatesAndPadErrorsAreRead()
        {
            // Completed with code 049 counts as approved, while 050 does not. A non-numeric code
            // makes IsTransactionApproved throw a plain Exception.
            var receipt = new TerminalReceipt { Completed = "True", ResponseCode = "049", TransDate = "2024-03-05", TransTime = "14:05:09" };
            Assert.True(receipt.IsTransactionApproved());
            receipt.ResponseCode = "050";
            Assert.False(receipt.IsTransactionApproved());
            receipt.ResponseCode = "x";
            Assert.Throws<Exception>(() => receipt.IsTransactionApproved());
            Assert.Equal(new DateTime(2024, 3, 5, 14, 5, 9), receipt.GetTransDateTime());

            // For PosPad errors the number after "PosPad: " decides the case: 401 means the cancel
            // key was pressed and is not a timeout, while 613 means the pad needs initialization.
            // GetPosPadError throws when there is no number.
            receipt = new TerminalReceipt { ErrorCode = TerminalException.ErrorCodes.PosPad, ErrorMessage = "PosPad: 401" };
            Assert.True(receipt.CancelKeyPressed());
            Assert.False(receipt.HasTimedout());
            receipt.ErrorMessage = "PosPad: 613";
            Assert.True(receipt.RequiresInitialization());
            Assert.Throws<Exception>(() => TerminalExtensions.GetPosPadError("no number"));
        }

        [Fact]
        public void MonerisCloudReceipt_DatesAreTwoDigitYears_AndCodesMapToText()
        {
            // TransDate is read as a two-digit year first: "15-03-07" becomes 7 March 2015.
            // ErrorCode "400" maps to PinPadTimeout.
            var receipt = new MonerisCloudResponseTransactionReceipt { TransDate = "15-03-07", TransTime = "14:05:09", ResponseCode = "051", ErrorCode = "400" };
            Assert.Equal(new DateTime(2015, 3, 7, 14, 5, 9), receipt.GetTransDateTime());
            Assert.Equal(MonerisCloudResponseTransactionErrorCode.PinPadTimeout, receipt.ErrorCodeEnum);
            var result = new MonerisCloudResult { ResponseType = MonerisCloudResponseType.TransactionReceipt, TransactionReceipt = receipt };
            Assert.False(result.IsTransactionApproved());
            // The text comes from ResponseCode 051 even though an ErrorCode is also set; unmapped
            // codes such as 11 give "Unknown error".
            Assert.Equal("Expired Card", result.GetError());
            Assert.Equal("Unknown error", MonerisCloudResponseExtensions.GetResponseCodeDescription(11));
            // The result holds this same receipt object, so changing its code changes what the
            // result reports.
            receipt.ResponseCode = "049";
            Assert.True(result.IsTransactionApproved());
        }

        [Fact]
        public void GlobalPaymentsUKMessages_RequestsAreFixedWidth_AndAnswersAreReadByTheirRoot()
        {
            // The request is a fixed-width string: its first two digits follow EPosNumber, "03"
            // here and "07" in the report test.
            Assert.Equal("0300001250101826" + "0000000000" + "A010B010", new GlobalPaymentsUKPaymentRequest { EPosNumber = 3, Amount = 12.5M }.GetString());
            // The refund request differs from the sale only in its thirteenth character, '2'
            // instead of '1'.
            Assert.Equal("0300001250102826", new GlobalPaymentsUKPaymentRequest { EPosNumber = 3, Amount = 12.5M, PaymentType = GlobalPaymentsUKPaymentMode.Refund }.GetString().Substring(0, 16));
            // FromString chooses the response class by the root element; an unknown root throws an
            // ArgumentException or a subclass of it.
            var answer = (GlobalPaymentsUKResponseMessageCommand)GlobalPaymentsUKResponseMessage.FromString("<Command><Result>cancelled</Result></Command>");
            Assert.Equal(GlobalPaymentsUKTransactionResponse.Cancelled, answer.TransactionStatus);
            Assert.Equal("Cancelled", answer.GetUserMessage());
            var receipt = (GlobalPaymentsUKResponseMessageReceipt)GlobalPaymentsUKResponseMessage.FromString(
                "<Receipt><MetaData><IssuerName>VISA</IssuerName><RequiresSignatureVerification>true</RequiresSignatureVerification></MetaData><MerchantReceipt>M</MerchantReceipt></Receipt>");
            Assert.Equal(new object[] { "VISA", true, "M" }, new object[] { receipt.MetaData.IssuerName, receipt.MetaData.RequiresSignatureVerification, receipt.MerchantReceipt });
            Assert.ThrowsAny<ArgumentException>(() => GlobalPaymentsUKResponseMessage.FromString("<Unknown />"));
        }

        #endregion

        #region Program, messages and stand-ins

        /// <summary>Loads and starts the devices as the program does, under a recording printer (Id 1).</summary>
        private void Start(string devicesXml)
        {
            // Set before any device is created or initialized, so set-up code that reads
            // SynchronizationContext.Current sees the Forms context rather than the runner's.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
            devices.Add(_printer);
            // Mono, in the test runner's second AppDomain only (the program runs in the default one): the first SOAP
            // client there (Capita's) swaps in the web configuration system, which loses Tests.dll.config; put it back.
            FieldInfo configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Read before the first DeviceInitialize and restored after the last, so the swap is
            // undone whichever driver triggers it.
            object appConfig = configSystem.GetValue(null);
            foreach (IDriver driver in devices.OfType<IDriver>())
            {
                driver.DeviceInitialize();
                _started.Add(driver);
            }
            configSystem.SetValue(null, appConfig);
            // A control whose handle exists on this thread; the program uses it as its invoker. It
            // is owned so that Dispose releases it.
            Control invoker = Own(new Control());
            invoker.CreateControl();
            _program = new CustomClientProgram(devices, invoker);
            // Messages with DeviceId 0 or less are not recorded, so _sent holds only device
            // traffic.
            _program.OnMessageSent += m => { if (m.DeviceId > 0) _sent.Add(m); };
        }

        /// <summary>
        /// Builds the devices without the printer or the program, initializes only the first one,
        /// and returns the message of the DriverInitialisationFailure it must throw. Any other
        /// outcome fails the test.
        /// </summary>
        private string InitializeError(string devicesXml)
        {
            DeviceCollection devices = ConfigurationController.GetConfiguredDevices("<Devices>" + devicesXml + "</Devices>", true);
            return Assert.Throws<DriverInitialisationFailure>(() => ((IDriver)devices[0]).DeviceInitialize()).Message;
        }

        /// <summary>
        /// nameValues alternates name and value, so it needs an even count. The message goes
        /// straight to the program's handler on the test thread, as if it had arrived from the back
        /// office.
        /// </summary>
        private void Receive(int deviceId, string subject, params string[] nameValues)
        {
            Message message = new Message(deviceId, subject);
            for (int i = 0; i < nameValues.Length; i += 2)
                message.MessageParameters.Add(new MessageParameter(nameValues[i], nameValues[i + 1]));
            _program.Communicator_MessageReceived(message);
        }

        /// <summary>
        /// Sends the full payment request with fixed flags; only the reference, amount and refund
        /// vary. refund.ToString() gives "True" or "False".
        /// </summary>
        private void Pay(int deviceId, string reference, string amount, bool refund)
        {
            Receive(deviceId, "REQUESTPAYMENT", "MERCHANTACCOUNTNUMBER", "1", "MERCHANTREFERENCE", reference, "AMOUNT", amount, "CASHBACKAMOUNT", "0",
                "REFUND", refund.ToString(), "OFFLINE", "False", "FORCEONLINE", "False", "CARDHOLDERNOTPRESENT", "False", "AUTHORISEONLY", "False",
                "CONTINUOUSAUTHORITY", "False", "RECOVEREDTRANSACTION", "False", "ALLOWZEROVALUE", "False", "UNATTENDEDDEVICE", "False",
                "ELECTRONICCOMMERCE", "False", "ALLOWCNPBETTING", "False", "ACCOUNTID", "");
        }

        /// <summary>The last message sent with this subject, once there is one.</summary>
        private Message Wait(string subject)
        {
            // Fails with the subject named if the message never arrives. When a subject repeats,
            // the newest one is returned.
            Assert.True(Pump.Until(() => _sent.Any(m => m.Subject == subject)), subject + " was not sent");
            return _sent.Last(m => m.Subject == subject);
        }

        private static string Value(Message message, string name)
        {
            return message.MessageParameters[name].Value;
        }

        /// <summary>Acts on the next dialog of this type once it shows, and closes it once done holds (its modal loop runs this timer).</summary>
        private static void OnDialog<T>(Action<T> act, Func<T, bool> done) where T : Form
        {
            // A Forms timer ticks through the thread's message loop, so it still fires while the
            // dialog's modal loop runs.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            // After 10 seconds the form is closed even if done never holds, so the modal call
            // returns and the test fails on its assertions instead of hanging.
            DateTime end = DateTime.Now.AddSeconds(10);
            bool acted = false;
            timer.Tick += (s, e) =>
            {
                // Hidden instances are skipped, so the timer waits until the dialog is actually
                // shown.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // act runs on the first tick that finds the form; later ticks only poll done.
                if (!acted)
                    act(form);
                acted = true;
                if (done(form) || DateTime.Now > end)
                {
                    // The timer is disposed before the form closes, so no further tick acts on a
                    // closing form.
                    timer.Dispose();
                    form.Close();
                }
            };
            timer.Start();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped at once,
            // so the port is returned free but unreserved.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns the item so it can be created, registered and used in one expression.
        /// </summary>
        private T Own<T>(T item) where T : IDisposable
        {
            _owned.Add(item);
            return item;
        }

        public void Dispose()
        {
            // Drivers are terminated first, while the servers and pads they use are still up.
            _started.ForEach(d => d.DeviceTerminate());
            (_program?.Communicator as IDisposable)?.Dispose();
            _owned.ForEach(o => o.Dispose());
            SynchronizationContext.SetSynchronizationContext(_runnersContext);
        }

        private class RecordingPrinter : ReceiptPrinter
        {
            public readonly List<string> Printed = new List<string>();
            /// <summary>
            /// Printing can come from driver threads while polling predicates read Count on the
            /// test thread, hence the lock.
            /// </summary>
            public int Count { get { lock (Printed) return Printed.Count; } }
            /// <summary>
            /// Records the text instead of printing it; the tests compare these strings.
            /// </summary>
            public override void PrintText(string text) { lock (Printed) Printed.Add(text); }
        }

        /// <summary>
        /// A socat pty pair: the program's side is linked as /dev/ttyS&lt;N&gt; (so the driver's port check finds it), the
        /// Moneris pinpad stand-in answers on the other side.
        /// </summary>
        private sealed class PadPort : IDisposable
        {
            private readonly Process _socat;
            private readonly FileStream _input, _output;
            /// <summary>
            /// The /dev/ttyS path given to the driver as its COMPort.
            /// </summary>
            public readonly string Port;

            public PadPort(MonerisPinpad.Pinpad pad)
            {
                // Reads this process's memory map to confirm the shim library is loaded before
                // anything touches the pty.
                Assert.True(File.ReadAllText("/proc/self/maps").Contains("ptyshim"),
                    "SerialPort.Open on a pty needs socat and LD_PRELOAD=libptyshim.so (gcc -shared -fPIC -o libptyshim.so ../shared/ptyshim.c -ldl)");
                // A random number from 100 to 999 is drawn again while that path already exists,
                // so an existing device link is never overwritten.
                do Port = "/dev/ttyS" + new Random().Next(100, 1000); while (File.Exists(Port));
                string device = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
                // socat links two raw ptys with echo off: Port for the driver, and a temporary
                // path for the pinpad side.
                _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + device) { UseShellExecute = false });
                // socat creates the links asynchronously; both must exist within 5 seconds.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(device), 5000), "socat made no pty pair");
                // Separate read and write streams on the pad side, each with a one-byte buffer so
                // bytes pass without waiting to fill a buffer.
                _input = new FileStream(device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                _output = new FileStream(device, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                new Thread(() =>
                {
                    // An IOException is expected once socat is killed and the pty disappears; it
                    // ends the thread quietly.
                    try { pad.Run(new StreamReader(_input), new StreamWriter(_output)); }
                    catch (IOException) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                // Kill throws InvalidOperationException if socat has already exited, which is
                // ignored.
                try { _socat.Kill(); } catch (InvalidOperationException) { }
                // The wait is bounded so disposal cannot hang; the streams are closed afterwards.
                _socat.WaitForExit(2000);
                _input.Dispose();
                _output.Dispose();
            }
        }

        #endregion
    }
}
