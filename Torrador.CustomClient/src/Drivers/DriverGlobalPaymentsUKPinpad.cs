/*
 * Connects the host's card-payment calls to a pinpad that reaches this driver through a local
 * network service host, and prints receipts on the receipt printer set as this device's parent.
 * DeviceInitialize resolves that printer, then starts the service host and relays its connection
 * events to the user; after a client disconnects the host listens again. Login stores deserialized
 * options as login info. RequestPayment runs a modal pinpad form and turns its outcome into a
 * cancelled, approved or refused event, then a save-payment-data event with the receipt XML that
 * RequestPrintPaymentData later reads back to reprint. ExtraConfigure opens a commands dialog only
 * when printer, login and connected client are all in place.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Torrador.Win.DeviceHandling.Devices;
using Torrador.CustomClient.Drivers.GlobalPaymentsUK;

namespace Torrador.CustomClient.Drivers
{
    public class DriverGlobalPaymentsUKPinpad : GlobalPaymentsUKPinpad, IDriver, ISupportsNotifyMessage, IHasExtraConfig
    {
        /// <summary>
        /// Caption for the extra configuration action, which opens the commands dialog in
        /// ExtraConfigure.
        /// </summary>
        public string ExtraConfigLabel
        {
            get
            {
                return "Commands";
            }
        }

        #region Fields

        /// <summary>
        /// Two characters, a backslash and n, rather than a newline character; PrintText pads
        /// receipts with it.
        /// </summary>
        const string NEW_LINE = "\\n";
        const string Msg_Printer_Missing = "Receipt could not be printer because no printer is available.";
        const string Msg_Printer_Missing_Startup = "No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.";
        
		/// <summary>
		/// Receipt printer resolved from the parent device in SetupReceiptPrinter; it stays null
		/// until then.
		/// </summary>
		ReceiptPrinter	_printer;
        /// <summary>
        /// Service host the pinpad client connects to; it is created and started in
        /// DeviceInitialize and handed to the payment and configuration forms.
        /// </summary>
        GlobalPaymentsUKServiceHost _serviceHost;
        /// <summary>
        /// Set by Login; ExtraConfigure refuses to open until it is present.
        /// </summary>
        GlobalPaymentsUKLoginInfo _loginInfo;

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the device wants to display a message to the user
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;
        
		public override event PaymentProcessedHandler OnPaymentProcessed;
		public override event PaymentRefusedHandler OnPaymentRefused;
		public override event PaymentErrorHandler OnPaymentError;
		public override event PaymentCancelledHandler OnPaymentCancelled;
		public override event SavePaymentDataHandler OnSavePaymentData;
		public override event TokenGeneratedHandler OnTokenGenerated;
		public override event TokenRefusedHandler OnTokenRefused;

        #endregion Events

        #region Driver Interface Function Implementations
        
        /// <summary>
        /// Initialize this device
        /// </summary>
        public void DeviceInitialize()
        {
            // Runs first so a missing or wrong parent device fails initialization before the host
            // starts listening.
            SetupReceiptPrinter();
            _serviceHost = new GlobalPaymentsUKServiceHost(this.Logfile, this.IpPort);
            _serviceHost.HostListening += new HostListeningHandler(_serviceHost_HostListening);
            _serviceHost.HostError += new HostErrorHandler(_serviceHost_HostError);
            _serviceHost.ClientConnected += new ClientConnectedHandler(_serviceHost_ClientConnected);
            _serviceHost.ClientDisconnected += new ClientDisconnectedHandler(_serviceHost_ClientDisconnected);
            try
            {
                _serviceHost.Start();
            }
            catch (Exception ex)
            {
                // Any start failure is reported as DriverInitialisationFailure with the original
                // message.
                throw new DriverInitialisationFailure(ex.Message);
            }
        }

        void _serviceHost_ClientDisconnected(object sender, ClientConnectionEventArgs args)
        {
            DisplayMessageToUser(string.Format("Client {0} disconnected", args.IpAddress));
            // Listens again so the pinpad can reconnect after dropping.
            _serviceHost.StartListening();
        }

        void _serviceHost_ClientConnected(object sender, ClientConnectionEventArgs args)
        {
            DisplayMessageToUser(string.Format("Client {0} connected", args.IpAddress));
        }

        void _serviceHost_HostError(object sender, HostErrorEventArgs args)
        {
            DisplayMessageToUser(string.Format("Host Error {0}", args.Exception.Message));
        }

        void _serviceHost_HostListening(object sender, HostInfoEventArgs args)
        {
            DisplayMessageToUser("Host listening");
        }

        /// <summary>
        /// Terminate this device
        /// </summary>
        public void DeviceTerminate()
        {
            // Null when initialization failed before the host was created.
            if (_serviceHost != null)
            {
                _serviceHost.Close();
            }
        }

        public override string ToFriendlyName()
        {
            return "Global Payments Pinpad";
        }

        public override string GetDeviceDetails()
        {
            return string.Format("{0}", this.IpPort);
        }

        public override string GetDeviceDescription()
        {
            return this.IpPort.ToString();
        }

        /// <summary>
        /// Logs the login name with the password masked, and deserializes the options string into
        /// the login info that the payment and configuration forms need. A failure is shown to the
        /// user and leaves any earlier login info in place.
        /// </summary>
        public override void Login(string login, string password, string options)
        {
            try
            {
                this.AddLog(login + ":***");
                this._loginInfo = Utility.Deserialize<GlobalPaymentsUKLoginInfo>(options);
                this.AddLog("Login");
            }
            catch (Exception ex)
            {
                DisplayMessageToUser(ex.Message);
            }
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            AddLog("RequestPayment");

            if (!ValidatePinpadRequest())
            {
                return;
            }

            // Zero or negative amounts are refused as a cancellation before any form opens.
            if (amount <= 0)
            {
                RaisePaymentCancelledEvent("Please enter an amount greater than zero.");
                return;
            }

            // Kept in a field while the dialog is open so ExtraConfigure can tell that a
            // transaction is in progress.
            _frmGlobalPaymentsUK = new frmGlobalPaymentsUKPinpad();
            try
            {
                _frmGlobalPaymentsUK.OnReceiptReady += new GlobalPaymentsUKReceiptReadyHandler(_frmGlobalPaymentsUK_OnReceiptReady);
                _frmGlobalPaymentsUK.TopMost = true;
                _frmGlobalPaymentsUK.Initialize(_serviceHost, this._loginInfo, amount, refund, merchantReference, cardholderNotPresent);
                _frmGlobalPaymentsUK.ShowDialog();
                // Runs once ShowDialog returns, that is after the form has closed, using the
                // result and error message the form recorded.
                handleTransactionResponse(_frmGlobalPaymentsUK.PaymentMetaData, _frmGlobalPaymentsUK.ErrorMessage);
            }
            catch (Exception ex)
            {
                // Exceptions from the form or from response handling become a payment error event
                // carrying the message and stack trace.
                AddLog(ex.Message + ex.StackTrace);
                RaisePaymentErrorEvent(ex.Message + ex.StackTrace);
            }
            finally
            {
                // Unsubscribes, disposes and clears the field in every case, so a later payment
                // starts with a fresh form and ExtraConfigure is no longer blocked.
                _frmGlobalPaymentsUK.OnReceiptReady -= new GlobalPaymentsUKReceiptReadyHandler(_frmGlobalPaymentsUK_OnReceiptReady);
                _frmGlobalPaymentsUK.Dispose();
                _frmGlobalPaymentsUK = null;
            }
        }

        /// <summary>
        /// An error message takes precedence over everything else and a cancellation comes next;
        /// either ends with a cancelled event and nothing is saved. Otherwise exactly one of
        /// approved or refused is raised, and the save-payment-data event follows in both cases.
        /// </summary>
        private void handleTransactionResponse(GlobalPaymentsUKPaymentMetaData response, string errorMessage)
        {
            if (Utility.ContainsData(errorMessage))
            {
                RaisePaymentCancelledEvent(errorMessage);
                return;
            }

            if (response.IsCancelled)
            {
                RaisePaymentCancelledEvent("Cancelled");
                return;
            }
        
            decimal amount = response.AmountRequested;

            DateTime tranDate = DateTime.Now;
            // A missing Receipt or MetaData throws here, and the exception surfaces through
            // RequestPayment's catch as a payment error.
            string terminalId = response.Receipt.MetaData.TerminalId;            
            string cardType =  response.Receipt.MetaData.IssuerName;
            string authCode = response.Receipt.MetaData.AuthorizationCode;
            string cardNo = response.Receipt.RawMessage;
            
            string transactionType = response.Receipt.MetaData.TransactionType;
            string transactionNumber = response.Receipt.MetaData.TransactionNumber;
            string pan =  response.Receipt.MetaData.Pan;
            string verificationMethod = response.Receipt.MetaData.VerificationMethod;
            bool isApproved = response.PaymentCollectedSuccessfully();
            string orderId = Convert.ToString(response.EPosReference);
            string captureMethod = response.Receipt.MetaData.CaptureMethod;

            string responseText = response.GetDeclineMessage();

            string merchantReference = response.MerchantReference;
            
            if (isApproved)
            {

                RaisePaymentApprovedEvent(amount, tranDate, terminalId, cardType, 
                    authCode, pan, "", "", "",verificationMethod, captureMethod);
                                        
            }
            else
            {
                // Refusals always pass response code 1, which RaisePaymentRefusedEvent puts in
                // front of the decline text.
                RaisePaymentRefusedEvent(amount, tranDate, terminalId, cardType, 
                    authCode, pan, 1, responseText);
            }
              
            // The payment counts as reversed when it wasn't collected, signature verification was
            // required and the reversal succeeded.
            bool isRecovered = !response.PaymentCollectedSuccessfully() && response.SignatureVerificationRequired &&  response.SignatureVerificationReversalSuccess; 

            //copy all attered to the payment data so the response can be printed from FOH
            XmlDocument responseAsXml = new XmlDocument();
            // With no resolver, external entities or DTDs referenced by the receipt XML aren't
            // fetched while loading.
            responseAsXml.XmlResolver = null;
            responseAsXml.LoadXml(response.Receipt.RawMessage);
            // The flag is written as True or False on the root element, and this XML is what gets
            // saved, so a later reprint can choose the void receipt.
            responseAsXml.DocumentElement.SetAttribute("reversed", Convert.ToString(isRecovered));
            RaiseSavePaymentDataEvent(tranDate, transactionNumber, merchantReference, isApproved, amount, authCode ?? string.Empty, responseAsXml.OuterXml , transactionType, false, transactionNumber, terminalId);                        
        }

        /// <summary>
        /// Prints each receipt the form produces while the transaction runs.
        /// </summary>
        void _frmGlobalPaymentsUK_OnReceiptReady(object sender, GlobalPaymentsUKReceiptReadyEventArgs e)
        {
            PrintReceipt(e.Width, e.Receipt);
        }
        
        /// <summary>
        /// Reprints from saved payment data, where content is the XML saved by
        /// handleTransactionResponse. A reversed attribute of True selects the void cardholder
        /// receipt; a missing or unparsable attribute leaves the flag false and prints the normal
        /// one. Parse or print errors are only shown to the user.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            AddLog(content);
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(content);

                bool useVoidReceitp = false;
                bool.TryParse(GetAttribute(doc.DocumentElement, "reversed", ""), out useVoidReceitp);
                GlobalPaymentsUKResponseMessageReceipt response = GlobalPaymentsUKResponseMessageReceipt.FromString(doc,content);
                string receipt = useVoidReceitp ? response.CardHolderReceiptVoid : response.CardHolderReceipt;
                this.PrintReceipt(null, receipt);
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error reading transaction object:" + ex.Message);
            }
        }

        
        #endregion Driver Interface Function Implementations

        /// <summary>
        /// Notifies subscribers under a fixed title and logs the message even when there is no
        /// subscriber.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage.Invoke(this, new NotifyUserMessageEventArgs("GlobalPaymentsPinpadUK", message));
            }
            this.AddLog(message);
        }

        /// <summary>
        /// Appends a timestamped line to Logfile; an empty Logfile turns logging off, and any write
        /// failure is swallowed so logging never interrupts a payment.
        /// </summary>
        public void AddLog(string message)
        {
            if (this.Logfile == string.Empty)
            {
                return;
            }
            
            try
                {
                    StreamWriter vWriter = File.AppendText(this.Logfile);
                    vWriter.WriteLine(System.DateTime.Now.ToString() + ": " + message);
                    vWriter.Close();
                    vWriter.Dispose();
                }
                catch
                {}
        }

        # region Raise Transaction Result Event

        /// <summary>
        /// The event and its log line happen only when there is a subscriber. Text fields pass
        /// through Optimize, so nulls become empty strings and padding is trimmed; the remaining
        /// fields are sent as zero or empty.
        /// </summary>
        private void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType,
            string authCode, string cardNo, string expiryDate, string startDate, string merchantNo,
            string verificationMethod, string captureMethod)
        {
            if(OnPaymentProcessed != null)
            {
                PaymentProcessedEventArgs paymentEvent= new PaymentProcessedEventArgs(this, amount, 0, 0, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType), 0, "", Optimize(authCode),Optimize(verificationMethod), Optimize(captureMethod));
                OnPaymentProcessed(this, paymentEvent);
                AddLog(">> Raised Payment Processed Event");
            }
        }  

        /// <summary>
        /// The response code here is always passed as 1 by the caller.
        /// </summary>
        private void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType,
            string authCode, string cardNo, int responseCode, string errorMessage)
        {
            // The result is fixed to Declined, and the message joins code and trimmed text, e.g.
            // code 1 and " Card expired " give "1: Card expired".
            if(OnPaymentRefused != null)
            {
                PaymentRefusedEventArgs paymentEvent = new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined, amount, 0, 0, "", "", "", tranDate, "", Optimize(terminalId), Optimize(cardType), 0, "", Optimize(authCode), "", Optimize(cardType), Convert.ToString(responseCode) + ": " + Optimize(errorMessage));
                OnPaymentRefused(this, paymentEvent);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        /// <summary>
        /// Raised and logged only when there is a subscriber.
        /// </summary>
        private void RaisePaymentErrorEvent(string message)
        {
            if(OnPaymentError != null)
            {
                PaymentErrorEventArgs paymentEvent= new PaymentErrorEventArgs(this, message);
                OnPaymentError(this, paymentEvent);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if(OnPaymentCancelled != null)
            {
                PaymentCancelledEventArgs paymentEvent = new PaymentCancelledEventArgs(this, message);
                OnPaymentCancelled(this, paymentEvent);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        /// <summary>
        /// Every text field is normalised with Optimize before the event is built; nothing happens
        /// without a subscriber.
        /// </summary>
        private void RaiseSavePaymentDataEvent(DateTime tranDate, string transactionId, string orderID, bool isApproved,decimal amount, string authCode, string data, string transactionType, bool isRecovered, string merchantReference,string terminalID)
        {
            if(OnSavePaymentData != null)
            {
                OnSavePaymentData(this,new SavePaymentDataEventArgs(this,
                    Optimize(data), tranDate, Optimize(transactionId), 
                    Optimize(orderID), isApproved, amount, Optimize(authCode),
                    Optimize(transactionType), isRecovered, Optimize(merchantReference),  Optimize(terminalID)));
            }
        }

        #endregion Raise Transaction Result Event

        #region Supporting Functions

        private bool ValidatePinpadRequest()
        {
            RaisePaymentCancelledEvent("Wrong custom client build installed. Please install NET45 version");
            return false;
        }

        /// <summary>
        /// The parent device must exist in the device collection and be a ReceiptPrinter; otherwise
        /// initialization fails with a message saying card payments are disabled.
        /// </summary>
        void SetupReceiptPrinter()
        {
            int vParentDeviceId = this.ParentDeviceId;
            Device device = base.DeviceCollection.GetDeviceById(vParentDeviceId);
            if(device == null)
            {
                throw new DriverInitialisationFailure(Msg_Printer_Missing_Startup);
            }
            ReceiptPrinter printer = device as ReceiptPrinter;
            if(printer == null)
            {
                throw new DriverInitialisationFailure("Invalid Parent device. Must be a printer. Card Payments will be disabled.");
            }
            _printer = printer;
        }

        /// <summary>
        /// Without a printer the user is told and nothing prints.
        /// </summary>
        private void PrintReceipt(int? width, string data)
        {
            if(_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }
            string receiptText = data;
            PrintText(receiptText);
        }

        private void PrintText(string text)
        {
            // Two NEW_LINE sequences go before the text and six after it.
            text = NEW_LINE + NEW_LINE + text + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE + NEW_LINE;

            _printer.PrintText(text);
        }

        /// <summary>
        /// Returns an empty string for null, empty or whitespace-only input, otherwise the trimmed
        /// text, e.g. "  1234 " gives "1234".
        /// </summary>
        private string Optimize(string data)
        {
            if (!ContainsData(data))
            {
                return "";
            }
            return data.Trim();
        }

        /// <summary>
        /// False for null, empty or whitespace-only strings.
        /// </summary>
        private bool ContainsData(string data)
        {
            if(String.IsNullOrEmpty(data))
            {
                return false;
            }

            return (data.Trim().Length > 0);
        }

        /// <summary>
        /// Returns the attribute's inner text, or defaultValue when the node lacks that attribute;
        /// node itself must not be null.
        /// </summary>
        public static string GetAttribute(XmlNode node, string attributeName, string defaultValue)
        {
            if (node.Attributes[attributeName] == null)
            {
                return defaultValue;
            }
            return node.Attributes[attributeName].InnerText;
        }

        #endregion Supporting Functions
        
        #region Configuration UI
        /// <summary>
        /// Checks run in order, and the first failing one shows its message and returns: no
        /// transaction in progress, a printer set and installed in Windows, login received, host
        /// created, client connected. Only then does the commands dialog open with the host, login
        /// info and printer.
        /// </summary>
        public void ExtraConfigure()
        {
            if (_frmGlobalPaymentsUK != null)
            {
                DisplayMessageToUser("Please make sure there is no transaction in progress.");
                return;
            }
            if (_printer == null)
            {
                DisplayMessageToUser("There is no printer configured to print receipts.");
                return;
            }

            if (!Utility.DoesPrinterExist(_printer.WindowsDriver))
            {
                DisplayMessageToUser("There is no printer configured to print receipts.");
                return;
            }

            if (this._loginInfo == null)
            {
                DisplayMessageToUser("Pinpad not yet logged In from FOH. Please wait. If error perists, please restart Custom Client and FOH in correct order.");
                return;
            }

            if (this._serviceHost == null)
            {
                DisplayMessageToUser("Service not running. Please wait. If error perists, please restart Custom Client and FOH in correct order.");
                return;
            }

            if (!this._serviceHost.IsClientConnected())
            {
                DisplayMessageToUser("Pinpad not connected with custom client on local area network. Please wait. If error perists, please restart Custom Client and pinpad.");
                return;
            }

            using (GlobalPaymentsUK.frmGlobalPaymensUKConfiguration form = new frmGlobalPaymensUKConfiguration())
            {
                form.Host = this._serviceHost;
                form.LoginInfo = this._loginInfo; 
                form.Printer = this._printer;
                form.ShowDialog();                
            }

        }
        #endregion

        frmGlobalPaymentsUKPinpad _frmGlobalPaymentsUK;
    }

    /// <summary>
    /// Holds a single GlobalPaymentsServiceClientXLinkEMVResult behind a plain read-write property
    /// with no other logic.
    /// </summary>
    public class GlobalPaymentsServiceClientXLinkEMVResultWrapper
    {
        private GlobalPaymentsServiceClientXLinkEMVResult _xLinkEMVResult;

        public GlobalPaymentsServiceClientXLinkEMVResult XLinkEMVResult
        {
            get
            {
                return _xLinkEMVResult;
            }

            set
            {
                _xLinkEMVResult = value;
            }
        }
    }
}
