/*
 * Drives a serial-connected card pinpad through the Nst.Terminal library and reports the results
 * as the base class's payment and token events. DeviceInitialize checks the COM port, builds the
 * terminal with PinPad_Ready as its ready callback, prepares a local date file and binds the
 * parent receipt printer. Login then stores the receipt header and credentials and initializes the
 * terminal. Purchase, refund, token and void requests are sent with PinPad_TransactionFinished as
 * callback, which saves the receipt XML, prints customer and merchant copies on a background
 * worker and raises the matching events. A key exchange runs on the first ready signal of a new
 * calendar day, after an initialization error, or on demand, and its date is kept in a text file
 * under the common application data folder.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Torrador.Win.DeviceHandling;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using Torrador.Win.DeviceHandling.Devices;
using System.Linq;
using System.IO.Ports;
using System.Security.AccessControl;
using Nst;

namespace Torrador.CustomClient.Drivers
{
    public class DriverMoneris : Moneris, IDriver, IHasExtraConfig, ISupportsNotifyMessage
    {
        /// <summary>
        /// Raised by DisplayMessageToUser with the source "Moneris". ReceiptPrinter_DoWork calls
        /// DisplayMessageToUser on a BackgroundWorker thread, so handlers can be called off the UI
        /// thread.
        /// </summary>
        public event NotifyUserMessageHandler OnNotifyMessage;

        /// <summary>
        /// Stays null if DeviceInitialize throws in ValidatePortName. Login, RequestPayment,
        /// DeviceTerminate and the key exchange worker check it for null before use.
        /// </summary>
        private Nst.Terminal _pinpad;

        /// <summary>
        /// Set when SetupLocalStore fails. While true, DoesPinPadRequiresKeyExchangeOnStartup
        /// returns false and PinPad_KeyExchangeFinished skips writing the date file, so the daily
        /// automatic key exchange is off.
        /// </summary>
        private bool _localStoreUnavailable;
        /// <summary>
        /// False until PinPad_Ready runs, and reset to false by Login just before Initialize.
        /// RequestPayment refuses every payment while it is false.
        /// </summary>
        private bool _pinpadConnectionAcquired;
        /// <summary>
        /// Assigned only by SetupReceiptPrinter. While null, RequestPayment,
        /// RequestPrintPaymentData and ReceiptPrinter_DoWork refuse to go on.
        /// </summary>
        private ReceiptPrinter _printer;

        /// <summary>
        /// Set by RequestToken before it sends the token purchase. PinPad_TransactionFinished reads
        /// and clears it on the next finished transaction, and the Purchase branch uses it to tell
        /// a token purchase from an ordinary sale.
        /// </summary>
        private bool _currentTransactionIsForToken;

        /// <summary>
        /// Receipt header lines taken from the Login options. They stay empty until a Login
        /// succeeds, and GetReceiptString prints them at the top of every copy.
        /// </summary>
        private string _merchantName = "";
        private string _merchantAddressLine1 = "";
        private string _merchantAddressLine2 = "";

        /// <summary>
        /// The Raise helpers below fire these only when a handler is attached and log each one they
        /// raise. OnPaymentVoidProcessed is invoked directly in PinPad_TransactionFinished.
        /// </summary>
        public override event PaymentProcessedHandler OnPaymentProcessed;
        public override event PaymentRefusedHandler OnPaymentRefused;
        public override event PaymentErrorHandler OnPaymentError;
        public override event PaymentCancelledHandler OnPaymentCancelled;
        public override event TokenGeneratedHandler OnTokenGenerated;
        public override event TokenRefusedHandler OnTokenRefused;
        public override event SavePaymentDataHandler OnSavePaymentData;
        public override event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        public override event PaymentVoidProcessedHandler OnPaymentVoidProcessed;

        #region Constants

        /// <summary>
        /// User messages sent through DisplayMessageToUser. Those with {0} and {1} are filled with
        /// String.Format, for example the error code and its text for a failed key exchange.
        /// </summary>
        private const string Msg_PinPad_PoweringUp = "Please wait... Acquiring connection with the Pinpad. Do not use the Pinpad mean while.";
        private const string Msg_PinPad_ConnectionAcquired = "Connection established with the Pinpad. You may use it now.";

        private const string Msg_PinPad_KeyExchange_Daily = "Please wait... Pinpad needs initializing once every day. This will take couple of minutes. Do not use Pinpad mean while.";
        private const string Msg_PinPad_KeyExchange_Failed = "Pinpad initialization failed. Try restarting the Pinpad along with custom client and Foh. \\n\\n Error Code: {0} - {1}";
        private const string Msg_PinPad_KeyExchange_Success = "Pinpad initialized successfully. You may use it now.";
        private const string Msg_PinPad_KeyExchange_Manually = "Please wait... Initializing Pinpad. This will take couple of minutes.";

        private const string Msg_PinPad_Transaction_Finished_PaymentCancelled = "Payment Cancelled.";
        private const string Msg_PinPad_Transaction_Finished_Timeout = "Payment has timed out. Try again!";
        private const string Msg_PinPad_Transaction_Finished_InvalidTranCode = "Invalid Transaction Code '{0}' received which is not supported by custom client.";
        private const string Msg_PinPad_Transaction_Finished_RequiresKeyExchange = "Pinpad requires initialization. It will start now and will take couple of minutes. Do not use Pinpad mean while.";

        /// <summary>
        /// Log-only texts written by AddLog around key exchange and payment dispatch.
        /// </summary>
        private const string Log_PinPad_Transaction_Finished_RequiresKeyExchange_Starting = "Pinpad key Exchange Starting";
        private const string Log_PinPad_Transaction_Request_Recieved = "Pinpad transaction request received";
        private const string Log_PinPad_Transaction_Request_Dispatched = "Pinpad transaction request dispatched";

        private const string Msg_PinPad_Transaction_Request_NoLogin = "Pinpad auto login has not happened yet. Please make sure login details are configured in database and restart FOH.";
        private const string Msg_Store_Setup_Failure = "Failed to Setup local storage for Moneris. Daily auto initialization has been disabled. File: {0}. Message: {1}.";
        private const string Msg_PinPad_Transaction_Request_NoPrinter = "No receipt printer found. Cannot perform card payments.";
        private const string Msg_PinPad_PrintPaymentData_Request_NoPrinter = "No receipt printer found.";
        private const string Msg_PinPad_Transaction_Request_NoConnectionAcquired = "Connection with Pinpad has not been acquired yet. Try again in couple of seconds. If it still does not work, restart custom client and FOH.";
        private const string Msg_PinPad_Login_Request_ReceiptHeader_Missing = "Error parsing Pinpad receipt header info. Pinpad will not work. ";
        private const string Msg_PinPad_Login_Request_ReceiptHeader_Corrupt = "Some of the information required to print of the Pinpad receipt is missing. Pinpad will not work. ";

        private const string Msg_Printer_Missing = "Receipt could not be printer because no printer is available.";
        private const string Msg_Printer_Missing_Startup = "No receipt printer is configured to be used with Pinpad. Card Payments will be disabled.";

        private const string Msg_PinPad_Transaction_Request_ConfigError = "Pinpad is not configured correctly.";

        /// <summary>
        /// GetStorePath and GetFullFilePathLastInitialized combine these into the path of the file
        /// that holds the last key exchange date.
        /// </summary>
        private const string CustomClient_AppFolder = "TorradorCustomClient";
        private const string Moneris_LastInitialized_File = "Moneris_LastInitialized.txt";

        /// <summary>
        /// RequestToken sends a purchase of this amount. Its result is reported through the token
        /// events as well as the payment events.
        /// </summary>
        private const decimal PurchaseAmount_ForToken = 0.10M;

        #endregion

        #region Factory

        /// <summary>
        /// Does no setup here. The terminal, date file and printer are prepared in
        /// DeviceInitialize.
        /// </summary>
        public DriverMoneris()
            : base()
        { }
        #endregion

        public override string ToFriendlyName()
        {
            return "Moneris";
        }
        public override string GetDeviceDetails()
        {
            // Details and description both show only the configured Host.
            return String.Format("{0}", Host);
        }
        public override string GetDeviceDescription()
        {
            return String.Format("{0}", Host);
        }

        #region Initialization and Termination

        /// <summary>
        /// Runs its steps in a fixed order. A bad port stops everything before the terminal exists.
        /// A store failure is only reported. A missing or wrong printer throws after the terminal
        /// has already been created.
        /// </summary>
        public void DeviceInitialize()
        {
            // Throws DriverInitialisationFailure when COMPort is not among the machine's serial
            // ports, which leaves _pinpad null.
            ValidatePortName();

            // PinPad_Ready is handed to the terminal as its ready callback, and
            // PinPad_SpedPowerUpEvent shows the wait message while the device powers up.
            _pinpad = new Nst.Terminal(Nst.Language.English, PinPad_Ready);
            _pinpad.SpedPowerUpEvent += PinPad_SpedPowerUpEvent;
            // Copies the port, host and timeout settings onto the terminal before Login calls
            // Initialize.
            _pinpad.SpedCommPort = this.COMPort;
            _pinpad.Host = this.Host;
            _pinpad.CommandTimeout = this.CommandTimeout;
            _pinpad.PromptTimeout = this.PromptTimeout;

            // Creates or touches the date file that PinPad_Ready reads to decide on the daily key
            // exchange.
            SetupLocalStore();
            // Throws when the parent device is missing or is not a ReceiptPrinter.
            SetupReceiptPrinter();
        }

        /// <summary>
        /// Closes the terminal if one was created. A failure is logged and shown in a message box
        /// but not rethrown, so shutdown goes on.
        /// </summary>
        public void DeviceTerminate()
        {
            if (_pinpad != null)
            {
                try
                {
                    _pinpad.Close();
                }
                catch (Exception ex)
                {
                    AddLog("Error Closing:" + ex.Message);
                    MessageBox.Show("Some error occurred closing Moneris:" + ex.Message);
                }
            }
        }

        private void PinPad_SpedPowerUpEvent(object sender, EventArgs e)
        {
            DisplayMessageToUser(Msg_PinPad_PoweringUp);
        }

        /// <summary>
        /// Runs when the terminal signals it is ready. The first ready after construction or Login
        /// marks the connection as acquired. When the stored date is not today, it also announces
        /// and queues a key exchange.
        /// </summary>
        private void PinPad_Ready()
        {
            AddLog("PinPad_Ready");
            // Worked out before the flag changes because it decides both whether the "connection
            // established" message is shown and whether a key exchange follows. Showing both
            // messages would tell the clerk the pad is usable while it is busy initializing.
            var requiresKeyExchangeOnStartup = DoesPinPadRequiresKeyExchangeOnStartup();

            if (!_pinpadConnectionAcquired)
            {
                //if key exchange will not run on start up then
                //only then tell the clerk to wait 
                //otherwise they know about key exchange
                if (!requiresKeyExchangeOnStartup)
                {
                    DisplayMessageToUser(Msg_PinPad_ConnectionAcquired);
                }
                _pinpadConnectionAcquired = true;
            }

            // When the date file already shows today, or the store is unavailable, no key exchange
            // is started.
            if (!requiresKeyExchangeOnStartup) return;

            DisplayMessageToUser(Msg_PinPad_KeyExchange_Daily);
            QueueKeyExchangeRequest();
        }

        /// <summary>
        /// Called by the terminal when a key exchange ends. It builds a success or failure message
        /// from the error code and, if the store is available, writes today's date whatever the
        /// outcome.
        /// </summary>
        private void PinPad_KeyExchangeFinished(Nst.TerminalReceipt receipt)
        {
            var message = receipt.ErrorCode != Nst.TerminalException.ErrorCodes.Success
                ? String.Format(Msg_PinPad_KeyExchange_Failed, receipt.ErrorCode, Nst.TerminalException.GetErrorMessage(receipt.ErrorCode))
                : Msg_PinPad_KeyExchange_Success;

            if (!_localStoreUnavailable)
            {
                // Writing today's date stops PinPad_Ready from starting another exchange until the
                // calendar day changes.
                SetPinPadKeyExchangeDate(DateTime.Today);
            }
            DisplayMessageToUser(message);
        }

        /// <summary>
        /// Appends one timestamped line per call, opening and closing the file each time. An empty
        /// Logfile turns logging off, and any error is swallowed so logging never breaks the
        /// payment flow.
        /// </summary>
        public void AddLog(string message)
        {
            if (Logfile == String.Empty) return;
            try
            {
                var sw = File.AppendText(Logfile);
                sw.WriteLine(DateTime.Now.ToString() + ": " + message);
                sw.Close();
                sw.Dispose();
            }
            catch
            {
            }
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Shared callback for purchases, refunds, voids and completions. The receipt is logged,
        /// saved through OnSavePaymentData and queued for printing before any outcome event is
        /// raised.
        /// </summary>
        private void PinPad_TransactionFinished(Nst.TerminalReceipt receipt)
        {
            // The flag is copied and cleared first, so a failed or cancelled token attempt cannot
            // mark a later ordinary purchase as a token purchase.
            var wasTransactionMadeForTheToken = _currentTransactionIsForToken;
            _currentTransactionIsForToken = false;

            AddLog(receipt.Serialize());

            // RaiseSavePaymentDataEvent can blank OrderId and TransactionNo on this same receipt
            // when the response code is 991, and the code below then reads those empty values.
            RaiseSavePaymentDataEvent(receipt);
            // Printing runs on a BackgroundWorker, so the events below are raised without waiting
            // for the printer.
            PrintReceipt(receipt);

            // Error receipts go to Pinpad_TransactionFinished_Error. Receipts that did not
            // complete raise a cancelled event. Only completed receipts reach the transaction code
            // branches.
            if (receipt.HasErrored())
            {
                //SHOW ERROR SCREEN
                Pinpad_TransactionFinished_Error(receipt);
            }
            else
            {
                if (receipt.HasCompleted())
                {
                    var completed = receipt.IsTransactionApproved();
                    // A receipt without a date and time is dated now.
                    var tranDate = receipt.GetTransDateTime() ?? DateTime.Now;
                    // The amount is parsed with the invariant culture, so "0.10" becomes 0.10M
                    // whatever the machine's culture. An empty amount becomes 0.
                    var amount = !string.IsNullOrEmpty(receipt.Amount) ? Convert.ToDecimal(receipt.Amount, System.Globalization.CultureInfo.InvariantCulture) : 0.0M;
                    // Optimize turns null or whitespace into "" and trims everything else, so the
                    // events never receive null for these fields.
                    var orderId = Optimize(receipt.OrderId);
                    var captureMethod = TransformCaptureMethod(receipt.PanEntry);
                    var tranNo = Optimize(receipt.TransactionNo);
                    var cardType = Optimize(receipt.CardType);
                    var authCode = Optimize(receipt.AuthCode);
                    // Control characters not allowed in XML are removed from the host message
                    // before it is trimmed.
                    var message = Optimize(XmlCharacterWhitelist(receipt.Message));
                    var responseCode = Optimize(receipt.ResponseCode);
                    var cardNo = Optimize(receipt.Pan);
                    // AccountType "4" marks the card as credit. Any other value, including null,
                    // counts as not credit.
                    var isCreditCard = receipt.AccountType == "4" ? true : false;

                    // A Purchase made for a token raises the payment event and the matching token
                    // event. Approval raises the partial token event with the order and
                    // transaction numbers, and refusal raises both refused events.
                    if (receipt.TransCode == Nst.TransCode.Purchase && wasTransactionMadeForTheToken)
                    {
                        //if its for the token
                        if (completed)
                        {
                            RaisePaymentApprovedEvent(amount, tranDate, receipt.TerminalId, cardType, authCode, cardNo, "", "", orderId, "", captureMethod);
                            RaiseTokenGeneratedPartially(orderId, tranNo, cardType, isCreditCard);
                        }
                        else
                        {
                            RaisePaymentRefusedEvent(amount, tranDate, receipt.TerminalId, cardType, authCode, cardNo, responseCode, message);
                            RaiseTokenRefusedEvent(tranDate, receipt.TerminalId, cardType, "", responseCode, captureMethod, message);
                        }
                    }
                    else if ((receipt.TransCode == Nst.TransCode.Purchase || receipt.TransCode == Nst.TransCode.Refund))
                    {
                        if (completed)
                        {
                            RaisePaymentApprovedEvent(amount, tranDate, receipt.TerminalId, cardType, authCode, cardNo, "", "", orderId, "", captureMethod);
                        }
                        else
                        {
                            RaisePaymentRefusedEvent(amount, tranDate, receipt.TerminalId, cardType, authCode, cardNo, responseCode, message);
                        }
                    }
                    else if (receipt.TransCode == Nst.TransCode.PurchaseCorrection)
                    {
                        // The error text is passed only for a void that was not approved. The raw
                        // receipt.OrderId is used here rather than the trimmed orderId.
                        var errorMessageToNotify = completed ? "" : message;
                        OnPaymentVoidProcessed.Invoke(this, new PaymentVoidProcessedEventArgs(this, receipt.OrderId, tranNo, completed, errorMessageToNotify));
                    }
                    else
                    {
                        // Any other completed transaction code only produces a notification naming
                        // the code, and raises no payment event.
                        DisplayMessageToUser(String.Format(Msg_PinPad_Transaction_Finished_InvalidTranCode, receipt.TransCode.ToString()));
                    }
                }
                else
                {
                    RaisePaymentCancelledEvent("Transaction did not complete. Please Check the display on the Pinpad for error details.");
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order: cancel key, timeout, initialization required, then a
        /// generic error. Only the first match raises its cancelled event.
        /// </summary>
        private void Pinpad_TransactionFinished_Error(Nst.TerminalReceipt receipt)
        {
            if (receipt.CancelKeyPressed())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_PaymentCancelled);
                return;
            }

            if (receipt.HasTimedout())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_Timeout);
                return;
            }

            // When the pad needs initialization, the payment is cancelled and a key exchange is
            // queued at once, without checking the stored date.
            if (receipt.RequiresInitialization())
            {
                RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Finished_RequiresKeyExchange);
                DisplayMessageToUser(Msg_PinPad_Transaction_Finished_RequiresKeyExchange);
                QueueKeyExchangeRequest();
                return;
            }

            // The generic case uses transformErrorMessage, which can add advice for a busy pinpad.
            RaisePaymentCancelledEvent(transformErrorMessage(receipt));
        }

        public override void Login(string storeId, string appKey, string options)
        {
            try
            {
                if (_pinpad == null)
                {
                    DisplayMessageToUser("Pinpad is not configured correctly. Please check your configuration.");
                    return;
                }

                // Null, empty or whitespace-only options are reported as a missing header.
                if (!ContainsData(options))
                {
                    throw new Exception("Receipt Header not found");
                }

                // Fields after the third are ignored. Fewer than three throws, and the caught
                // exception's message is the options text itself.
                var headerParts = options.Split('¬');
                if (headerParts.Length < 3)
                {
                    throw new Exception(options);
                }

                _merchantName = Convert.ToString(headerParts.GetValue(0));
                _merchantAddressLine1 = Convert.ToString(headerParts.GetValue(1));
                _merchantAddressLine2 = Convert.ToString(headerParts.GetValue(2));
            }
            catch (Exception ex)
            {
                DisplayMessageToUser(Msg_PinPad_Login_Request_ReceiptHeader_Missing + ex.Message);
                return;
            }

            // A header field that is present but only whitespace still blocks Login.
            if (!ContainsData(_merchantName) || !ContainsData(_merchantAddressLine1) || !ContainsData(_merchantAddressLine2))
            {
                DisplayMessageToUser(Msg_PinPad_Login_Request_ReceiptHeader_Corrupt);
                return;
            }

            // The credentials must be on the terminal before Initialize. RequestPayment also
            // treats an empty StoreId or ApiToken as "not logged in".
            _pinpad.StoreId = storeId;
            _pinpad.ApiToken = appKey;

            try
            {
                // Cleared before Initialize so that the next PinPad_Ready counts as a fresh
                // connection and payments are refused until it arrives.
                _pinpadConnectionAcquired = false;
                _pinpad.Initialize();
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error Initializing Moneris:" + ex.Message);
            }
        }

        /// <summary>
        /// Logout and CancelPayment do nothing for this pinpad.
        /// </summary>
        public override void Logout() { }

        public override void CancelPayment()
        { }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund)
        {
            // The short overload forwards to the full one with every option false, no account id
            // and no account-on-file registration.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, false, false, false, false, false, false, false, false, false, false, string.Empty, RegisterAccountOnFileRequest.DoNotRegister);
        }

        public override void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType)
        {
            // This overload forwards to the RegisterAccountOnFileRequest overload with
            // DoNotRegister. The cardType argument is not passed on.
            RequestPayment(merchantAccountNumber, merchantReference, amount, cashbackAmount, refund, offline, forceOnline, cardholderNotPresent, authoriseOnly, continuousAuthority, recoveredTransaction, allowZeroValuePreAuth, unattendedDevice, electronicCommerce, cnpBetting, accountId, RegisterAccountOnFileRequest.DoNotRegister);
        }

        /// <summary>
        /// Checks configuration, login, printer and connection in that order. Each failed check
        /// raises a cancelled event and shows the same text to the user. The request then goes to
        /// the terminal, and its result arrives later in PinPad_TransactionFinished.
        /// </summary>
        public void RequestPayment(string merchantAccountNumber, string merchantReference, decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent, bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, bool electronicCommerce, bool cnpBetting, string accountId, RegisterAccountOnFileRequest registerAccountOnFile)
        {
            try
            {
                AddLog(Log_PinPad_Transaction_Request_Recieved);

                if (_pinpad == null)
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_ConfigError);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_ConfigError);
                    return;
                }

                if (string.IsNullOrEmpty(_pinpad.ApiToken) || string.IsNullOrEmpty(_pinpad.StoreId))
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_NoLogin);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoLogin);
                    return;
                }

                if (_printer == null)
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_NoPrinter);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoPrinter);
                    return;
                }

                if (!_pinpadConnectionAcquired)
                {
                    RaisePaymentCancelledEvent(Msg_PinPad_Transaction_Request_NoConnectionAcquired);
                    DisplayMessageToUser(Msg_PinPad_Transaction_Request_NoConnectionAcquired);
                    return;
                }

                // The merchant reference is sent as the order id. It comes back on the receipt,
                // where voids and token handling use it.
                var orderId = merchantReference;
                // The "F" format gives two decimal places with a decimal point whatever the
                // machine's culture. For example, 12.5 becomes "12.50".
                var amountToCharge = amount.ToString("F", System.Globalization.CultureInfo.InvariantCulture);
                // "M" is passed as the customer indicator when the cardholder is not present.
                // Otherwise the indicator is empty.
                var customerIndicator = cardholderNotPresent ? "M" : "";

                // A refund is sent as IndRefund and everything else as Purchase. Both use the same
                // amount format and callback.
                if (!refund)
                {
                    _pinpad.Purchase(orderId, amountToCharge,
                        customerIndicator, "",
                        null, "", "", "", PinPad_TransactionFinished);
                }
                else
                {
                    _pinpad.IndRefund(orderId, amountToCharge,
                        customerIndicator, "",
                        null, "", "", "", PinPad_TransactionFinished);
                }

                AddLog(Log_PinPad_Transaction_Request_Dispatched);
            }
            catch (Exception ex)
            {
                // An exception thrown while sending is reported as a cancelled payment with the
                // exception message.
                RaisePaymentCancelledEvent(ex.Message);
            }
        }

        /// <summary>
        /// Asks for a token by making a purchase of PurchaseAmount_ForToken, with the token flag
        /// set so that PinPad_TransactionFinished raises the token events. RequestPayment catches
        /// its own exceptions, so its guard failures arrive as cancelled events and not through
        /// this catch.
        /// </summary>
        public override void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent)
        {
            try
            {
                _currentTransactionIsForToken = true;
                //For pinpad $0.10 as purchase
                RequestPayment(merchantAccountNumber, merchantReference, PurchaseAmount_ForToken, 0.0M, false, false, false,
                    customerNotPresent, false, false, false, false, false, false, false, "", default(PinpadCardType));
            }
            catch (Exception ex)
            {
                // Clears the flag so a later ordinary purchase is not treated as a token purchase.
                _currentTransactionIsForToken = false;
                RaisePaymentErrorEvent(ex.Message);
            }
        }

        /// <summary>
        /// Reprints a receipt from the XML that RaiseSavePaymentDataEvent produced. It prints only
        /// a customer copy marked as a duplicate, in the language stored in the XML.
        /// </summary>
        public override void RequestPrintPaymentData(string content)
        {
            //to print receipt clerk should have printer
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_PinPad_PrintPaymentData_Request_NoPrinter);
                return;
            }

            Nst.TerminalReceipt receipt = null;
            // "English" is used if reading the XML fails before Lang is read. On that path the
            // method returns anyway.
            string lang = "English";
            try
            {
                if (!ContainsData(content))
                {
                    throw new Exception("content is empty.");
                }
                // Rebuilds the receipt object from the XML with the same serializer type used when
                // it was saved.
                XmlSerializer deserialize = new XmlSerializer(typeof(Nst.TerminalReceipt));
                receipt = (Nst.TerminalReceipt)deserialize.Deserialize(new StringReader(content));

                XmlDocument doc = new XmlDocument();
                // With no resolver set, external resources named in the XML are not fetched while
                // it loads.
                doc.XmlResolver = null;
                doc.LoadXml(content);
                // Lang is read from a child element of the root. If that element is missing,
                // SelectSingleNode returns null, the access throws, and the reprint stops with an
                // error message.
                lang = doc.DocumentElement.SelectSingleNode("Lang").InnerText;
            }
            catch (Exception ex)
            {
                DisplayMessageToUser("Error print the previous PinPad Receipt. Error: " + ex.Message);
                return;
            }

            // Passing true for ClerkRequestedToPrintReceipt stops GetReceiptString from
            // suppressing the customer copy and selects the duplicate label.
            var receiptContent = GetReceiptString(receipt, true, false, true, lang);

            if (!ContainsData(receiptContent))
            {
                DisplayMessageToUser("Nothing to print.");
                return;
            }

            _printer.PrintText(receiptContent);
        }

        /// <summary>
        /// Sends a purchase correction for an earlier order and transaction number. The result
        /// comes back through PinPad_TransactionFinished as a void event. A null _pinpad or any
        /// exception thrown while sending is reported as a payment error.
        /// </summary>
        public override void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent)
        {
            try
            {
                // Same invariant two-decimal format as RequestPayment, so 5 becomes "5.00".
                var amountInString = amount.ToString("F", System.Globalization.CultureInfo.InvariantCulture);
                var customerIndicator = cardholderNotPresent ? "M" : "";
                _pinpad.PurchaseCorrection(orderId, transactionNumber,
                    amountInString, customerIndicator,
                    "",
                    null, "", "", PinPad_TransactionFinished);
            }
            catch (Exception ex)
            {
                RaisePaymentErrorEvent(ex.Message);
            }
        }

        #endregion

        #region Notifying

        /// <summary>
        /// Raises OnNotifyMessage when a handler is attached, and always logs the text.
        /// </summary>
        private void DisplayMessageToUser(string message)
        {
            if (OnNotifyMessage != null)
            {
                OnNotifyMessage(this, new NotifyUserMessageEventArgs("Moneris", message));
            }
            AddLog(message);
        }

        #endregion

        #region Extra configuration

        /// <summary>
        /// Starts a key exchange on demand without checking the stored date. Its finish still goes
        /// through PinPad_KeyExchangeFinished, which shows the result and records today's date.
        /// </summary>
        public void ExtraConfigure()
        {
            DisplayMessageToUser(Msg_PinPad_KeyExchange_Manually);
            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += bgWorker_ExchangeKeys;
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Label for the extra configuration action that runs ExtraConfigure.
        /// </summary>
        public string ExtraConfigLabel
        {
            get { return "Initialize Pinpad"; }
        }
        #endregion

        #region Local storage and Auto KeyExchange
        /// <summary>
        /// Makes sure the folder and date file exist and are writable. On a new folder it adds an
        /// inherited Modify rule for the Users group. Any failure marks the store unavailable,
        /// which turns off automatic daily key exchange, and is reported rather than thrown.
        /// </summary>
        private void SetupLocalStore()
        {
            var storePath = GetStorePath();
            var filePath = GetFullFilePathLastInitialized(storePath);

            try
            {
                if (!Directory.Exists(storePath))
                {
                    Directory.CreateDirectory(storePath);
                    bool rightsModified = false;
                    var info = new DirectoryInfo(storePath);
                    var security = info.GetAccessControl();
                    // InheritOnly with container and object inheritance applies the rule to files
                    // and subfolders created inside the folder, not to the folder entry itself.
                    var rule = new FileSystemAccessRule("Users",
                                                        FileSystemRights.Modify,
                                                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                        PropagationFlags.InheritOnly,
                                                        AccessControlType.Allow);

                    security.ModifyAccessRule(
                        AccessControlModification.Add,
                        rule, out rightsModified);

                    info.SetAccessControl(security);
                }

                // Appending one space creates the file if it is missing and proves it can be
                // written. A file holding only spaces trims to "", which
                // GetPinPadLastKeyExchangeDateOnStartup treats as no date.
                File.AppendAllText(filePath, " ");
            }
            catch (Exception ex)
            {
                _localStoreUnavailable = true;
                DisplayMessageToUser(String.Format(Msg_Store_Setup_Failure, storePath, ex.Message));
            }
        }

        private string GetStorePath()
        {
            // The folder sits under the machine-wide application data folder, so every Windows
            // user of the machine shares it.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CustomClient_AppFolder);
        }

        private string GetFullFilePathLastInitialized(string storePath)
        {
            return Path.Combine(storePath, Moneris_LastInitialized_File);
        }

        /// <summary>
        /// Compares only calendar dates. With an available store, a date file showing yesterday, or
        /// no readable date at all, means a key exchange is needed.
        /// </summary>
        private bool DoesPinPadRequiresKeyExchangeOnStartup()
        {
            if (_localStoreUnavailable) return false;

            if (DateTime.Now.Date != GetPinPadLastKeyExchangeDateOnStartup().Date)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the date file. A missing file, empty text or unparsable text yields a date ten
        /// days back. For example, a fresh file holding " " trims to "", TryParse fails, and the
        /// date is ten days ago, which forces an exchange.
        /// </summary>
        private DateTime GetPinPadLastKeyExchangeDateOnStartup()
        {
            var path = GetFullFilePathLastInitialized(GetStorePath());
            if (File.Exists(path))
            {
                var dateString = File.ReadAllText(path);

                DateTime custom;
                if (!string.IsNullOrEmpty(dateString) && DateTime.TryParse(dateString.Trim(), out custom))
                {
                    return custom;
                }
            }
            return DateTime.Now.AddDays(-10);
        }

        /// <summary>
        /// Writes the date in day-month name-year form, replacing the file's contents. TryParse in
        /// GetPinPadLastKeyExchangeDateOnStartup reads it back with the current culture.
        /// </summary>
        private void SetPinPadKeyExchangeDate(DateTime dt)
        {
            var dateString = dt.ToString("dd-MMM-yyyy");
            var directory = GetStorePath();
            var path = GetFullFilePathLastInitialized(directory);
            File.WriteAllText(path, dateString);
        }
        #endregion

        #region Background request queue

        /// <summary>
        /// Runs the key exchange on a BackgroundWorker so the caller, often a terminal callback,
        /// returns at once.
        /// </summary>
        private void QueueKeyExchangeRequest()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += bgWorker_ExchangeKeys;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Packs the completion details into a CreditCardPreAuthCompletionState and sends them to a
        /// background worker, which passes them to the terminal after a delay.
        /// </summary>
        private void QueueCompletionRequest(string order, string transactionNo, string amount, string cc)
        {
            var arg = new CreditCardPreAuthCompletionState
            {
                OrderId = order,
                TransactionNo = transactionNo,
                Amount = amount,
                CC = cc
            };

            var worker = new BackgroundWorker();
            worker.DoWork += BgWorkerComplete_DoWork;
            worker.RunWorkerAsync(arg);
        }

        private void BgWorkerComplete_DoWork(object sender, DoWorkEventArgs e)
        {
            // Waits three seconds before sending, then sends with PinPad_TransactionFinished as
            // callback, so the result goes through the same event handling as payments.
            Thread.Sleep(3000); //Extra slepp after authcode
            var completionData = e.Argument as CreditCardPreAuthCompletionState;
            _pinpad.CreditPreauthCompletion(completionData.OrderId, completionData.TransactionNo, "0",
                completionData.CC, null, "", "", "", PinPad_TransactionFinished);
        }

        /// <summary>
        /// Does nothing when no terminal was created. Otherwise it waits three seconds, then starts
        /// the exchange with PinPad_KeyExchangeFinished as callback.
        /// </summary>
        private void bgWorker_ExchangeKeys(object sender, DoWorkEventArgs e)
        {
            if (_pinpad != null)
            {
                Thread.Sleep(3000); //Extra slepp after authcode for Pinpad internal state
                _pinpad.KeyExchange(PinPad_KeyExchangeFinished);
            }
        }

        /// <summary>
        /// Hands the receipt to a BackgroundWorker so printing never holds up the transaction
        /// callback.
        /// </summary>
        private void PrintReceipt(Nst.TerminalReceipt receipt)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += ReceiptPrinter_DoWork;
            worker.RunWorkerAsync(receipt);
        }

        /// <summary>
        /// Builds the customer copy first, then the merchant copy, and prints each one that has
        /// text. An empty customer copy, as when GetReceiptString suppresses it, is skipped.
        /// </summary>
        private void ReceiptPrinter_DoWork(object sender, DoWorkEventArgs e)
        {
            Nst.TerminalReceipt receipt = (Nst.TerminalReceipt)e.Argument;
            if (_printer == null)
            {
                DisplayMessageToUser(Msg_Printer_Missing);
                return;
            }

            string customerReceipt = GetReceiptString(receipt, true, false, false, "");
            string merchantReceipt = GetReceiptString(receipt, false, true, false, "");

            if (ContainsData(customerReceipt))
            {
                _printer.PrintText(customerReceipt);
            }
            if (ContainsData(merchantReceipt))
            {
                _printer.PrintText(merchantReceipt);
            }
        }

        /// <summary>
        /// Builds one printable copy from the receipt codes. CustomerCopy and merchantCopy pick the
        /// copy, ClerkRequestedToPrintReceipt marks a reprint, and lang overrides the receipt's own
        /// language for customer text. Lines are added in a fixed order: header, type, account,
        /// amount, card and reference data, chip data, entry notes, status, signature block and
        /// copy label.
        /// </summary>
        private string GetReceiptString(Nst.TerminalReceipt receipt, bool CustomerCopy, bool merchantCopy, bool ClerkRequestedToPrintReceipt, string lang)
        {
            string receiptString = "";
            bool approved = receipt.IsTransactionApproved();

            if (CustomerCopy == true) //customer
            {
                // A contactless ("T" or "H") purchase or pre-authorization with CVM indicator "N"
                // gets no customer copy, unless the clerk asked for a reprint. The empty return
                // makes ReceiptPrinter_DoWork skip it.
                if ((receipt.PanEntry == "T" || receipt.PanEntry == "H"))
                {
                    if ((receipt.TransType == "00" || receipt.TransType == "01"))
                    {
                        if (receipt.CvmIndicator == "N" && !(ClerkRequestedToPrintReceipt))
                        {
                            return ""; //do not print customer receipt
                        }
                    }
                }
            }

            // Three blank lines lead into the merchant header taken from Login.
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            receiptString += _merchantName;
            receiptString += Environment.NewLine + _merchantAddressLine1;
            receiptString += Environment.NewLine + _merchantAddressLine2;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            receiptString += localized(receipt, merchantCopy, "Type", lang);
            // Transaction type codes map to labels: "00" purchase, "01" pre-authorization, "02"
            // capture, "04" refund, "11" void. Any other code leaves the type label with no value
            // after it.
            if (receipt.TransType == "00") receiptString += localized(receipt, merchantCopy, "Purchase", lang);
            else if (receipt.TransType == "01") receiptString += localized(receipt, merchantCopy, "PreAuthorization", lang);
            else if (receipt.TransType == "02") receiptString += localized(receipt, merchantCopy, "Capture", lang);
            else if (receipt.TransType == "04") receiptString += localized(receipt, merchantCopy, "Refund", lang);
            else if (receipt.TransType == "11") receiptString += localized(receipt, merchantCopy, "Void", lang);

            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            receiptString += localized(receipt, merchantCopy, "Account", lang);
            string cardType = Optimize(receipt.CardType);
            // For card type "P", the account text comes from the entry mode or account type: "H"
            // entry, then account type "1" or "2". Other card types print a fixed name, and
            // unknown types print nothing after the label.
            if (cardType == "P")
            {
                if (receipt.PanEntry == "H") receiptString += localized(receipt, merchantCopy, "InteracFlashDefault", lang);
                else if (receipt.AccountType == "1") receiptString += localized(receipt, merchantCopy, "InteracChequing", lang);
                else if (receipt.AccountType == "2") receiptString += localized(receipt, merchantCopy, "InteracSavings", lang);
            }
            else if (cardType == "V") receiptString += "Visa";
            else if (cardType == "M") receiptString += "MasterCard";
            else if (cardType == "AX") receiptString += "American Express";
            else if (cardType == "SE") receiptString += "Sears";
            else if (cardType == "DC") receiptString += "Diners";
            else if (cardType == "NO") receiptString += "Discover";
            else if (cardType == "C1") receiptString += "Japan Credit Bureau";

            receiptString += Environment.NewLine + localized(receipt, merchantCopy, "Amount", lang);
            // A refund ("04") adds the localized refund word after the amount.
            if (receipt.TransType == "04") receiptString += "£" + receipt.Amount + " " + localized(receipt, merchantCopy, "Refund", lang);
            else receiptString += "£" + receipt.Amount;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            // Twelve asterisks are put in front of whatever the receipt's Pan field holds.
            receiptString += localized(receipt, merchantCopy, "CardNumber", lang) + "************" + receipt.Pan;
            receiptString += Environment.NewLine;
            // A receipt with no date and time is dated now, in month-day-year 24-hour form.
            receiptString += localized(receipt, merchantCopy, "DateTime", lang) + (receipt.GetTransDateTime() ?? DateTime.Now).ToString("MM-dd-yyyy HH:mm:ss");

            receiptString += Environment.NewLine;
            receiptString += localized(receipt, merchantCopy, "RefNumber", lang);
            // The reference number is followed by the entry mode letter, except "Q", which prints
            // as "C". For example, a swiped card "S" prints the reference number followed by "S".
            if (receipt.PanEntry == "Q") receiptString += receipt.RefNum + "C";
            else receiptString += receipt.RefNum + receipt.PanEntry;

            if (approved)
            {
                // The authorization code line is added only for approved transactions.
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "AuthCode", lang) + receipt.AuthCode;
            }
            // Only one application name is printed, chosen in order: AppPreferredName, then
            // AppLabel, then CardPlan.
            if (ContainsData(receipt.AppPreferredName))
            {
                receiptString = receiptString + Environment.NewLine + receipt.AppPreferredName;
            }
            else if (ContainsData(receipt.AppLabel))
            {
                receiptString = receiptString + Environment.NewLine + receipt.AppLabel;
            }
            else if (ContainsData(receipt.CardPlan))
            {
                receiptString = receiptString + Environment.NewLine + receipt.CardPlan;
            }
            if (ContainsData(receipt.Aid))
            {
                receiptString = receiptString + Environment.NewLine + receipt.Aid;
            }

            if (ContainsData(receipt.TvrARQC))
            {
                receiptString = receiptString + Environment.NewLine + receipt.TvrARQC;
            }

            // The ARQC, TC ACC TVR and TC ACC lines appear only on approved receipts. The two TC
            // ACC lines are left out when TvrTCACC equals TvrARQC.
            if (ContainsData(receipt.ARQC) && approved)
            {
                receiptString = receiptString + Environment.NewLine + receipt.ARQC;
            }

            if (ContainsData(receipt.TvrTCACC) && approved)
            {
                if (receipt.TvrTCACC != receipt.TvrARQC)
                {
                    receiptString = receiptString + Environment.NewLine + "TC ACC TVR " + receipt.TvrTCACC;
                }
            }

            if (ContainsData(receipt.TCACC) && approved)
            {
                if (receipt.TvrTCACC != receipt.TvrARQC)
                {
                    receiptString = receiptString + Environment.NewLine + "TC ACC " + receipt.TCACC;
                }
            }

            if (ContainsData(receipt.TSI))
            {
                receiptString = receiptString + Environment.NewLine + "TSI " + receipt.TSI;
            }

            // Entry mode notes: "Q" adds a chip malfunction note on the merchant copy only, "F" a
            // chip swiped note, and "G" a chip keyed note. Contactless "T" and "H" add a
            // no-signature note only for approved non-"P" purchases or pre-authorizations with CVM
            // "N". For "T", an empty CVM also qualifies.
            if (receipt.PanEntry == "Q")
            {
                if (merchantCopy)
                {
                    receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "ChipMalfunction", lang);
                }
            }
            else if (receipt.PanEntry == "F")
            {
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "ChipSwiped", lang);
            }
            else if (receipt.PanEntry == "G")
            {
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "ChipKeyed", lang);
            }
            else if (receipt.PanEntry == "T")
            {
                if (approved && cardType != "P" && (receipt.TransType == "00" || receipt.TransType == "01") && (!ContainsData(receipt.CvmIndicator) || receipt.CvmIndicator == "N"))
                {
                    receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "NoSignatureRequired", lang);
                }
            }
            else if (receipt.PanEntry == "H")
            {
                if (approved && cardType != "P")
                {
                    if ((receipt.TransType == "00" || receipt.TransType == "01"))
                    {
                        if (receipt.CvmIndicator == "N")
                        {
                            receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "NoSignatureRequired", lang);
                        }
                    }
                }
            }

            // The PIN verification note goes only on approved merchant copies with CVM indicator
            // "P" or "B".
            if ((receipt.CvmIndicator == "P" || receipt.CvmIndicator == "B") && approved && merchantCopy)
            {
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "VerifiedByPin", lang);
            }

            // Response codes 990 and 991 each add their own explanation line before the status
            // line.
            if (receipt.ResponseCode == "990")
            {
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "Declined990", lang);
            }
            else if (receipt.ResponseCode == "991")
            {
                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "CardRemoved991", lang);
            }


            int int_responseCode = 0;
            // A missing or non-numeric code leaves the number at 0. The ContainsData checks below
            // stop a missing code from being read as approved.
            int.TryParse(receipt.ResponseCode, out int_responseCode);

            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            string responseCode = receipt.ResponseCode ?? "";
            // The trailing code is blanked for 990 and 991, because their explanation line has
            // already been printed. Other codes, such as "027", are kept after the status word.
            if (responseCode == "991" || receipt.ResponseCode == "990") responseCode = "";

            // Cancel and timeout take precedence over any response code when the status line is
            // chosen.
            if (receipt.CancelKeyPressed())
            {
                receiptString += localized(receipt, merchantCopy, "Cancelled", lang);
            }
            else if (receipt.HasTimedout())
            {
                receiptString += localized(receipt, merchantCopy, "Timeout", lang);
            }
            else if (cardType != "P")
            {
                // For non-"P" cards, codes 0 to 49 print as approved, 990 and 991 as not
                // completed, and anything else as not approved. For example, "027" parses to 27
                // and prints ApprovedThankYou followed by 027.
                if (ContainsData(receipt.ResponseCode) && int_responseCode >= 0 && int_responseCode <= 49)
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "ApprovedThankYou", lang) + " " + responseCode;
                }
                else if (ContainsData(receipt.ResponseCode) && (int_responseCode == 990 || int_responseCode == 991))
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "NotCompleted", lang) + " " + responseCode;
                }
                else
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "NotApproved", lang) + " " + responseCode;
                }
            }
            else
            {
                // For "P" cards, codes 0 to 49 print as approved. Otherwise the ISO code decides:
                // one listed in TerminalExtensions.Iso_NotApproved prints as not approved, and any
                // other as not completed.
                if (ContainsData(receipt.ResponseCode) && int_responseCode >= 0 && int_responseCode <= 49)
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "ApprovedThankYou", lang) + " " + responseCode;
                }
                else if (TerminalExtensions.Iso_NotApproved.Contains(receipt.IsoCode))
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "NotApproved", lang) + " " + responseCode;
                }
                else
                {
                    receiptString = receiptString + receipt.IsoCode + " " + localized(receipt, merchantCopy, "NotCompleted", lang) + " " + responseCode;
                }
            }

            // The signature block appears only on approved non-"P" transactions whose CVM or entry
            // mode points to signature, or on refunds and voids.
            if (approved && cardType != "P")
            {
                if (receipt.CvmIndicator == "S" || receipt.CvmIndicator == "B" || !ContainsData(receipt.CvmIndicator) ||
                    receipt.PanEntry == "F" || receipt.PanEntry == "G" || receipt.PanEntry == "S" || receipt.PanEntry == "M" ||
                    receipt.TransType == "04" || receipt.TransType == "11")
                {
                    if (receipt.TransType == "00" || receipt.TransType == "01")
                    {
                        // For purchases and pre-authorizations, the line and cardholder message go
                        // only on the merchant copy. Contactless "T" gets them only when a CVM
                        // indicator other than "N" is present.
                        if (receipt.PanEntry != "T" || (ContainsData(receipt.CvmIndicator) && receipt.CvmIndicator != "N"))
                        {
                            if (merchantCopy)
                            {
                                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "Signature", lang) + Environment.NewLine + "_____________________________________";
                                receiptString = receiptString + Environment.NewLine + localized(receipt, merchantCopy, "CardHolderMessage", lang);
                            }
                        }
                    }
                    else if (receipt.TransType == "04" || receipt.TransType == "11")
                    {
                        if (cardType == "V")
                        {
                            if (merchantCopy)
                            {
                                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                        else if (cardType == "NO")
                        {
                            if (CustomerCopy == true)
                            {
                                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                        else if (cardType != "M")
                        {
                            if (merchantCopy)
                            {
                                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "Signature", lang) + Environment.NewLine + "_____________________________________";
                            }
                        }
                    }
                }
            }
            // The retention message goes on every customer copy. Then one copy label is added:
            // merchant, duplicate for a clerk reprint, or customer.
            if (CustomerCopy)
            {
                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "RetentionMessage", lang);
            }

            if (merchantCopy)
            {
                receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "CopyMerchant", lang);
            }
            else if (CustomerCopy)
            {
                if (ClerkRequestedToPrintReceipt)
                {
                    receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "CopyDuplicate", lang);
                }
                else
                {
                    receiptString = receiptString + Environment.NewLine + Environment.NewLine + localized(receipt, merchantCopy, "CopyCustomer", lang);
                }
            }

            // Eight line breaks are added after the copy label, ending the copy with blank lines.
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;
            receiptString += Environment.NewLine;

            return receiptString;
        }

        /// <summary>
        /// Merchant copies always use the MonerisCAN resources. Customer copies use MonerisFR only
        /// when the language is "FRENCH", compared case-insensitively after ToUpper. overrideLang
        /// wins over receipt.Lang when it has text.
        /// </summary>
        private string localized(Nst.TerminalReceipt receipt, bool merchantCopy, string key, string overrideLang)
        {
            var lang = ContainsData(overrideLang) ? overrideLang.ToUpper() : receipt.Lang.ToUpper();// ENGLISH OR FRENCH
            if (merchantCopy || lang == "ENGLISH") return Torrador.CustomClient.Drivers.MonerisCAN.ResourceManager.GetString(key);
            else if (lang == "FRENCH") return Torrador.CustomClient.Drivers.MonerisFR.ResourceManager.GetString(key);
            else return Torrador.CustomClient.Drivers.MonerisCAN.ResourceManager.GetString(key);
        }

        #endregion

        #region HelperMethods
        /// <summary>
        /// Null, empty and whitespace-only strings all count as no data.
        /// </summary>
        private bool ContainsData(string data)
        {
            return !string.IsNullOrEmpty(data) && data.Trim().Length > 0;
        }

        /// <summary>
        /// Returns "" for no data and the trimmed text otherwise, for example " 1234 " becomes
        /// "1234".
        /// </summary>
        private string Optimize(string data)
        {
            if (!ContainsData(data)) return "";
            else return data.Trim();
        }

        /// <summary>
        /// Raises the event and logs it only when a handler is attached. With no handler, nothing
        /// is logged. The other Raise helpers below follow the same pattern.
        /// </summary>
        private void RaisePaymentErrorEvent(string message)
        {
            if (OnPaymentError != null)
            {
                PaymentErrorEventArgs e = new PaymentErrorEventArgs(this, message);
                OnPaymentError(this, e);
                AddLog(">> Raised Payment Error Event:" + message);
            }
        }

        private void RaisePaymentCancelledEvent(string message)
        {
            if (OnPaymentCancelled != null)
            {
                PaymentCancelledEventArgs e = new PaymentCancelledEventArgs(this, message);
                OnPaymentCancelled(this, e);
                AddLog(">> Raised Payment Cancelled Event:" + message);
            }
        }

        /// <summary>
        /// Builds PaymentProcessedEventArgs from the amount, date, terminal, card type,
        /// authorization code and capture method, with zero or empty values in the other positions.
        /// </summary>
        private void RaisePaymentApprovedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode,
            string cardNo, string expiryDate, string startDate, string merchantNo, string verificationMethod, string captureMethod)
        {
            if (OnPaymentProcessed != null)
            {
                PaymentProcessedEventArgs e = new PaymentProcessedEventArgs(this, amount, 0.0M, 0.0M, "", "", "", tranDate, "",
                    terminalId, cardType, 0.0M, "", authCode, "", captureMethod);
                OnPaymentProcessed(this, e);
                AddLog(">> Raised Payment Processed Event");
            }
        }

        /// <summary>
        /// Raises a refusal with result Declined and a reason made of the response code, a colon
        /// and the message, for example "051: DECLINED".
        /// </summary>
        private void RaisePaymentRefusedEvent(decimal amount, DateTime tranDate, string terminalId, string cardType, string authCode,
            string cardNo, string responseCode, string errorMessage)
        {
            if (OnPaymentRefused != null)
            {
                PaymentRefusedEventArgs e = new PaymentRefusedEventArgs(this, OciusTransactionResult.Declined, amount, 0.0M, 0.0M, "", "", "", tranDate, ""
                    , terminalId, cardType, 0.0M, "", authCode, "", cardType, responseCode + ": " + errorMessage);
                OnPaymentRefused(this, e);
                AddLog(">> Raised Payment Refused Event");
            }
        }

        /// <summary>
        /// A token refusal dated DateTime.MinValue is reported as dated now. The reason text is
        /// built the same way as for payment refusals.
        /// </summary>
        private void RaiseTokenRefusedEvent(DateTime tranDate, string terminalId, string cardType, string cardNo, string responseCode, string captureMethod, string errorMessage)
        {
            if (OnTokenRefused != null)
            {
                TokenRefusedEventArgs e = new TokenRefusedEventArgs(this, OciusTransactionResult.Declined, "", "", "", "", tranDate == DateTime.MinValue ? DateTime.Now : tranDate, "", terminalId, cardType, 0.0M,
                   "", "", "", captureMethod, responseCode + ": " + errorMessage);
                OnTokenRefused(this, e);
                AddLog(">> Raised Token Refused Event");
            }
        }

        /// <summary>
        /// Reports a token purchase that was approved, passing the order and transaction numbers,
        /// the card scheme and the credit flag.
        /// </summary>
        private void RaiseTokenGeneratedPartially(string orderId, string tranNo, string cardSchemeName, bool isCreditCard)
        {
            if (OnTokenGeneratedPartially != null)
            {
                OnTokenGeneratedPartially(this, new TokenGeneratedPartiallyEventArgs(this, orderId, tranNo, cardSchemeName, isCreditCard));
            }
        }

        /// <summary>
        /// Serializes the whole receipt to XML before anything else, so the saved text keeps the
        /// original fields. RequestPrintPaymentData later rebuilds a receipt from this text for
        /// reprints.
        /// </summary>
        private void RaiseSavePaymentDataEvent(Nst.TerminalReceipt receipt)
        {
            string serialized = "";
            XmlSerializer serializer = new XmlSerializer(receipt.GetType());
            using (StringWriter textWriter = new StringWriter())
            {
                serializer.Serialize(textWriter, receipt);
                serialized = textWriter.ToString();
            }

            if (OnSavePaymentData != null)
            {
                var tranDate = receipt.GetTransDateTime() ?? DateTime.Now;
                decimal? amount = null;
                if (!string.IsNullOrEmpty(receipt.Amount))
                {
                    amount = Convert.ToDecimal(receipt.Amount, System.Globalization.CultureInfo.InvariantCulture);
                }
                // For response code 991, the transaction and order numbers are cleared on the
                // receipt object itself before the event is built. PinPad_TransactionFinished
                // reads the receipt after this call, so it then sees those values empty.
                if (receipt.ResponseCode == "991")
                {
                    receipt.TransactionNo = string.Empty;
                    receipt.OrderId = string.Empty;
                }
                // The terminal id falls back to RefNum when TerminalId is null, and null order,
                // transaction and authorization values are sent as "".
                OnSavePaymentData(this, new SavePaymentDataEventArgs(this, serialized, tranDate, receipt.TransactionNo ?? "", receipt.OrderId ?? ""
                    , receipt.IsTransactionApproved(), amount, receipt.AuthCode ?? "", receipt.TransType, false, receipt.StoreId, receipt.TerminalId ?? receipt.RefNum));
            }
        }

        /// <summary>
        /// Binds the receipt printer from the parent device. A missing parent or one that is not a
        /// ReceiptPrinter throws DriverInitialisationFailure and leaves _printer null.
        /// </summary>
        private void SetupReceiptPrinter()
        {
            var id = this.ParentDeviceId;
            var device = this.DeviceCollection.GetDeviceById(id);
            if (device == null)
            {
                throw new DriverInitialisationFailure(Msg_Printer_Missing_Startup);
            }
            var printer = device as ReceiptPrinter;
            if (printer == null)
            {
                throw new DriverInitialisationFailure("Invalid Parent device. Must be a printer. Card Payments will be disabled.");
            }
            _printer = printer;
        }

        /// <summary>
        /// Compares COMPort with the machine's serial port names without regard to case, so "com3"
        /// matches "COM3". Throws DriverInitialisationFailure when no name matches.
        /// </summary>
        private void ValidatePortName()
        {
            var availablePorts = SerialPort.GetPortNames();
            var foundPort = false;

            foreach (var port in availablePorts)
            {
                if (port.ToUpper() == COMPort.ToUpper())
                {
                    foundPort = true;
                    break;
                }
            }

            if (!foundPort)
            {
                throw new DriverInitialisationFailure(String.Format("Port {0} does not exist", COMPort));
            }
        }

        /// <summary>
        /// Maps entry mode letters to capture method names: "S"/"F" swipe, "M"/"G" keyed, "C" chip,
        /// "T" and "H" contactless kinds. Any other value, including null, is returned unchanged.
        /// </summary>
        private String TransformCaptureMethod(String method)
        {
            String captureMethodToReturn = "";
            switch (method)
            {
                case "S":
                case "F":
                    captureMethodToReturn = "Swipe";
                    break;
                case "M":
                case "G":
                    captureMethodToReturn = "Keyed";
                    break;
                case "C":
                    captureMethodToReturn = "ICC";
                    break;
                case "T":
                    captureMethodToReturn = "ContactlessMagswipe";
                    break;
                case "H":
                    captureMethodToReturn = "ContactlessEMV";
                    break;
                default:
                    captureMethodToReturn = method;
                    break;
            }
            return captureMethodToReturn;
        }

        /// <summary>
        /// Builds the text for a generic terminal error: the library's message for the error code
        /// followed by the receipt's own error text when it has any.
        /// </summary>
        public string transformErrorMessage(Nst.TerminalReceipt receipt)
        {
            if (receipt.HasErrored())
            {
                if (receipt.ErrorCode == Nst.TerminalException.ErrorCodes.CommFailure)
                {
                    try
                    {
                        // For a communication failure, TerminalExtensions.GetPosPadError reads a
                        // code from the error text. Code 162 gets a message telling the clerk the
                        // pad is still busy with a previous request. If reading the code throws,
                        // the generic text is returned.
                        if (TerminalExtensions.GetPosPadError(receipt.ErrorMessage) == 162)
                        {
                            return receipt.ErrorMessage + " Pinpad is still processing last request. If you are in middle of 'Initialization', please wait for 'initialization' to continue or start it manually, if it does not start automatically.";
                        }
                    }
                    catch
                    {
                        return Nst.TerminalException.GetErrorMessage(receipt.ErrorCode) + (ContainsData(receipt.ErrorMessage) ? receipt.ErrorMessage : "");
                    }
                }
            }

            return Nst.TerminalException.GetErrorMessage(receipt.ErrorCode) + (ContainsData(receipt.ErrorMessage) ? receipt.ErrorMessage : "");
        }

        /// <summary>
        /// Keeps only tab, line feed, carriage return and characters from 0x20 to 0xD7FF and from
        /// 0xE000 to 0xFFFD. For example, a bell character 0x07 is dropped. Surrogate halves are
        /// dropped too, so characters beyond the basic plane are removed. Null is returned as null.
        /// </summary>
        private static string XmlCharacterWhitelist(string in_string)
        {
            if (in_string == null) return null;

            StringBuilder sb = new StringBuilder();

            foreach (char c in in_string)
            {
                if ((c >= 0x0020 && c <= 0xD7FF) ||
                    (c >= 0xE000 && c <= 0xFFFD) ||
                    c == 0x0009 ||
                    c == 0x000A ||
                    c == 0x000D)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        #endregion
    }
}
