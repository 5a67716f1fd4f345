/*
 * Bridges locally attached devices and a remote peer over a configurable message link. Device
 * events become outgoing messages tagged with a subject string, and incoming messages become calls
 * on devices. The constructor picks a communicator from AppConfiguration, subscribes to the
 * communicator's events and to the device events it handles, starts the link, and then prepares a
 * disabled retry timer. Inbound messages pass through Communicator_MessageReceived, which
 * dispatches on the subject to handlers that look up the target device by id and call it only when
 * it implements the needed interface. Payment and token outcome messages are copied after sending
 * and resent once by the timer, unless a PAYMENTMSGACK carrying the matching id arrives first; a
 * CONNECT message switches this on.
 */
using System;
using System.Collections.Generic;
using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Torrador.Win.DeviceHandling;
using Torrador.CustomClient.UI;
using Torrador.CustomClient.Configuration;
using System.Linq;
using Message = Torrador.Win.DeviceHandling.Comms.Message;

namespace Torrador.CustomClient
{
    /// <summary>
    /// Owns the communicator it creates and subscribes to the device collection it is given. The
    /// supplied Control serves as the parent for the communicator and as the thread target for
    /// barcode events.
    /// </summary>
    public class CustomClientProgram
    {
        /// <summary>
        /// Assigned once in the constructor, according to configuration. Every outbound message and
        /// the ConnectionStatus property go through this instance.
        /// </summary>
        CommunicatorBase m_Communicator;
        /// <summary>
        /// Resolves the DeviceId of incoming messages to devices. The constructor attached its
        /// event handlers to this same collection.
        /// </summary>
        DeviceCollection m_DeviceCollection;
        /// <summary>
        /// Barcode events are marshalled onto this control's thread before their message is built.
        /// The control is also handed to the messaging and session communicators as their parent.
        /// </summary>
        Control _ctl;
        /// <summary>
        /// Filled from the SERVERNAME parameter of a CONNECT message, or set to an empty string
        /// when that parameter is absent.
        /// </summary>
        string _citrixServerName;
        /// <summary>
        /// Filled from the WINLOGINNAME parameter of a CONNECT message, or set to an empty string
        /// when that parameter is absent.
        /// </summary>
        string _citrixLoginName;
        /// <summary>
        /// Set by each CONNECT message. While false, sent payment messages are not stored for retry
        /// and acknowledgements are ignored before any parsing.
        /// </summary>
        private bool _retryPaymentMessage;
        /// <summary>
        /// Guards _paymentMessagePrevious. The store step, the acknowledgement handler and the
        /// timer tick all take this lock, whichever thread raises them, so none of them sees the
        /// field change halfway through its own check and update.
        /// </summary>
        private object _paymentMessagePreviousLock = new object();
        /// <summary>
        /// A System.Windows.Forms timer, so Tick is raised on the thread running the message loop.
        /// It is enabled when a payment message is stored and disabled at the start of every tick.
        /// </summary>
        private Timer _paymentRetryTimer;
        /// <summary>
        /// The single payment message awaiting acknowledgement. A newer payment message overwrites
        /// it, so at most one copy is pending at any time.
        /// </summary>
        private Message _paymentMessagePrevious;

        /// <summary>
        /// Wiring order matters here. All handlers are attached before InitLink, so events the
        /// communicator raises while the link starts already reach this class. The retry timer is
        /// created afterwards and disabled, so it does nothing until a payment message is stored.
        /// </summary>
        public CustomClientProgram(DeviceCollection devices, Control ctl)
        {

            _ctl = ctl;
            // Only the file-based communicator below uses this string. It identifies that
            // communicator by the application identifier followed by the running product version.
            string identifierWithVersion = UI.Strings.APP_IDENTIFIER + " " + Application.ProductVersion;
        

            // Chooses the transport. Any configured value other than the two named constants falls
            // through to the file-based communicator.
            switch (AppConfiguration.CommunicationMethod)
            {
                case Constants.MessagingService:
                    // The connect target is passed as an empty string, so no peer is named at
                    // construction.
                    m_Communicator = Utils.BuildMessagingCommunicator(internalName: Constants.Identifer, connectTO: String.Empty, parentForm: ctl);
                    break;
                case Constants.VcCom:
                    // The session communicator receives the local Windows user name and machine
                    // name. Its server name is empty, and the trailing positional false is passed
                    // as it is.
                    m_Communicator = new VcComSessionCommunicator(
                        internalName: Constants.Identifer,
                        connectTO: string.Empty,
                        parentForm: ctl,
                        maxMessageSize: AppConfiguration.MaxMessageSize,
                        citrixServerName: string.Empty,
                        windowsLoginName: Environment.UserName,
                        clientPCName: Environment.MachineName
                        , false
                   );
                    break;
                default:
                    // The casts that follow reach settings declared on FileCommunicator. They copy
                    // the refresh interval, the connection test interval and switch, and the file
                    // cleardown switch and interval from configuration.
                    m_Communicator = new FileCommunicatorClient(identifierWithVersion, AppConfiguration.FileTransferInputPath, AppConfiguration.FileTransferOutputPath);
                    ((FileCommunicator)m_Communicator).FileSystemRefreshInterval = AppConfiguration.FilesystemRefreshInterval;
                    ((FileCommunicator)m_Communicator).ConnectionTestInterval = AppConfiguration.ConnectionTestInterval;
                    ((FileCommunicator)m_Communicator).ConnectionTestEnabled = AppConfiguration.ConnectionTestEnabled;
                    ((FileCommunicator)m_Communicator).FileCleardownEnabled = AppConfiguration.FileCleardownEnabled;
                    ((FileCommunicator)m_Communicator).FileCleardownInterval = AppConfiguration.FileCleardownInterval;
                    break;
            }

            // OnMessageReceived and OnMessageSent feed dispatch and the retry bookkeeping.
            // OnConnectionStatusChanged is relayed to ConnectionStatusChanged, and OnErrorOccurred
            // is written to the log file.
            m_Communicator.OnMessageReceived += new MessageReceivedHandler(Communicator_MessageReceived);
            m_Communicator.OnMessageSent += new MessageSentHandler(Communicator_OnMessageSent);
            m_Communicator.OnConnectionStatusChanged += new ConnectionStatusChangedHandler(Communicator_ConnectionStatusChanged);
            m_Communicator.OnErrorOccurred += new ErrorOccurredDelegate(M_Communicator_OnErrorOccurred);
            m_DeviceCollection = devices;
            // Each device event subscribed below is translated into exactly one outbound message
            // by its handler, with the message's DeviceId taken from the event's device.
            m_DeviceCollection.OnBarcodeReceived += new BarcodeReceivedHandler(Device_OnBarcodeScan);
            m_DeviceCollection.OnBarcodeError += new BarcodeErrorHandler(Device_OnBarcodeError);
            m_DeviceCollection.OnSmartcardReceived += new SmartcardReceivedHandler(Device_OnSmartcardReceived);
            m_DeviceCollection.OnSmartcardError += new SmartcardErrorHandler(Device_OnSmartcardError);
            m_DeviceCollection.OnPhotoReceived += new PhotoReceivedHandler(Device_OnPhotoReceived);
            m_DeviceCollection.OnPhotoCancelled += new PhotoCancelledHandler(Device_OnPhotoCancelled);
            m_DeviceCollection.OnPhotoError += new PhotoErrorHandler(Device_OnPhotoError);

            m_DeviceCollection.OnPaymentProcessed += new PaymentProcessedHandler(Device_OnPaymentProcessed);
            m_DeviceCollection.OnPaymentRefused += new PaymentRefusedHandler(Device_OnPaymentRefused);
            m_DeviceCollection.OnPaymentError += new PaymentErrorHandler(Device_OnPaymentError);
            m_DeviceCollection.OnPaymentCancelled += new PaymentCancelledHandler(m_DeviceCollection_OnPaymentCancelled);

            m_DeviceCollection.OnTokenGenerated += new TokenGeneratedHandler(m_DeviceCollection_OnTokenGenerated);
            m_DeviceCollection.OnTokenGeneratedPartially += new TokenGeneratedPartiallyHandler(m_DeviceCollection_OnTokenGeneratedPartially);
            m_DeviceCollection.OnTokenRefused += new TokenRefusedHandler(m_DeviceCollection_OnTokenRefused);
            m_DeviceCollection.OnSavePaymentData += new SavePaymentDataHandler(m_DeviceCollection_OnSavePaymentData);

            m_DeviceCollection.OnPaymentVoidProcessed += new PaymentVoidProcessedHandler(m_DeviceCollection_OnPaymentVoidProcessed);
            m_DeviceCollection.OnDocumentScanned += new DocumentScannedHandler(m_DeviceCollection_OnDocumentScanned);
            m_DeviceCollection.OnDocumentScanCancelled += new DocumentScanCancelledHandler(m_DeviceCollection_OnDocumentScanCancelled);
            m_DeviceCollection.OnDocumentScanError += new DocumentScanErrorHandler(m_DeviceCollection_OnDocumentScanError);
            m_DeviceCollection.OnPaymentProgress += new PaymentProgressHandler(m_DeviceCollection_OnPaymentProgress);
            m_DeviceCollection.OnCustomCommandCallBack += new CustomCommandCallBackHandler(M_DeviceCollection_OnCustomCommandCallBack);

            // Starts the link only after every handler has been attached.
            m_Communicator.InitLink();

             // An interval of 3000 ms gives the peer three seconds to acknowledge a payment
             // message before one resend is attempted.
             _paymentRetryTimer = new Timer();
            _paymentRetryTimer.Interval = 3000;
            _paymentRetryTimer.Enabled = false;
            // Tick performs the single resend of the stored copy. See _paymentRetryTimer_Tick.
            _paymentRetryTimer.Tick += new EventHandler(_paymentRetryTimer_Tick);

        }

        /// <summary>
        /// Reports the outcome of a custom command sent to a payment device. ISERROR carries the
        /// bool as the text True or False, and MESSAGE carries the device's text.
        /// </summary>
        private void M_DeviceCollection_OnCustomCommandCallBack(object sender, CustomCommandCallBackEventArgs e)
        {
            Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "CUSTOMCOMMANDONPAYMENTDEVICECALLBACK");
            msg.MessageParameters.Add(new MessageParameter("ISERROR", Convert.ToString(e.IsError)));
            msg.MessageParameters.Add(new MessageParameter("MESSAGE", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Builds one multi-line log entry from the error type, the data, the exception message and
        /// stack trace, and the inner exception message prefixed with INNER. A null exception or
        /// inner exception leaves its part empty, so the entry is still written without
        /// dereferencing null. The whole entry is prefixed with the local time.
        /// </summary>
        private void M_Communicator_OnErrorOccurred(string errorType, string data, Exception ex)
        {
            string errorString = errorType + Environment.NewLine + data + Environment.NewLine + (ex == null ? "" : ex.Message + ex.StackTrace) + Environment.NewLine + (ex == null || ex.InnerException == null ? "" : " INNER" + ex.InnerException.Message);
            Utility.AddToLogFile(DateTime.Now.ToString() + Environment.NewLine + errorString);
        }

        /// <summary>
        /// Forwards interim payment progress. The NoReturn flag is sent as True or False text
        /// beside the progress text.
        /// </summary>
        private void m_DeviceCollection_OnPaymentProgress(object sender, PaymentProgressEventArgs e)
        {
            Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "PAYMENTPROGRESS");
            msg.MessageParameters.Add(new MessageParameter("PAYMENTPROGRESSNORETURN", Convert.ToString(e.NoReturn)));
            msg.MessageParameters.Add(new MessageParameter("PAYMENTPROGRESSMESSAGE", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Forwards a document scan failure, with the device's error text under ERRORMSG.
        /// </summary>
        private void m_DeviceCollection_OnDocumentScanError(object sender, DocumentScanErrorEventArgs e)
        {
            Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "DOCUMENTSCANERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Error));
            SendMessage(msg);
        }

        /// <summary>
        /// Carries no parameters; the subject and DeviceId alone tell the peer which scan was
        /// cancelled.
        /// </summary>
        private void m_DeviceCollection_OnDocumentScanCancelled(object sender, DocumentScanCancelledEventArgs e)
        {
            Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "DOCUMENTSCANCANCELLED");
            SendMessage(msg);
        }

        /// <summary>
        /// Returns the UNIQUEDOCSCANID that the peer supplied in SCANDOCUMENT, so the peer can
        /// match the result to its request.
        /// </summary>
        private void m_DeviceCollection_OnDocumentScanned(object sender, DocumentScannedEventArgs e)
        {
            Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "DOCUMENTSCANNED");
            msg.MessageParameters.Add(new MessageParameter("UNIQUEDOCSCANID", e.UniqueDocId));
            SendMessage(msg);
        }

        /// <summary>
        /// Flattens every cardholder field of the event into a separate parameter. Several
        /// parameter names contain spaces, such as HOUSE NUMBER, POSTAL TOWN and ADDRESS VALID, and
        /// the card id travels under BARCODENUMBER, the same key that barcode messages use. The
        /// receiver must match these strings exactly.
        /// </summary>
        private void Device_OnSmartcardReceived(object sender, SmartcardReceivedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "SMARTCARDRECEIVED");
            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", e.SmartcardId));
            msg.MessageParameters.Add(new MessageParameter("CARDNO", e.CardholderNumber));
            msg.MessageParameters.Add(new MessageParameter("SURNAME", e.Surname));
            msg.MessageParameters.Add(new MessageParameter("TITLE", e.Title));
            msg.MessageParameters.Add(new MessageParameter("FORENAMES", e.Forenames));
            msg.MessageParameters.Add(new MessageParameter("INITIALS", e.Initials));
            // DateTime.ToString() without a format uses the current culture's default pattern, so
            // this text and the other dates below depend on the machine's regional settings.
            msg.MessageParameters.Add(new MessageParameter("DOB", e.DOB.ToString()));
            msg.MessageParameters.Add(new MessageParameter("HOUSE NUMBER", e.HouseNumber));
            msg.MessageParameters.Add(new MessageParameter("SUBDWELLING", e.Subdwelling));
            msg.MessageParameters.Add(new MessageParameter("STREET", e.StreetName));
            msg.MessageParameters.Add(new MessageParameter("LOCALITY", e.Locality));
            msg.MessageParameters.Add(new MessageParameter("POSTAL TOWN", e.PostTown));
            msg.MessageParameters.Add(new MessageParameter("COUNTY", e.County));
            msg.MessageParameters.Add(new MessageParameter("POSTCODE", e.Postcode));
            msg.MessageParameters.Add(new MessageParameter("ADDRESS VALID", e.AddressValid));
            msg.MessageParameters.Add(new MessageParameter("DISTRICT", e.District));
            msg.MessageParameters.Add(new MessageParameter("HOMETEL", e.HomeTel));
            msg.MessageParameters.Add(new MessageParameter("WORKTEL", e.WorkTel));
            msg.MessageParameters.Add(new MessageParameter("MOBILETEL", e.MobileTel));
            msg.MessageParameters.Add(new MessageParameter("EMAIL", e.Email));
            msg.MessageParameters.Add(new MessageParameter("PRIVACY", e.Privacy));
            msg.MessageParameters.Add(new MessageParameter("NAME", e.Name));
            msg.MessageParameters.Add(new MessageParameter("AUTHORITY", e.Authority));
            msg.MessageParameters.Add(new MessageParameter("CONCESSION", e.Concession));
            msg.MessageParameters.Add(new MessageParameter("GENDER", e.Gender));
            msg.MessageParameters.Add(new MessageParameter("GENDERCODE", e.GenderCode));
            msg.MessageParameters.Add(new MessageParameter("RESIDENT", e.Resident));
            msg.MessageParameters.Add(new MessageParameter("ETHNICCODE", e.EthnicCode));
            msg.MessageParameters.Add(new MessageParameter("PASSWORD", e.Password));
            msg.MessageParameters.Add(new MessageParameter("ETHNICITY1", e.Ethnicity1));
            msg.MessageParameters.Add(new MessageParameter("ETHNICITY2", e.Ethnicity2));
            msg.MessageParameters.Add(new MessageParameter("NOTES", e.Notes));
            msg.MessageParameters.Add(new MessageParameter("AUTHLEVEL", e.AuthLevel));
            msg.MessageParameters.Add(new MessageParameter("VERIFIEDDATE", e.VerifiedDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("EXPIRYDATE", e.ExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("AGEVERIFIED", e.AgeVerified));
            msg.MessageParameters.Add(new MessageParameter("STUDENT", e.Student));
            msg.MessageParameters.Add(new MessageParameter("SPECIALNEEDSCODE", e.SpecialNeedsCode));
            msg.MessageParameters.Add(new MessageParameter("MOBILITYCODE", e.MobilityCode));
            msg.MessageParameters.Add(new MessageParameter("UNEMPLOYED", e.Unemployed));
            msg.MessageParameters.Add(new MessageParameter("INCOMELEVELCODE", e.IncomeLevelCode));
            msg.MessageParameters.Add(new MessageParameter("STUDENTEXPIRYDATE", e.StudentExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("MOBILITYEXPIRYDATE", e.MobilityExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("UNEMPLOYMENTEXPIRYDATE", e.UnemploymentExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("INCOMELEVELEXPIRYDATE", e.IncomeLevelExpiryDate.ToString()));
            msg.MessageParameters.Add(new MessageParameter("ALLERGIES", e.Allergies));
            msg.MessageParameters.Add(new MessageParameter("BLOODGROUP", e.Bloodgroup));
            msg.MessageParameters.Add(new MessageParameter("SERIOUSILLNESS", e.SeriousIllness));
            msg.MessageParameters.Add(new MessageParameter("NHSNUMBER", e.NHSNumber));
            msg.MessageParameters.Add(new MessageParameter("PRACTICE", e.Practice));
            SendMessage(msg);
        }

        /// <summary>
        /// Forwards a smartcard reader failure, with the event's message under ERRORMSG.
        /// </summary>
        private void Device_OnSmartcardError(object sender, SmartcardErrorEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "SMARTCARDERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// This is the only device handler that marshals onto the control's thread. When it is
        /// raised on another thread, it calls itself again through Control.Invoke and returns, so
        /// the message is built and sent on the UI thread.
        /// </summary>
        private void Device_OnBarcodeScan(object sender, BarcodeReceivedEventArgs e)
        {
            if (_ctl.InvokeRequired)
            {
                // Control.Invoke blocks the raising thread until the UI thread has run this
                // handler with the same sender and arguments.
                _ctl.Invoke(new EventHandler<BarcodeReceivedEventArgs>(Device_OnBarcodeScan), new Object[] { sender, e });
                return;
            }
            Torrador.Win.DeviceHandling.Comms.Message msg = new Torrador.Win.DeviceHandling.Comms.Message(e.Device.DeviceId, "BARCODE");
            msg.MessageParameters.Add(new MessageParameter("BARCODENUMBER", e.Barcode));
            msg.MessageParameters.Add(new MessageParameter("SCANNERNUMBER", e.ScannerNumber));
            // IsMemberNo is sent as True or False text.
            msg.MessageParameters.Add(new MessageParameter("ISMEMBERNO", Convert.ToString(e.IsMemberNo)));
            SendMessage(msg);
        }

        private void Device_OnBarcodeError(object sender, BarcodeErrorEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "BARCODEERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Encodes the captured image as JPEG into memory and then as base64, so the binary picture
        /// can travel as a text parameter.
        /// </summary>
        private void Device_OnPhotoReceived(object sender, PhotoReceivedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PHOTO");
            MemoryStream ms = new MemoryStream();
            e.Image.Save(ms, ImageFormat.Jpeg);
            string data = Convert.ToBase64String(ms.ToArray());
            msg.MessageParameters.Add(new MessageParameter("PHOTODATA", data));
            SendMessage(msg);
        }

        /// <summary>
        /// Forwards a camera failure, with the event's message under ERRORMSG.
        /// </summary>
        private void Device_OnPhotoError(object sender, PhotoErrorEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PHOTOERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Carries no parameters; the subject and DeviceId identify the cancelled capture.
        /// </summary>
        private void Device_OnPhotoCancelled(object sender, PhotoCancelledEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PHOTOCANCELLED");
            SendMessage(msg);
        }

        /// <summary>
        /// Amounts are converted with Convert.ToString, so the decimal separator follows the
        /// current culture. The transaction time uses dd-MMM-yyyy HH:mm: a two-digit day, an
        /// abbreviated month name, a four-digit year and 24-hour time. This subject is held for
        /// retry once it has been sent.
        /// </summary>
        private void Device_OnPaymentProcessed(object sender, PaymentProcessedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PAYMENTRECEIVED");
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONVALUE", Convert.ToString(e.TransactionValue)));
            msg.MessageParameters.Add(new MessageParameter("CASHBACKVALUE", Convert.ToString(e.CashbackValue)));
            msg.MessageParameters.Add(new MessageParameter("GRATUITYVALUE", Convert.ToString(e.GratuityValue)));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.ToString("dd-MMM-yyyy HH:mm")));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            SendMessage(msg);
        }

        /// <summary>
        /// Carries the same fields as PAYMENTRECEIVED, plus the transaction result and an error
        /// string. The error key is spelled ErrorString in mixed case, unlike the other upper-case
        /// keys.
        /// </summary>
        private void Device_OnPaymentRefused(object sender, PaymentRefusedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PAYMENTREFUSED");
            // The (int) cast sends the numeric value of the result enum rather than its member
            // name.
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONRESULT", Convert.ToString((int)e.OciusTransactionResult)));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONVALUE", Convert.ToString(e.TransactionValue)));
            msg.MessageParameters.Add(new MessageParameter("CASHBACKVALUE", Convert.ToString(e.CashbackValue)));
            msg.MessageParameters.Add(new MessageParameter("GRATUITYVALUE", Convert.ToString(e.GratuityValue)));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.ToString("dd-MMM-yyyy HH:mm")));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            msg.MessageParameters.Add(new MessageParameter("ErrorString", e.ErrorString));
            SendMessage(msg);
        }

        /// <summary>
        /// PAYMENTERROR is not in the retry list in Communicator_OnMessageSent, so it is sent once
        /// with no acknowledgement tracking.
        /// </summary>
        private void Device_OnPaymentError(object sender, PaymentErrorEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PAYMENTERROR");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Unlike PAYMENTERROR, this subject is held for retry after sending, even though it
        /// carries only ERRORMSG.
        /// </summary>
        private void m_DeviceCollection_OnPaymentCancelled(object sender, PaymentCancelledEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PAYMENTCANCELLED");
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.Message));
            SendMessage(msg);
        }

        /// <summary>
        /// Reports a stored card token together with the card and transaction details, using the
        /// same date format as the payment messages. This subject is held for retry.
        /// </summary>
        private void m_DeviceCollection_OnTokenGenerated(object sender, TokenGeneratedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "TOKENGENERATED");
            msg.MessageParameters.Add(new MessageParameter("CARDNUMBER", e.CardNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.ToString("dd-MMM-yyyy HH:mm")));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            msg.MessageParameters.Add(new MessageParameter("GENERATEDTOKEN", e.GeneratedToken));
            SendMessage(msg);
        }

        /// <summary>
        /// Carries the same layout as TOKENGENERATED, minus the token and plus the integer result
        /// and ErrorString. It is held for retry.
        /// </summary>
        private void m_DeviceCollection_OnTokenRefused(object sender, TokenRefusedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "TOKENREFUSED");
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONRESULT", Convert.ToString((int)e.OciusTransactionResult)));
            msg.MessageParameters.Add(new MessageParameter("CARDNUMBER", e.CardNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDEXPIRYDATE", e.CardExpiryDate));
            msg.MessageParameters.Add(new MessageParameter("CARDISSUENUMBER", e.CardIssueNumber));
            msg.MessageParameters.Add(new MessageParameter("CARDSTARTDATE", e.CardStartDate));
            msg.MessageParameters.Add(new MessageParameter("TRANSACTIONDATETIME", e.TransactionDateTime.ToString("dd-MMM-yyyy HH:mm")));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTNUMBER", e.MerchantNumber));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("CARDFLOORLIMIT", Convert.ToString(e.CardFloorLimit)));
            msg.MessageParameters.Add(new MessageParameter("EFTSEQUENCENUMBER", e.EftSequenceNumber));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthorisationCode));
            msg.MessageParameters.Add(new MessageParameter("CUSTOMERVERIFICATIONMETHOD", e.CustomerVerificationMethod));
            msg.MessageParameters.Add(new MessageParameter("CAPTUREMETHOD", e.CaptureMethod));
            msg.MessageParameters.Add(new MessageParameter("ErrorString", e.ErrorString));
            SendMessage(msg);
        }

        /// <summary>
        /// Forwards a payment record for the peer to keep. Null strings and a null Total are turned
        /// into empty strings before they go into parameters. DATETIME includes seconds, unlike the
        /// other date formats in this class.
        /// </summary>
        private void m_DeviceCollection_OnSavePaymentData(object sender, SavePaymentDataEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "SAVEPAYMENTDATA");
            msg.MessageParameters.Add(new MessageParameter("PAYMENTDATA", e.Contents));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TranNo));
            msg.MessageParameters.Add(new MessageParameter("DATETIME", e.DateTime.ToString("dd-MMM-yyyy HH:mm:ss")));
            msg.MessageParameters.Add(new MessageParameter("APPROVED", Convert.ToString(e.Approved)));
            // Convert.ToString formats Total with the current culture, so the decimal separator
            // depends on regional settings.
            msg.MessageParameters.Add(new MessageParameter("AMOUNT", e.Total == null ? "" : Convert.ToString(e.Total)));
            msg.MessageParameters.Add(new MessageParameter("AUTHORISATIONCODE", e.AuthCode));
            msg.MessageParameters.Add(new MessageParameter("ISRECOVERED", Convert.ToString(e.IsRecovered)));
            msg.MessageParameters.Add(new MessageParameter("TRANTYPE", e.TransactionType == null ? "" : e.TransactionType));
            msg.MessageParameters.Add(new MessageParameter("MERCHANTREFERENCE", e.MerchantRef == null ? "" : e.MerchantRef));
            msg.MessageParameters.Add(new MessageParameter("TERMINALID", e.TerminalId == null ? string.Empty : e.TerminalId));
            SendMessage(msg);
        }

        /// <summary>
        /// Reports a token stored alongside a transaction. IsCreditCard is sent as True or False,
        /// and the subject is held for retry.
        /// </summary>
        private void m_DeviceCollection_OnTokenGeneratedPartially(object sender, TokenGeneratedPartiallyEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "TOKENGENERATEDPARTIALLY");
            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TransactionNo));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("SCHEMENAME", e.CardSchemeName));
            msg.MessageParameters.Add(new MessageParameter("ISCREDITCARD", Convert.ToString(e.IsCreditCard)));
            SendMessage(msg);
        }

        /// <summary>
        /// Reports the result of a PAYMENTVOID request, with Success sent as True or False. This
        /// subject is not held for retry.
        /// </summary>
        private void m_DeviceCollection_OnPaymentVoidProcessed(object sender, PaymentVoidProcessedEventArgs e)
        {
            Message msg = new Message(e.Device.DeviceId, "PAYMENTVOIDPROCESSED");
            msg.MessageParameters.Add(new MessageParameter("TRANNO", e.TransactionNo));
            msg.MessageParameters.Add(new MessageParameter("SUCCESS", Convert.ToString(e.Success)));
            msg.MessageParameters.Add(new MessageParameter("ORDERID", e.OrderId));
            msg.MessageParameters.Add(new MessageParameter("ERRORMSG", e.ErrorMessage));
            SendMessage(msg);
        }

        /// <summary>
        /// Ends the link through the communicator and leaves all event subscriptions in place.
        /// </summary>
        public void ClearGracefully()
        {
            Communicator.TerminateLink();
        }

        #region CommunicatorRelated
        /// <summary>
        /// Raises OnMessageReceived before dispatch, so subscribers see every message, including
        /// subjects this switch ignores.
        /// </summary>
        public void Communicator_MessageReceived(Message message)
        {

            if (OnMessageReceived != null)
            {
                OnMessageReceived(message);
            }

            // DoEvents runs pending window messages before dispatch. This lets UI work from
            // subscribers proceed, but it also means other queued handlers, including the retry
            // timer tick, can run at this point.
            Application.DoEvents();

            // Subjects are compared case-sensitively against exact strings. Any unknown subject
            // reaches default and is dropped without a reply.
            switch (message.Subject)
            {
                case "CONNECT":
                    ConnectInitRecieved(message);
                    break;
                case "REQUESTDEVICES":
                    MessageReceivedRequestDevices(message);
                    break;
                case "REQUESTBARCODE":
                    MessageReceivedRequestScan(message);
                    break;
                case "REQUESTPHOTO":
                    MessageReceivedRequestPhoto(message);
                    break;
                case "REQUESTSMARTCARD":
                    MessageReceivedRequestSmartcardScan(message);
                    break;
                case "PRINTRECEIPT":
                    MessageReceivedPrintReceipt(message);
                    break;
                case "OPENDRAWER":
                    MessageReceivedOpenDrawer(message);
                    break;
                case "OPENGATE":
                    MessageReceivedOpenGate(message);
                    break;
                case "REQUESTPAYMENT":
                    MessageReceivedRequestPayment(message);
                    break;
                case "PAYMENTLOGIN":
                    MessageReceivedPaymentLogin(message);
                    break;
                case "PAYMENTLOGOUT":
                    MessageReceivedPaymentLogout(message);
                    break;
                case "PRINTCARD":
                    MessageReceivedPrintCard(message);
                    break;
                case "PRINTRECEIPTIMAGE":
                    MessageReceivedPrintReceiptImage(message);
                    break;
                case "PAYMENTCANCEL":
                    MessageRecievedCancelPayment(message);
                    break;
                case "SENDGATELIST":
                    MessageReceivedSendGateList(message);
                    break;
                case "OPENGATEWITHRELEASEOPTION":
                    MessageReceivedOpenGateWithReleaseOption(message);
                    break;
                case "REQUESTTOKEN":
                    MessageReceivedRequestToken(message);
                    break;
                case "PRINTPAYMENTDATA":
                    MessageReceivedPrintPaymentData(message);
                    break;
                case "PAYMENTVOID":
                    MessageReceivedPaymentVoid(message);
                    break;
                // An acknowledgement from the peer for a payment message this class sent. Only
                // this case touches the retry state.
                case "PAYMENTMSGACK":
                    MessageRecievedPaymentMessageAck(message);
                    break;

                case "SCANDOCUMENT":
                    MessageReceivedScanDocument(message);
                    break;

                case "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE":
                    MessageReceivedRequestCustomCommand(message);
                    break;
                case "QUERYCONNECTIONSTATUS":
                    QueryStatusRecieved(message);
                    break;
                case "PRINTSTICKYLABELS":
                    MessageReceivedRequestStickyLabels(message);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This pattern repeats across the request handlers. GetDeviceById resolves the id, and the
        /// is-check guards the call, so a device lacking the interface is skipped. In C# an
        /// is-check on null yields false, so a null lookup also does nothing.
        /// </summary>
        public void MessageReceivedRequestScan(Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is IProvidesBarcodes)
                (device as IProvidesBarcodes).RequestBarcodeScan();
        }

        /// <summary>
        /// Starts a smartcard read on the addressed device when it implements IProvidesSmartcards.
        /// The result returns later through Device_OnSmartcardReceived or Device_OnSmartcardError.
        /// </summary>
        public void MessageReceivedRequestSmartcardScan(Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is IProvidesSmartcards)
                (device as IProvidesSmartcards).RequestSmartcardScan();
        }

        /// <summary>
        /// Sends each device in its own NEWDEVICE message, with DeviceId -1 because the message
        /// describes the collection rather than one addressed device. An empty collection sends
        /// nothing.
        /// </summary>
        public void MessageReceivedRequestDevices(Message message)
        {
            foreach (Device device in m_DeviceCollection)
            {
                // Devices of type Gantner get a fixed driver label. Others use their type name
                // with every occurrence of Driver removed, so a type named ScannerDriver is
                // announced as Scanner.
                string driver = device is Gantner ? "Nortech" : device.GetType().Name;
                driver = driver.Replace("Driver", "");
                Torrador.Win.DeviceHandling.Comms.Message msg = new Torrador.Win.DeviceHandling.Comms.Message(-1, "NEWDEVICE");
                msg.MessageParameters.Add(new MessageParameter("ID", device.DeviceId.ToString()));
                msg.MessageParameters.Add(new MessageParameter("DRIVER", driver));
                // A device implementing both gate opening and payment gets two DEVICEDETAIL
                // parameters with the same description.
                if (device is ISupportsGateOpening)
                {
                    msg.MessageParameters.Add(new MessageParameter("DEVICEDETAIL", device.GetDeviceDescription()));
                }
                if (device is ISupportsPayment)
                {
                    msg.MessageParameters.Add(new MessageParameter("DEVICEDETAIL", device.GetDeviceDescription()));
                }
                SendMessage(msg);
            }
        }

        /// <summary>
        /// WIDTH and HEIGHT are parsed with Convert.ToInt32 before the device check, so non-numeric
        /// text throws FormatException even when the device cannot take photos.
        /// </summary>
        public void MessageReceivedRequestPhoto(Torrador.Win.DeviceHandling.Comms.Message message)
        {

            int width = Convert.ToInt32(message.MessageParameters["WIDTH"].Value);
            int height = Convert.ToInt32(message.MessageParameters["HEIGHT"].Value);
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is IProvidesPhotos)
                (device as IProvidesPhotos).RequestPhoto(width, height);
        }

        /// <summary>
        /// Passes RECEIPTTEXT unchanged to a device implementing ISupportsReceiptPrinting.
        /// </summary>
        public void MessageReceivedPrintReceipt(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            string receiptText = message.MessageParameters["RECEIPTTEXT"].Value;
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is ISupportsReceiptPrinting)
                (device as ISupportsReceiptPrinting).PrintText(receiptText);
        }

        /// <summary>
        /// The CARDDATA text is read before the capability check and passed to PrintCard as it is.
        /// </summary>
        public void MessageReceivedPrintCard(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string cardText = message.MessageParameters["CARDDATA"].Value;

            if (device is ISupportsCardPrinting)
                (device as ISupportsCardPrinting).PrintCard(cardText);
        }

        /// <summary>
        /// Decodes the base64 RECEIPTIMAGEDATA into an Image before the device check. GDI+ requires
        /// the source stream to stay open for the life of an Image, and the MemoryStream is not
        /// disposed here.
        /// </summary>
        public void MessageReceivedPrintReceiptImage(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            Image receipt = Image.FromStream(new MemoryStream(Convert.FromBase64String((message.MessageParameters["RECEIPTIMAGEDATA"].Value))));

            if (device is ISupportsReceiptImagePrinting)
                (device as ISupportsReceiptImagePrinting).PrintReceiptImage(receipt);

        }

        /// <summary>
        /// Opens the till drawer on a device implementing ISupportsTillDrawerOpening. No parameters
        /// are read.
        /// </summary>
        public void MessageReceivedOpenDrawer(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is ISupportsTillDrawerOpening)
                (device as ISupportsTillDrawerOpening).OpenDrawer();
        }

        /// <summary>
        /// GATENUMBER stays a string and is passed to OpenGate, which decides which device actually
        /// opens it.
        /// </summary>
        public void MessageReceivedOpenGate(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string gateNumber = message.MessageParameters["GATENUMBER"].Value;
            OpenGate(device, gateNumber);
        }

        /// <summary>
        /// Every parameter except PINPADCARDTYPE is read unconditionally and parsed before the
        /// capability check. Convert.ToBoolean accepts only True or False, in any letter case, and
        /// throws FormatException on other text. Convert.ToDecimal uses the current culture's
        /// decimal separator.
        /// </summary>
        public void MessageReceivedRequestPayment(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string merchantAccountNumber = message.MessageParameters["MERCHANTACCOUNTNUMBER"].Value;
            string merchantReference = message.MessageParameters["MERCHANTREFERENCE"].Value;
            string amount = message.MessageParameters["AMOUNT"].Value;
            string cashbackAmount = message.MessageParameters["CASHBACKAMOUNT"].Value;
            string refund = message.MessageParameters["REFUND"].Value;
            string offline = message.MessageParameters["OFFLINE"].Value;
            string forceonline = message.MessageParameters["FORCEONLINE"].Value;
            string cardholdernotpresent = message.MessageParameters["CARDHOLDERNOTPRESENT"].Value;
            string authonly = message.MessageParameters["AUTHORISEONLY"].Value;
            string ContinuousAuthority = message.MessageParameters["CONTINUOUSAUTHORITY"].Value;
            string recovered = message.MessageParameters["RECOVEREDTRANSACTION"].Value;
            string allowzerovalue = message.MessageParameters["ALLOWZEROVALUE"].Value;
            string unattendeddevice = message.MessageParameters["UNATTENDEDDEVICE"].Value;
            string electroniccommerce = message.MessageParameters["ELECTRONICCOMMERCE"].Value;
            string allowcnpbetting = message.MessageParameters["ALLOWCNPBETTING"].Value;
            string accountId = message.MessageParameters["ACCOUNTID"].Value;
            // PINPADCARDTYPE is optional: a null lookup is treated as absent and becomes an empty
            // string.
            string pinpadcardtype = message.MessageParameters["PINPADCARDTYPE"] == null ? "" : message.MessageParameters["PINPADCARDTYPE"].Value;

            decimal amountSingle = Convert.ToDecimal(amount);
            decimal cashbackAmountSingle = Convert.ToDecimal(cashbackAmount);
            bool refundSingle = Convert.ToBoolean(refund);
            bool offlineSingle = Convert.ToBoolean(offline);
            bool forceonlineSingle = Convert.ToBoolean(forceonline);
            bool cardholdernotpresentSingle = Convert.ToBoolean(cardholdernotpresent);
            bool authonlySingle = Convert.ToBoolean(authonly);
            bool continuousAuthoritySingle = Convert.ToBoolean(ContinuousAuthority);
            bool recoveredSingle = Convert.ToBoolean(recovered);
            bool allowzerovalueSingle = Convert.ToBoolean(allowzerovalue);
            bool unattendeddeviceSingle = Convert.ToBoolean(unattendeddevice);
            bool electroniccommerceSingle = Convert.ToBoolean(electroniccommerce);
            bool allowcnpbettingSingle = Convert.ToBoolean(allowcnpbetting);
            // Blank or whitespace text maps to enum value 0. Any other text is parsed as an
            // integer and cast, and C# enum casts accept any integer, so "2" becomes
            // (PinpadCardType)2 whether or not a member carries that value.
            PinpadCardType pinpadCardType = (string.IsNullOrEmpty(pinpadcardtype) || pinpadcardtype.Trim().Length == 0) ? 0 : (PinpadCardType)Convert.ToInt32(pinpadcardtype);
            if (device is ISupportsPayment)
                (device as ISupportsPayment).RequestPayment(merchantAccountNumber, merchantReference, amountSingle, cashbackAmountSingle, refundSingle, offlineSingle, forceonlineSingle, cardholdernotpresentSingle, authonlySingle, continuousAuthoritySingle, recoveredSingle, allowzerovalueSingle, unattendeddeviceSingle, electroniccommerceSingle, allowcnpbettingSingle, accountId, pinpadCardType);
        }

        /// <summary>
        /// Passes USERID, PASSWORD and OPTIONS through as text to the payment device's Login.
        /// </summary>
        public void MessageReceivedPaymentLogin(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string userName = message.MessageParameters["USERID"].Value;
            string password = message.MessageParameters["PASSWORD"].Value;
            string options = message.MessageParameters["OPTIONS"].Value;

            if (device is ISupportsPayment)
                (device as ISupportsPayment).Login(userName, password, options);
        }

        /// <summary>
        /// Logs the payment device out. No parameters are read.
        /// </summary>
        public void MessageReceivedPaymentLogout(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is ISupportsPayment)
                (device as ISupportsPayment).Logout();
        }

        /// <summary>
        /// Asks the payment device to cancel its current payment. The outcome arrives as a device
        /// event, such as PAYMENTCANCELLED.
        /// </summary>
        public void MessageRecievedCancelPayment(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            if (device is ISupportsPayment)
                (device as ISupportsPayment).CancelPayment();
        }

        /// <summary>
        /// Every parameter is treated as a gate: its name is the gate number and its value parses
        /// as IsExit. For example, a parameter named 3 with value True adds gate 3 as an exit. A
        /// message with no parameters passes an empty list.
        /// </summary>
        public void MessageReceivedSendGateList(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);

            List<GateItem> gates = new List<GateItem>();

            foreach (MessageParameter m in message.MessageParameters)
            {
                GateItem g = new GateItem();
                g.GateNumber = m.Name;
                g.IsExit = Convert.ToBoolean(m.Value);
                gates.Add(g);
            }
            if (device is ISupportsGateOpening)
                (device as ISupportsGateOpening).ProcessGateList(gates);
        }

        /// <summary>
        /// GATE_RELEASE_IMMEDIATELY must parse as a bool. The routing follows OpenGate through
        /// OpenGateWithReleaseOption.
        /// </summary>
        public void MessageReceivedOpenGateWithReleaseOption(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string gateNumber = message.MessageParameters["GATENUMBER"].Value;
            bool releaseImmediately = Convert.ToBoolean(message.MessageParameters["GATE_RELEASE_IMMEDIATELY"].Value);
            OpenGateWithReleaseOption(device, gateNumber, releaseImmediately);
        }

        /// <summary>
        /// Requests card tokenisation. CARDHOLDERNOTPRESENT is parsed as a bool, and the other
        /// values pass through as text.
        /// </summary>
        public void MessageReceivedRequestToken(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string merchantAccountNumber = message.MessageParameters["MERCHANTACCOUNTNUMBER"].Value;
            string merchantReference = message.MessageParameters["MERCHANTREFERENCE"].Value;
            string cardholderNotPresentString = message.MessageParameters["CARDHOLDERNOTPRESENT"].Value;
            string accountId = message.MessageParameters["ACCOUNTID"].Value;
            bool cardholderNotPresent = Convert.ToBoolean(cardholderNotPresentString);
            if (device is ISupportsPayment)
            {
                (device as ISupportsPayment).RequestToken(merchantAccountNumber, merchantReference, accountId, cardholderNotPresent);
            }
        }

        /// <summary>
        /// Hands PAYMENTDATA, as received, to a device that implements IStoresPaymentData for
        /// printing.
        /// </summary>
        public void MessageReceivedPrintPaymentData(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string paymentData = message.MessageParameters["PAYMENTDATA"].Value;
            if (device is IStoresPaymentData)
                (device as IStoresPaymentData).RequestPrintPaymentData(paymentData);
        }

        /// <summary>
        /// AMOUNT is parsed with the current culture and CARDHOLDERNOTPRESENT as a bool before the
        /// capability check. The result returns as PAYMENTVOIDPROCESSED.
        /// </summary>
        public void MessageReceivedPaymentVoid(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string orderId = message.MessageParameters["ORDERID"].Value;
            string tranNo = message.MessageParameters["TRANNO"].Value;
            decimal amount = Convert.ToDecimal(message.MessageParameters["AMOUNT"].Value);
            bool cardholdernotpresent = Convert.ToBoolean(message.MessageParameters["CARDHOLDERNOTPRESENT"].Value);
            if (device is ISupportsPayment)
                (device as ISupportsPayment).RequestPaymentVoid(orderId, tranNo, amount, cardholdernotpresent);
        }

        /// <summary>
        /// When the addressed device is a GateKicker, the request goes to the first GateKicker in
        /// the collection whose HasGateNumber accepts the gate, which may not be the device
        /// addressed. The loop stops at that match, and nothing opens if no GateKicker has the
        /// gate. Any other gate-capable device opens the gate itself, and other devices are
        /// ignored.
        /// </summary>
        private void OpenGate(Device device, String gateNumber)
        {

            if (device is GateKicker)
            {
                foreach (Device dev in m_DeviceCollection)
                {
                    if (dev is ISupportsGateOpening)
                    {
                        ISupportsGateOpening gateDevice = dev as ISupportsGateOpening;

                        if (dev is GateKicker)
                        {
                            if (gateDevice.HasGateNumber(gateNumber))
                            {
                                gateDevice.OpenGate(gateNumber);
                                break;
                            }
                        }
                    }
                }
            }
            else if (device is ISupportsGateOpening)
            {
                ISupportsGateOpening gateDevice = device as ISupportsGateOpening;
                gateDevice.OpenGate(gateNumber);
            }
        }

        /// <summary>
        /// Uses the same routing as OpenGate: the first GateKicker that has the gate number wins.
        /// The release flag is passed through to whichever device opens the gate.
        /// </summary>
        private void OpenGateWithReleaseOption(Device device, String gateNumber,bool releaseImmediately)
        {

            if (device is GateKicker)
            {
                foreach (Device dev in m_DeviceCollection)
                {
                    if (dev is ISupportsGateOpening)
                    {
                        ISupportsGateOpening gateDevice = dev as ISupportsGateOpening;

                        if (dev is GateKicker)
                        {
                            if (gateDevice.HasGateNumber(gateNumber))
                            {
                                gateDevice.OpenGateWithReleaseOption(gateNumber,releaseImmediately);
                                break;
                            }
                        }
                    }
                }
            }
            else if (device is ISupportsGateOpening)
            {
                ISupportsGateOpening gateDevice = device as ISupportsGateOpening;
                gateDevice.OpenGateWithReleaseOption(gateNumber,releaseImmediately);
            }
        }


        /// <summary>
        /// Sends STICKYLABELSTEXT to a device that implements IStickyLabelPrinter.
        /// </summary>
        public void MessageReceivedRequestStickyLabels(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string labelText = message.MessageParameters["STICKYLABELSTEXT"].Value;
            if (device is IStickyLabelPrinter)
                (device as IStickyLabelPrinter).Print(labelText);
        }


        #endregion
        /// <summary>
        /// Optional parameters default to an empty string or false. Retry is turned on only when
        /// RETRYPAYMENTMSG is present and parses to true, so a later CONNECT without it turns retry
        /// off again.
        /// </summary>
        void ConnectInitRecieved(Message msg)
        {
            _citrixServerName = (msg.MessageParameters["SERVERNAME"] == null ? "" : msg.MessageParameters["SERVERNAME"].Value);
            _citrixLoginName = (msg.MessageParameters["WINLOGINNAME"] == null ? "" : msg.MessageParameters["WINLOGINNAME"].Value);
            _retryPaymentMessage =( msg.MessageParameters["RETRYPAYMENTMSG"] != null && Convert.ToBoolean(msg.MessageParameters["RETRYPAYMENTMSG"].Value));
        }

        /// <summary>
        /// Clears the pending copy only when the acknowledged id equals its MsgId, so a late
        /// acknowledgement for an older message leaves a newer one pending. The timer keeps
        /// running, and its tick then finds nothing to resend.
        /// </summary>
        private void MessageRecievedPaymentMessageAck(Message message)
        {
            if (!_retryPaymentMessage) return;
            MessageParameter p = message.MessageParameters["ACKMSGID"];
            // A missing or empty ACKMSGID becomes Guid.Empty without parsing. Any other text must
            // be a valid Guid format, or the Guid constructor throws FormatException.
            Guid msgId =  (p == null || string.IsNullOrEmpty(p.Value)) ? Guid.Empty : new Guid(message.MessageParameters["ACKMSGID"].Value);
            // The comparison and the clearing happen under the same lock as the tick, so the tick
            // cannot resend a copy that is being acknowledged at that moment.
            lock (_paymentMessagePreviousLock)
            {
                if (_paymentMessagePrevious != null && _paymentMessagePrevious.MsgId == msgId)
                {
                    _paymentMessagePrevious = null;
                }
            }
        }

        /// <summary>
        /// All eight parameters are required and read before the capability check. BLACKANDWHITE
        /// must parse as a bool, and MINSIZEBYTES and MAXSIZEBYTES as 64-bit integers. The result
        /// returns through the document scan events, tagged with UNIQUEDOCSCANID.
        /// </summary>
        public void MessageReceivedScanDocument(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string uniqueDocScanId = message.MessageParameters["UNIQUEDOCSCANID"].Value;
            string uploadURL = message.MessageParameters["UPLOADURL"].Value;
            string filename = message.MessageParameters["FILENAME"].Value;
            string mimeType = message.MessageParameters["MIMETYPE"].Value;
            bool blackAndWhite = Convert.ToBoolean(message.MessageParameters["BLACKANDWHITE"].Value);
            string options = message.MessageParameters["OPTIONS"].Value;
            long minSizeBytes = Convert.ToInt64(message.MessageParameters["MINSIZEBYTES"].Value);
            long maxSizeBytes = Convert.ToInt64(message.MessageParameters["MAXSIZEBYTES"].Value);

            if (device is IScansDocument)
                (device as IScansDocument).ScanDocument(uniqueDocScanId, uploadURL, filename, mimeType, blackAndWhite, minSizeBytes, maxSizeBytes, options);
        }

        /// <summary>
        /// Runs COMMAND on a payment device. The result returns through
        /// M_DeviceCollection_OnCustomCommandCallBack.
        /// </summary>
        public void MessageReceivedRequestCustomCommand(Torrador.Win.DeviceHandling.Comms.Message message)
        {
            Device device = m_DeviceCollection.GetDeviceById(message.DeviceId);
            string command = message.MessageParameters["COMMAND"].Value;
            if (device is ISupportsPayment)
                (device as ISupportsPayment).RequestCustomCommand(command);
        }

        /// <summary>
        /// Echoes TOKENID back in a QUERYCONNECTIONSTATUSACK message with DeviceId -1, letting the
        /// peer confirm that the link is live and match the reply to its query.
        /// </summary>
        void QueryStatusRecieved(Message msg)
        {
            string tokenId = msg.MessageParameters["TOKENID"].Value;
            Message m = new Message(-1, "QUERYCONNECTIONSTATUSACK");
            m.MessageParameters.Add(new MessageParameter("TOKENID", tokenId));
            SendMessage(m);
        }

        #region TTCommunicatorRelated


        /// <summary>
        /// Relays communicator status changes to the owner of this object through
        /// Communicator_ConnectionStatusChanged.
        /// </summary>
        public event ConnectionStatusChangedHandler ConnectionStatusChanged;

        /// <summary>
        /// Runs after the communicator sends a message. Payment and token outcome subjects are
        /// passed to the retry bookkeeping before external OnMessageSent subscribers are notified.
        /// </summary>
        public void Communicator_OnMessageSent(Message message)
        {
            switch (message.Subject)
            {
                case "TOKENCANCELLED":
                case "PAYMENTRECEIVED":
                case "PAYMENTREFUSED":
                case "TOKENGENERATED":
                case "TOKENGENERATEDPARTIALLY":
                case "TOKENREFUSED":
                case "PAYMENTCANCELLED":
                    SetPaymentMessageForRetry(message);
                    break;
                default:
                    break;
            }
            if (OnMessageSent != null)
            {
                OnMessageSent(message);
            }
        }

        /// <summary>
        /// Exposes the communicator chosen in the constructor. ClearGracefully uses it to end the
        /// link.
        /// </summary>
        public CommunicatorBase Communicator
        {
            get { return m_Communicator; }
        }

        /// <summary>
        /// The setter only changes which collection later lookups use. The event handlers attached
        /// in the constructor stay on the collection passed there.
        /// </summary>
        public DeviceCollection Devices
        {
            get { return m_DeviceCollection; }
            set { m_DeviceCollection = value; }
        }

        /// <summary>
        /// Forwards the new status unchanged, and only when someone has subscribed.
        /// </summary>
        public void Communicator_ConnectionStatusChanged(ConnectionStatus newstatus)
        {
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(newstatus);
            }
        }

        /// <summary>
        /// Reads the status live from the communicator on every access; no copy is kept here.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get { return m_Communicator.CommunicatorStatus.ConnectionStatus; }
        }

        public event MessageReceivedHandler OnMessageReceived;
        public event MessageSentHandler OnMessageSent;

        /// <summary>
        /// The single exit point for every outbound message in this class, including retries.
        /// </summary>
        private void SendMessage(Message message)
        {
            m_Communicator.SendMessage(message);
        }
        #endregion

        /// <summary>
        /// Disables the timer first, so each stored copy is resent at most once per store. Under
        /// the lock, it marks the copy as a retry, sends it, clears it and logs the resend. It does
        /// not recheck _retryPaymentMessage, so a copy stored before a CONNECT turned retry off is
        /// still resent.
        /// </summary>
        private void _paymentRetryTimer_Tick(object sender, EventArgs e)
        {

            _paymentRetryTimer.Enabled = false;
            lock (_paymentMessagePreviousLock)
            {
                if (_paymentMessagePrevious != null)
                {
                    // If the resent message reaches Communicator_OnMessageSent with IsRetry set,
                    // SetPaymentMessageForRetry returns early, which prevents an endless resend
                    // loop.
                    _paymentMessagePrevious.IsRetry = true;
                    SendMessage(_paymentMessagePrevious);
                    _paymentMessagePrevious = null;
                    Utility.AddToLogFile(DateTime.Now.ToString() + " Retrying payment message");
                }
            }
        }

        /// <summary>
        /// Stores a copy rather than the sent instance and enables the three-second timer. Messages
        /// already marked as retries are skipped, and nothing is stored unless a CONNECT message
        /// enabled retry. For example, a PAYMENTRECEIVED is sent and copied; if no matching
        /// PAYMENTMSGACK arrives within about three seconds, the tick sends the copy once more with
        /// IsRetry set.
        /// </summary>
        private void SetPaymentMessageForRetry(Message msg)
        {
             if (msg.IsRetry) return;
            if (_retryPaymentMessage)
            {
                lock (_paymentMessagePreviousLock)
                {
                    _paymentMessagePrevious = Message.Copy(msg);
                    _paymentRetryTimer.Enabled = true;
                }
            }

        }
    }
}
