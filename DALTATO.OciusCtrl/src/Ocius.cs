/*
 * Drives a payment terminal service over two TCP connections: commands and their comma-separated
 * replies use a transaction socket, while progress lines arrive on a status socket that the
 * constructor opens. Public methods build text commands for transactions, login, continue, reprint
 * and offline upload, then send them on the open transaction socket or through Connect.
 * ConnectCallback posts a read before it sends, and ReceiveCallback and StatusReceiveCallback
 * split incoming text into lines, map their codes to StatusMessageArgs and raise the static
 * MessageReceived event. Most settings and the in-progress flag are static, so all instances share
 * them; in unattended mode the status handler answers prompts and prints receipts itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using System.Printing;
using log4net;
using System.Reflection;
using System.Diagnostics;

namespace DALTATO.OciusCtrl
{
    public class Ocius
    {

        #region Transactional Members
        /// <summary>
        /// Receipt fields read back by BuildCustomerReceipt with XmlSerializer. The root element
        /// must be named VoucherDetails, and each child element fills the string property of the
        /// same name, so an element that is absent leaves its property null. XmlSerializer needs
        /// the public parameterless constructor to create the object.
        /// </summary>
        [Serializable]
        public class VoucherDetails
        {
            public VoucherDetails()
            {
            }

            public string TraingingMode { get; set; }
            public string ReceiptType { get; set; }
            public string Header { get; set; }
            public string PTID { get; set; }
            public string TID { get; set; }
            public string MID { get; set; }
            public string MkTransactionID { get; set; }
            /// <summary>
            /// Parsed with Convert.ToDateTime under the current culture when the UX receipt is
            /// built; text that cannot be parsed makes BuildReceiptData return null.
            /// </summary>
            public string TxnDateTime { get; set; }
            public string CardScheme { get; set; }
            public string PAN { get; set; }
            public string TxnType { get; set; }
            public string CaptureMethod { get; set; }
            public string CustomerPresent { get; set; }
            public string ECommerce { get; set; }
            public string ContAuth { get; set; }
            /// <summary>
            /// Compared with "true" in any case to decide whether the token registration lines go
            /// on the UX receipt; a null value makes BuildReceiptData return null.
            /// </summary>
            public string AccountOnFile { get; set; }
            public string PinEntered { get; set; }
            public string CreditDebitMessage { get; set; }
            public string CurrencySymbol { get; set; }
            public string CurrencyAbbreviation { get; set; }
            /// <summary>
            /// Joined with CurrencyAbbreviation on the UX receipt's Amount and TOTAL lines.
            /// BuildReceiptData reads the Length of both, so a null in either stops the receipt
            /// from being built.
            /// </summary>
            public string Amount { get; set; }
            public string Cashback { get; set; }
            public string Total { get; set; }
            public string CVM { get; set; }
            public string KeepText1 { get; set; }
            public string KeepText2 { get; set; }
            public string EFTSN { get; set; }
            public string AuthCode { get; set; }
            public string Reference { get; set; }
            public string AID { get; set; }
            public string AC { get; set; }
            public string AppEff { get; set; }
            public string AppSeq { get; set; }
            public string AppExp { get; set; }
            public string Cardholder { get; set; }
            public string CardAVN { get; set; }
            public string Footer { get; set; }
            public string GratuityBoxRequired { get; set; }
            public string ExtendedReceipt { get; set; }
            public string DisableCurrencySymbol { get; set; }
            public string AuthOnly { get; set; }
            public string CardSchemePrintText { get; set; }
            public string PrintAttempts { get; set; }
            public string ContactlessMSD { get; set; }
            public string TokenID { get; set; }
            public string TokenRegistrationResult { get; set; }
            public string TokenRegistrationOnly { get; set; }
            public string ARC { get; set; }
            public string ExpiryDate { get; set; }
            public string Duplicates { get; set; }
            public string Gratuity { get; set; }
            public string OfflineSpendAmount { get; set; }
            public string CryptoTxnType { get; set; }
            public string CID { get; set; }
            public string CVMR { get; set; }
            public string TSI { get; set; }
            public string TVR { get; set; }
            public string IACDef { get; set; }
            public string IACDen { get; set; }
            public string IACOnl { get; set; }
            public string AIP { get; set; }
            public string TACDen { get; set; }
            public string TACDef { get; set; }
            public string TACOnl { get; set; }
            public string TDOL { get; set; }
            public string DDOL { get; set; }
            public string MCC { get; set; }
            public string CAPK { get; set; }
            public string IAD { get; set; }
            public string ATC { get; set; }
            public string UN { get; set; }
            public string TCtry { get; set; }
            public string Amto { get; set; }
            public string TransactionCurrencyCode { get; set; }
            public string CharitableDonation { get; set; }
            public string CharitableDonationReceipt { get; set; }
        }

        /// <summary>
        /// Fields of one transaction command. BuildTxnCmd writes them as comma-separated text in
        /// declaration order, with only the account field depending on the device, so this order is
        /// the wire order. A value that contains a comma would shift every later field by one
        /// position.
        /// </summary>
        public class TRecord
        {
            public string msgType = "T";//  "T"
            public string accNumber = "";// As returned from the NTA account check service in response to the earlier account check.
            public int transType = 1;// see TxnTypes
            public int modifier; // see tranModifier. should be sum of each relevant modifier
            /// For Batched Capture, this will be the bill id we are going to post this against
            public string PoSRoutingBillID = "";// As per account check routing rules for product library
            public string PANTrack2 = "";
            public string CSC = "";
            public string ExpiryDate = "";
            public string IssueNumber = "";
            public string StartDate = "";
            /// The value in pence of the bill to reconcile
            public string TxnValue = "";
            public string CashBackValue = "";
            public string BankAccNo = "";
            public string SortCode = "";
            public string ChequeNo = "";
            public string ChequeType = "";
            public string CardholderName = "";
            public string CardholderBillingAddress = "";
            public string EFTSN = "";
            public string AuthSource = "";
            public string AuthCode = "";
            public string TxnDateTime = "";
            public string TxnReference = "";
            public string AccoundID = "";     // "0"
            public string Gratuity = "";
            public string NDIValue = "";
            /// <summary>
            /// Defaults to RegisterAccountOnFile.doNotRegister (1) and is written as its plain
            /// number.
            /// </summary>
            public int RegisterForAccount = 1;
            public string TokenID = "";
            /// <summary>
            /// Both suppression flags default to Suppress.suppress ("1") and are written unchanged
            /// as the last two fields of the record.
            /// </summary>
            public string SupressDonation = Ocius.Suppress.suppress;
            public string SupressGratuity = Ocius.Suppress.suppress;
        }

        /// <summary>
        /// Transaction type numbers for the record's third field. BuildTxnCmd pads them to two
        /// digits, so purchase goes out as "01" and accountCheck as "07".
        /// </summary>
        public class TxnTypes
        {
            public const int purchase = 1;
            public const int refund = 2;
            public const int accountCheck = 7;
        }

        /// <summary>
        /// Modifier values as decimal integers. BuildTxnCmd writes the record's modifier with the
        /// format 0000, so 100 goes out as "0100" and 2000 as "2000"; a value above 9999 would
        /// print with more than four digits.
        /// </summary>
        public class POSClientModifiers
        {
            public const int cardholderPresent = 0;
            public const int offlineCapture = 2;
            public const int online = 4;
            public const int CNPMailOrder = 8;
            public const int authOnly = 10;
            public const int recoveredTxn = 40;
            public const int allowZeroPathPreAuth = 80;
            public const int unattendedDevice = 100;
            public const int CPCMinusILRecords = 400;
            public const int AllowElectronCNP = 800;
            public const int CNPTelOrder = 1000;
            public const int CNPAccountOnFile = 2000;
        }

        /// <summary>
        /// Values for TRecord.RegisterForAccount. BuildTxnCmd writes the value with ToString, so
        /// register goes out as "2".
        /// </summary>
        public class RegisterAccountOnFile
        {
            public const int notSet = 0;
            public const int doNotRegister = 1;
            public const int register = 2;
            public const int registerOnly = 3;
            public const int registerDeclineIfFail = 4;
        }

        /// <summary>
        /// String values for the two suppression fields at the end of a transaction record; TRecord
        /// sets both to suppress by default.
        /// </summary>
        public class Suppress
        {
            public const string notSet = "0";
            public const string suppress = "1";
        }

        /// <summary>
        /// Structure used for a login or logout request
        /// </summary>
        public class L2LoginCmd
        {
            /// <summary>
            /// True builds the login form of the command. False builds the logout form, which
            /// carries only loginCmd and options.
            /// </summary>
            public bool login = true;
            public string loginCmd = "L2";// "L2"
            public string userId = string.Empty;
            public string PIN = string.Empty;
            public string StoreId = string.Empty;
            public string TerminalName = string.Empty;
            /// <summary>
            /// Used only by the UX login form: zero leaves the last field empty, and any other
            /// value is written there as its number.
            /// </summary>
            public int CountryCode;
            /// <summary>
            /// Written after the PIN on a Vx820 login and after the command on every logout; UX
            /// logins do not use it.
            /// </summary>
            public string options = string.Empty;
        }

        public class LogoutRecord
        {
            public const string logOut = "O";
            public string option = string.Empty;
        }

        public class L2LoginResponse
        {
            #region Response Fields
            public int txnResult;
            public int terminateLoop;
            public decimal TotalTxnValuePocessed;
            public decimal cashbackValue;
            public decimal gratuityValue;
            public decimal PAN;
            public decimal expiryDate;
            public decimal issueNo;
            public decimal startDate;
            public decimal txnDateTime;
            public decimal merchantNo;
            public decimal terminalId;
            public string schemeName;
            public decimal floorLimit;
            public decimal EFTSequenceNo;
            public string authCode;
            public decimal referalTelNo;
            public string customerVerMethod;
            public string captureMethod;
            public string txnCurrencyCode;
            public string origTxnValue;
            public string origCashbackValue;
            public string origGratuityValue;
            public string origTxnCurCode;
            public string BarclaycardFreedomDisValue;
            public string BarclaycardFreedomRedValue;
            public int accountOnFileRegResult;
            public string tokenID;
            public int AVSPOResult;
            public int AVSHouseNoResult;
            public int CSCResult;
            public string cardNoHash;
            public string VGISRef;

            #endregion Response Fields
        }

        public class L2LoginOptions
        {

        }

        /// <summary>
        /// options for the Logout packet the login directive
        /// </summary>
        public class LogoutOptions
        {
            public const int logout = 0;
            public const int printQReportAndLogout = 1;
            public const int exitAndLogout = 2;
            public const int exitLogoutQReport = 3;
            public const int offlineTransLogoutShutdown = 4;

        }

        /// <summary>
        /// Message Argument
        /// </summary>
        public class StatusMessageArgs : EventArgs
        {
            /// <summary>
            /// Status-socket events carry the device's number cast to this enum. Events that this
            /// class raises for socket, login and payment outcomes use the codes from 600 up.
            /// </summary>
            public StatusCodes StatusCode { get; set; }
            public string StatusDescription { get; set; } = System.String.Empty;
            /// <summary>
            /// Holds the fifth comma field of a status line, or the whole reply line for outcomes
            /// read on the transaction socket. It stays empty when a status line has no fifth
            /// field.
            /// </summary>
            public string Parameters { get; set; } = System.String.Empty;
            /// <summary>
            /// Short prompt text chosen by StatusReceiveCallback; left empty for codes that have no
            /// prompt.
            /// </summary>
            public string ScreenMessage { get; set; } = System.String.Empty;
        }

        /// <summary>
        /// State object for receiving data from remote device.
        /// </summary>
        public class StateObject
        {
            /// Client socket.

            public Socket workSocket;
            //Size of receive buffer.
            public const int BufferSize = 2048;
            // Receive buffer.
            public byte[] buffer = new byte[BufferSize];
            //Received data string.
            public StringBuilder sb = new StringBuilder();
            /// <summary>
            /// Command sent as soon as the connection completes. The status socket's state keeps
            /// the empty default.
            /// </summary>
            public string cmd = System.String.Empty;
            public TRecord txnRecord = new TRecord();
        }

        /// <summary>
        /// Static, so one handler receives events from every instance. It is raised mostly from the
        /// asynchronous socket callbacks, and synchronously from public methods for argument and
        /// state errors. A handler runs before this class goes on, so a slow handler delays the
        /// next read.
        /// </summary>
        public static event MessageReceivedHandler MessageReceived;

        /// <summary>
        /// Reads the shared flag that ConnectCallback sets once a transaction connection is open
        /// and DisconnectCallback clears when that connection closes.
        /// </summary>
        public static bool TxnInProgress
        {
            get { return txnInProgress; }
        }

        /// <summary>
        /// When true, StatusReceiveCallback answers signature, continue, auth-code, referral and
        /// unexpected-login prompts itself and prints customer receipts. ReceiveCallback also logs
        /// in again with the stored credentials when a reply says no user is logged in.
        /// </summary>
        public static bool UnattendedMode { get; private set; }

        /// <summary>
        /// List of ContinueTxn ActionIDs
        /// </summary>
        public enum ContinueActionIDs
        {
            /// <summary>
            /// ContinueTxn puts the integer, not the name, into the CONTTXN command, so renumbering
            /// a member changes the command that is sent.
            /// </summary>
            ByPassPin = 1,
            ContinueTransaction = 2,
            ConfirmSignature = 3,
            RejectSignature = 4,
            ReprintReceipt = 5,
            KeyedEntryRequired = 6,
            VoiceReferalAuthorised = 7,
            VoiceReferalRejected = 8,
            GratuityRequired = 9,
            GratuityNotRequired = 10,
            GratuityOnPed = 11,
            CancelTransaction = 12,
            AlternatePayment = 13,
            CustomerPresentRequired = 14,
            CustomerNotPresentRequired = 15,
            ECommerceRequired = 16,
            MailOrderRequired = 17,
            TelephoneOrderRequired = 18,
            ChangeCard = 19,
            ConfirmAuthCode = 20,
            RejectAuthCode = 21,
            ChargeAuthCode = 22,
            Reverse_UAT_ICC_Txn = 23,
            RetryDevice = 24,
            ContinueWithoutDevice = 25,
            AbortDeviceConnectivity = 26,
            RetryDownload = 27,
            CancelDownload = 28,
            CashbackRequired = 29,
            CasbackNotRequired = 30,
            Restart = 31,
            AcceptUnsafeDownload = 32,
            RejectUnsafeDownload = 33,
            ReplaceAccount = 34,
            CancelReplaceAccount = 35,
            ConfirmGratuity = 36,
            ChangeGratuity = 37,
            AccountOnFileRegRequired = 38,
            AccountOnFileRegNotRequired = 39,
            ReconnectToServer = 40,
            AbortServerReconnect = 41,
            SelectPaypointAccount = 42,
            SelectPaypointOption = 43,
            RetryPaypointConf = 44,
            CancelPaypointConf = 45,
            AcceptLicenceKey = 46,
            RejectLicenceKey = 47,
            CancelLicenceKeyVerification = 48,
            ContinueLicenceKeyVerification = 49,
            ConfirmParkRetailGiftTxn = 52,
            ReverseParkRetailGiftTxn = 53,
            CancelGetCardDetails = 54,
            TxnValueUpdateRequired = 55,
            NoTxnValueUpdateRequired = 56,
            MerchantCurrencyRequired = 57,
            CardholderCurrencyRequired = 58,
            MerchantRefEntered = 59,
            SupplyIVRDetails = 60,
            RejectIVR = 61,
            PrintShopCopyReceipt = 62,
            CancelShopCopyReceipt = 63,
            SupplySTAN = 64,
            AcceptPartPayment = 65,
            RejectPartPayment = 66,
            FurtherPaymentRequired = 67,
            NoFurtherPaymentRequired = 68
        }

        /// <summary>
        /// List of Device Types
        /// </summary>
        public enum DeviceTypes
        {
            /// <summary>
            /// The constructor rejects NotSelected, and the command builders return an empty
            /// command or false for it. Vx820 and UX differ in the account field, the trailing
            /// comma of CONTTXN, the login layout and where the receipt comes from.
            /// </summary>
            NotSelected = -1,
            Vx820 = 0,
            UX = 1,
        }

        /// <summary>
        /// List of StatusCodes
        /// </summary>
        public enum StatusCodes
        {
            /// <summary>
            /// Codes below 600 arrive as the third field of status lines and are cast without a
            /// check, so a number not listed here still flows through with no description.
            /// GeneralError (-1) is also raised for local failures and for a non-numeric code.
            /// </summary>
            GeneralError = -1,
            WaitingForGratuity = 1,
            GratuityBeenEntered = 2,
            AwaitingCard = 3,
            SwipeCard = 4,
            CardInserted = 5,
            CardRemoved = 6,
            CardProcessing = 7,
            ChangeCard = 8,
            KeyInCardDetailsEntry = 10,
            WaitingForCashback = 11,
            PinEntry = 12,
            RiskManagementComplete = 13,
            AuthorisingTransaction = 14,
            WaitingForResult = 15,
            AuthResultReceived = 16,
            PrintingMerchantReceipt = 17,
            SigConfirmationRequired = 18,
            ContinueRequired = 19,
            ConfirmAuthCode = 20,
            ConfirmingTransaction = 21,
            RejectingTransaction = 22,
            FinalResultReceived = 23,
            VoiceReferral = 24,
            RemoveCard = 25,
            DownloadingFile = 28,
            UpdatingPED = 29,
            CardDataRetrieval = 31,
            StartingTransaction = 32,
            PerformingDownload = 33,
            RequestingReport = 34,
            ExpiryDateRequired = 36,
            StartDateRequired = 37,
            AVSHouseNumberRequired = 39,
            AVSPostCodeRequired = 40,
            CSCRequired = 41,
            LoginRequired = 45,
            Ready = 46,
            CardNotAccepted = 47,
            TransactionCancelled = 49,
            PrintingCustomerReceipt = 53,
            InitialisingPED = 54,
            PEDUnavailable = 55,
            CardApplicationSelection = 56,
            RetryDownload = 57,
            RestartAfterSoftwareUpdate = 58,
            UnsafeDownload = 62,
            UnexpectedLogin = 63,
            RegisterForAccountOnFile = 68,
            AwaitingTokenId = 69,
            DownloadComplete = 74,
            DownloadStillBeenPrepared = 75,
            ServerConnectionFailed = 76,
            ResumeDownload = 77,
            CardError = 96,
            UpdateTransactionValueDecision = 137,
            InvalidAmount = 145,
            MerchantRefRequired = 146,
            EnterAmount = 151,
            ConfirmAuthorisation = 152,
            CardExpired = 153,
            InvalidAccount = 156,
            InvalidCaptureMethod = 157,
            InvalidCardNumber = 158,
            InvalidConfiguration = 159,
            InvalidExpiryDate = 160,
            InvalidTrack2Format = 161,
            InvalidTransactionType = 162,
            KeyedEntryNotAllowed = 163,
            CardSchemeNotRecognised = 165,
            TransactionTypeNotAllowed = 166,
            InvalidCardSecurityCode = 169,
            MerchantReceipt = 170,
            InvalidAuthCode = 171,
            PinBlocked = 173,
            PinTryLimitExceeded = 174,
            CannotContinueTransaction = 180,
            PromptForAuthCode = 185,
            InvalidAuthorisationCode = 186,
            OfflineTxnFailed = 187,
            ContactlessInitSuccess = 190,
            PinEntered = 191,
            CardSwiped = 192,
            CancellingTransaction = 194,
            CardPresented = 195,
            ServerError = 196,
            OptionalDownloadAvailable = 204,
            CardNotRecognised = 205,
            CardSchemeNotAllowTxn = 206,
            ConnectionFailedDownload = 208,
            SubmittingOfflineTxns = 209,
            OfflineStoreIsFull = 210,
            BarcodeInitialisation = 250,
            BarcodeResult = 251,
            BarcodeClosed = 252,
            BarcodeScanItem = 253,
            AwaitingKBDCapture = 254,
            AwaitingNFCSmartCard = 255,
            CustomerReceipt = 530,
            /// <summary>
            /// This class raises the codes from here up. The login, logout, payment, reprint and
            /// offline outcomes come from reading transaction replies, and the socket codes come
            /// from the connect, send, receive and disconnect callbacks.
            /// </summary>
            LoginSuccess = 600,
            LogoutSuccess = 601,
            SuccesfullPayment = 602,
            UnsuccesfullPayment = 603,
            PedUserAlreadyLoggedIn = 604,
            PedUserNotLoggedIn = 605,
            ServiceNotAllowed = 606,
            EFTNotConfigured = 607,
            TimeoutWaitingForCard = 608,
            StatusSocketConnected = 609,
            StatusSocketDisconnected = 610,
            StatusSocketError = 611,
            TxnSocketConnected = 612,
            TxnSocketDisconnected = 613,
            TxnSocketError = 614,
            PrinterError = 615,
            ReprintSuccess = 616,
            RePrintFailed = 617,
            OfflineUploadSuccess = 618,
            OfflineUploadFailed = 619,
            NoOfflineTxns = 620,
            Disconnect = 1001
        }

        /// <summary>
        /// Transaction Status Response payload
        /// </summary>
        public struct TRecordResponse
        {
            /// <summary>
            /// Filled by BuildTxnResponse from the first field of a reply line. On a parse failure
            /// the struct keeps its defaults: Result is 0, which is Completed, and every string is
            /// null.
            /// </summary>
            public TxnResponseCodes Result;
            /// <summary>
            /// ReceiveCallback compares this with "1" to report the final outcome of a payment,
            /// cancellation or decline. An Authorised line is acted on only when it is "0".
            /// </summary>
            public string TerminateLoop;
            public string TotalTxnValueProcessed;
            public string CashbackValue;
            public string GratuityValue;
            public string PAN;
            public string ExpiryDate;
            public string IssueNo;
            public string StartDate;
            /// <summary>
            /// Left as default(DateTime) unless field 9 is exactly 14 characters long.
            /// </summary>
            public DateTime TxnDateTime;
            public string MerchantNumber;
            public string TerminalID;
            public string SchemeName;
            public string FloorLimit;
            public string EFTSeqNumber;
            public string AuthCode;
            public string ReferralTelNo;
            /// <summary>
            /// Besides a verification method, ReceiveCallback searches this field for result text
            /// such as login, logout, reprint and offline upload outcomes.
            /// </summary>
            public string CustomerVerificationMethod;
            public string CaptureMethod;
            public string TxnCurrencyCode;
            public string OriginalTxnValue;
            public string OriginalCashbackValue;
            public string OriginalGratuityValue;
            public string OriginalTxnCurrencyCode;
            public string BarclaycardFreedomDiscValue;
            public string BarclaycardFreedomRedemptionValue;
            public string AccountonFileRegResult;
            public string TokenID;
            public string AVSPostCodeResult;
            public string AVSHouseNumberResult;
            public string CSCResult;
            public string CardNumberHash;
            public string VGISReference;
            public string Trac1DisData;
            public string CharityDonationValue;
            public string CharityMerchantNo;
            public string OriginalCharityDonationValue;
            public string TransactionID;
            public string AuthServerName;
            public string CardSchemeNo;
        }

        /// <summary>
        /// Transaction Response Codes
        /// </summary>
        public enum TxnResponseCodes
        {
            /// <summary>
            /// Parsed from the first field of each transaction reply. ReceiveCallback acts on the
            /// codes named in its switch and ignores all others.
            /// </summary>
            Completed = 0,
            Referred = 2,
            Declined = 5,
            Authorised = 6,
            Rejected = 7,
            CommunicationFailure = 8,
            UnspecifiedError = -1,
            InvalidTxnType = -2,
            InvalidTrack2 = -3,
            CardSchemeNotRecognised = -4,
            CardSchemeNotAccepted = -5,
            InvalidCardNumber_LCD = -6,
            InvalidCardNumberLength = -7,
            InvalidCardNumber_PCD = -8,
            ExpiredCard = -9,
            CardNotYetValid = -10,
            InvalidCardServiceCode = -11,
            FileXMLMissing_orWrongFormat = -12,
            FilePermenantlyLocked = -13,
            OutOfMemory = -14,
            AccountNumberDoesntExist = -15,
            ValueExcceedsCeilingLimit = -16,
            CashbackExceedsCeilingLimit = -17,
            EFTNotConfigured = -21,
            UnspecifiedError2 = -31,
            ReprintReportFailed = -81,
            PedUserAlreadyLoggedIn = -84,
            PedUserNotLoggedIn = -85,
            CancelledTxn = -99,
            TimeoutWaitingForCard = -135
        }

        public delegate void MessageReceivedHandler(StatusMessageArgs msg);

        /// <summary>
        /// index of printer status
        /// </summary>
        private enum PrinterStatus
        {
            /// <summary>
            /// Numbers returned by CheckPrinterStatus, which also returns -1 for any failure. The
            /// printing branches map each named value to an error text, and any other value,
            /// including -1, to an unknown printer error.
            /// </summary>
            Ready = 0,
            Offline = 1,
            DoorOpen = 3,
            InError = 4,
            NotAvailable = 5,
            OutOfPaper = 6,
            Jammed = 7
        }
        #endregion Transactional Members

        #region Private Members
        /// <summary>
        /// Static and written from the socket callbacks. Together with currentRecord it decides
        /// whether Login and SendTxnRecord may go ahead.
        /// </summary>
        static bool txnInProgress = false;
        static ILog log = LogManager.GetLogger("DALTATO.OciusCtrl");
        /// <summary>
        /// Makes the first instance constructed configure log4net, once for the whole process.
        /// </summary>
        static bool log4netConfigured = false;
        /// <summary>
        /// Each constructor overwrites these receipt settings (ReceiptPath only when a Vx820
        /// prints), so every instance uses the latest values.
        /// </summary>
        static bool PrintReceipts = false;
        static string PrinterName = string.Empty;
        static string ReceiptPath = string.Empty;
        static DeviceTypes CurrentDevice = DeviceTypes.NotSelected;// store the current device the controller is device
        /// <summary>
        /// The transaction waiting to complete. Connect(TRecord) sets it, a successful login
        /// resends it, and the final outcomes in ReceiveCallback clear it.
        /// </summary>
        private Ocius.TRecord currentRecord;
        /// <summary>
        /// Static credentials for the automatic re-login in unattended mode. The constructor and
        /// Login both replace them.
        /// </summary>
        static string PedUserID { get; set; } = String.Empty;
        static string PedUserPIN { get; set; } = String.Empty;

        // ManualResetEvent instances signal completion.

        private Socket clientSock;
        /// <summary>
        /// Status connection opened by CreateStatusSocket. clientSock, by contrast, is replaced by
        /// every Connect call.
        /// </summary>
        private Socket statusSock;
        static string response = String.Empty;
        static ManualResetEvent connectDone =
            new ManualResetEvent(false);
        static ManualResetEvent sendDone =
            new ManualResetEvent(false);
        static ManualResetEvent receiveDone =
            new ManualResetEvent(false);
        /// <summary>
        /// Both endpoints are built once in the constructor from the same address and the two
        /// ports.
        /// </summary>
        private IPEndPoint remoteCmdEP;
        private IPEndPoint remoteStatusEP;
        private StateObject clientState;
        //keep track of last printed receipts
        private static DateTime oldReceiptTime = new DateTime();

        /// <summary>
        /// Static scratch list that holds the complete status lines from one read; it is emptied
        /// after they are handled.
        /// </summary>
        private static List<string> StatusMessages = new List<string>();
        /// <summary>
        /// Unterminated tail of status text, carried over to the next read.
        /// </summary>
        private string partialMessage = System.String.Empty;
        /// <summary>
        /// Counts consecutive ServerConnectionFailed statuses. A Ready status or the abort sets it
        /// back to zero.
        /// </summary>
        private int reconnectCount = 0;
        /// <summary>
        /// PrintReceipt sets these two, and PrintDocument_PrintPage reads them during the
        /// synchronous Print call.
        /// </summary>
        private StreamReader _streamToPrint;
        private Font _printFont;
        private bool bCardRead;
        /// <summary>
        /// Set when an Authorised reply arrives with TerminateLoop "0", and cleared when a
        /// successful payment is reported.
        /// </summary>
        private bool authorised;
        #endregion Private Members

        /// <summary>
        /// Checks the device, the printer and the Vx820 receipt path, stores the shared settings,
        /// builds both endpoints and starts the status connection. It returns before that
        /// connection completes; a transaction socket is opened later for each command. Bad
        /// arguments throw ArgumentException, and an address IPAddress.Parse cannot read also
        /// throws from here.
        /// </summary>
        public Ocius(DeviceTypes device, string printerName, string receiptPath, string receiptName, string ipAddress, string userId = null, string userPin = null, int txnPort = 25000, int statusPort = 25001, bool unattendedMode = true, bool printReceipts = true)// Default Constructor
        {
            // configure log4net
            if (!log4netConfigured)
            {
                // Sets the LogName property from the entry assembly's file name without its
                // extension. It is set before Configure so the configuration can use it when
                // appenders are created.
                GlobalContext.Properties["LogName"] = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
                // Reads Config\logConfig.xml from the directory of the running executable, not
                // from the current directory.
                log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Config\\logConfig.xml")));
                log.Debug("Log4net configured");
                log4netConfigured = true;
            }
            // The PIN is masked only when it is non-empty; a null or empty PIN is logged as it is.
            log.Info("Entered Ocius( device = " + device + ",printerName = " + printerName + ",receiptPath = " + receiptPath + ",receiptName = " + receiptName + ",ipAddress = " + ipAddress + ",userId = " + userId + ",userPin = " + (string.IsNullOrEmpty(userPin) ? userPin : "****") + ",txnPort = " + txnPort + ",statusPort = " + statusPort + ",unattendedMode = " + unattendedMode + ",printReceipts = " + printReceipts + ")");
            if (device == DeviceTypes.NotSelected)
                throw new ArgumentException("Device type not selected");
            // The printer is checked only when receipts are printed; otherwise printerName is
            // stored without any check.
            if (printReceipts == true)
            {
                // The name must exactly match an installed printer name, including case.
                var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                if (printers.Find(x => x == printerName) == null)
                    throw new ArgumentException("Printer not found");
                // Opening the queue through the local print server fails when no queue of that
                // name can be opened, so the constructor fails there too.
                var ps = new LocalPrintServer();
                var pq = ps.GetPrintQueue(printerName);
                // we need to make sure that the vx820 path is implemented
                if (device == DeviceTypes.Vx820)
                {
                    if (!Directory.Exists(receiptPath))
                        throw new ArgumentException("Receipt path not valid");
                    // The Vx820 reads its receipt from receiptPath and receiptName joined with a
                    // backslash. The file's current last-write time is stored so that
                    // BuildReceiptData can tell a newly written receipt from the old one.
                    ReceiptPath = receiptPath + @"\" + receiptName;
                    if (File.Exists(ReceiptPath))
                        oldReceiptTime = File.GetLastWriteTime(ReceiptPath);
                }
            }
            // The shared settings are written only after every check has passed.
            PrinterName = printerName;
            PrintReceipts = printReceipts;
            UnattendedMode = unattendedMode;
            CurrentDevice = device;

            //connect to server
            log.Info("Create txn socket - " + ipAddress + ":" + txnPort);
            // Both endpoints use the same address; only the ports differ, 25000 and 25001 by
            // default.
            var IPAdd = IPAddress.Parse(ipAddress);
            remoteCmdEP = new IPEndPoint(IPAdd, txnPort);
            log.Info("Create status socket - " + ipAddress + ":" + statusPort);
            var IPAddSt = IPAddress.Parse(ipAddress);
            remoteStatusEP = new IPEndPoint(IPAddSt, statusPort);

            // Only non-empty values replace the credentials, so a null or empty argument keeps
            // whatever an earlier instance or Login stored.
            if (userId != null)
                if (userId != String.Empty)
                    PedUserID = userId;
            if (userPin != null)
                if (userPin != String.Empty)
                    PedUserPIN = userPin;

            // The status connection starts now, so status events can arrive before any command is
            // sent.
            CreateStatusSocket();
        }

        /// <summary>
        /// Only assigns the two shared settings and returns true. Changing the device affects later
        /// command formats, but not the receipt path set in the constructor.
        /// </summary>
        public bool SetupUnattendedMode(DeviceTypes device, bool unatteded)
        {
            try
            {
                CurrentDevice = device;
                UnattendedMode = unatteded;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks and normalises an amount for the transaction record. Decimal keeps the scale it
        /// was given, so "12.50" comes back as "12.50" and ".5" as "0.5". An empty, null or
        /// malformed amount makes Parse throw, and the method then returns false with an empty
        /// output.
        /// </summary>
        private bool FormatAmount(string amount, out string formattedAmount)
        {
            log.Info("Entered VerifyAmount(" + amount + ")");
            bool result = false;
            try
            {
                // Only a decimal point is allowed, with no sign, thousands separators or
                // surrounding spaces. For example, "12.50" passes and "1,000" or "-5" fails.
                // Parsing and ToString both use the invariant culture, because the record that
                // carries the amount is comma-separated.
                decimal d = decimal.Parse(amount, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                formattedAmount = d.ToString(System.Globalization.CultureInfo.InvariantCulture);
                log.Info("Value format is correct - " + d.ToString());
                return result = true;
            }
            catch (Exception ex)
            {
                log.Error("Value format is incorrect - " + ex.Message);
                formattedAmount = string.Empty;
                return result;
            }
            finally
            {
                log.Info("Exiting VerifyAmount - result = " + result);
            }
        }

        /// <summary>
        /// Takes the XML between the first '&lt;' and the last '&gt;' of a status payload and
        /// deserialises it as VoucherDetails. For
        /// "x,&lt;VoucherDetails&gt;...&lt;/VoucherDetails&gt;\r\n" the leading "x," and the
        /// trailing line break are cut off. Any failure, including XML the serializer rejects, is
        /// logged and returns null.
        /// </summary>
        private VoucherDetails BuildCustomerReceipt(string receiptData)
        {
            log.Info("Entered BuildCustomerReceipt( " + receiptData + " )");
            VoucherDetails customerReceipt = new VoucherDetails();
            try
            {
                // IndexOf returns -1 when there is no '<'. Substring then throws, which sends the
                // method to its catch.
                receiptData = receiptData.Substring(receiptData.IndexOf("<"), receiptData.Length - receiptData.IndexOf("<"));
                // Adding 1 to LastIndexOf keeps the closing bracket. With no '>' the length
                // becomes 0, and deserialising the empty string fails.
                receiptData = receiptData.Substring(0, receiptData.LastIndexOf(">") + 1);
                XmlSerializer serializer = new XmlSerializer(typeof(VoucherDetails));
                using (StringReader reader = new StringReader(receiptData))
                {
                    customerReceipt = (VoucherDetails)serializer.Deserialize(reader);
                }
                return customerReceipt;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                customerReceipt = null;
                return null;
            }
            finally
            {
                // Logs whether a receipt was built; this runs on both the success and the failure
                // paths.
                bool result = false;
                if (customerReceipt != null)
                    result = true;
                log.Info("Exiting BuildCustomerReceipt - Result = " + result);
            }
        }

        /// <summary>
        /// Build the TxnCMd Packet
        /// </summary>
        /// <param name="txnRecord">The txnRecord object which will be turnt into a command</param>
        /// <returns>returns a string formatted command</returns>
        public static string BuildTxnCmd(TRecord txnRecord)
        {
            // Joins the TRecord fields with commas in a fixed order and ends with CR LF. A Vx820
            // purchase with TxnValue "12.50", TxnReference "R1", AccoundID "5" and every other
            // field at its default starts "T,,01,0000," and ends ",R1,5,,,1,,1,1" before the line
            // break. The result is empty when no device is selected or on an exception, such as a
            // null record.
            log.Info("Entered BuildTxnCmd");
            string result = string.Empty;
            try
            {
                result = txnRecord.msgType + ",";
                result = result + txnRecord.accNumber + ",";
                result = result + string.Format("{0:00}", txnRecord.transType) + ",";
                result = result + string.Format("{0:0000}", txnRecord.modifier) + ",";
                result = result + txnRecord.PoSRoutingBillID + ",";
                result = result + txnRecord.PANTrack2 + ",";
                result = result + txnRecord.CSC + ",";
                result = result + txnRecord.ExpiryDate + ",";
                result = result + txnRecord.IssueNumber + ",";
                result = result + txnRecord.StartDate + ",";
                result = result + txnRecord.TxnValue + ",";
                result = result + txnRecord.CashBackValue + ",";
                result = result + txnRecord.BankAccNo + ",";
                result = result + txnRecord.SortCode + ",";
                result = result + txnRecord.ChequeNo + ",";
                result = result + txnRecord.ChequeType + ",";
                result = result + txnRecord.CardholderName + ",";
                result = result + txnRecord.CardholderBillingAddress + ",";
                result = result + txnRecord.EFTSN + ",";
                result = result + txnRecord.AuthSource + ",";
                result = result + txnRecord.AuthCode + ",";
                result = result + txnRecord.TxnDateTime + ",";
                result = result + txnRecord.TxnReference + ",";
                // The account slot is written for both devices, so later fields keep their
                // positions. Vx820 fills it with AccoundID and UX leaves it empty. The choice
                // reads the shared CurrentDevice.
                switch (CurrentDevice)
                {
                    case DeviceTypes.Vx820:
                        result = result + txnRecord.AccoundID + ",";
                        break;
                    case DeviceTypes.UX:
                        result = result + string.Empty + ",";
                        break;
                    case DeviceTypes.NotSelected:
                        log.Error("No Device Selected, returning empty string");
                        return result = string.Empty;
                }
                result = result + txnRecord.Gratuity + ",";
                result = result + txnRecord.NDIValue + ",";
                result = result + txnRecord.RegisterForAccount.ToString() + ",";
                // TokenID and the two suppression values are read with ToString, so a null in any
                // of them throws and the method returns an empty string.
                result = result + txnRecord.TokenID.ToString();
                result = result + "," + txnRecord.SupressDonation.ToString() + ",";
                result = result + txnRecord.SupressGratuity.ToString();
                // Send appends Environment.NewLine as well, so this record goes out followed by a
                // second line ending.
                result = result + "\r\n";
                return result;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result = string.Empty;
            }
            finally
            {
                log.Info("Exiting BuildTxnCmd - result = " + result);
            }
        }

        /// <summary>
        /// Splits a reply line on commas into a TRecordResponse. The first 18 fields are always
        /// read. Later fields are read only when the count is exactly 31, 32, 33 or 40, and any
        /// other count leaves them null. Fewer than 18 fields, or a first field that is not an
        /// integer, throws and returns a default struct.
        /// </summary>
        public static TRecordResponse BuildTxnResponse(string txnResponse)
        {
            try
            {
                TRecordResponse result = new TRecordResponse();
                string[] parts = txnResponse.Split(',');
                // An int that TxnResponseCodes does not name is still cast, and then falls to
                // ReceiveCallback's default branch.
                result.Result = (TxnResponseCodes)int.Parse(parts[0]);
                result.TerminateLoop = parts[1];
                result.TotalTxnValueProcessed = parts[2];
                result.CashbackValue = parts[3];
                result.GratuityValue = parts[4];
                result.PAN = parts[5];
                result.ExpiryDate = parts[6];
                result.IssueNo = parts[7];
                result.StartDate = parts[8];
                // Field 9 is read as a four-digit year followed by two digits each for month, day,
                // hour, minute and second. Digits that form an impossible date make the DateTime
                // constructor throw, which returns the default struct.
                if (parts[9].Length == 14)
                {
                    int year = int.Parse(parts[9].Substring(0, 4));
                    int month = int.Parse(parts[9].Substring(4, 2));
                    int day = int.Parse(parts[9].Substring(6, 2));
                    int hour = int.Parse(parts[9].Substring(8, 2));
                    int minute = int.Parse(parts[9].Substring(10, 2));
                    int seconds = int.Parse(parts[9].Substring(12, 2));
                    result.TxnDateTime = new DateTime(year, month, day, hour, minute, seconds);
                }
                result.MerchantNumber = parts[10];
                result.TerminalID = parts[11];
                result.SchemeName = parts[12];
                result.FloorLimit = parts[13];
                result.EFTSeqNumber = parts[14];
                result.AuthCode = parts[15];
                result.ReferralTelNo = parts[16];
                result.CustomerVerificationMethod = parts[17];

                // The field count picks the reply layout. Each larger layout repeats the earlier
                // assignments and adds its own fields: CardNumberHash for 32 fields, VGISReference
                // for 33, and everything through CardSchemeNo for 40.
                if (parts.Length == 31)//updated, parsing strings
                {
                    result.CaptureMethod = parts[18];
                    result.TxnCurrencyCode = parts[19];
                    result.OriginalTxnValue = parts[20];
                    result.OriginalCashbackValue = parts[21];
                    result.OriginalGratuityValue = parts[22];
                    result.OriginalTxnCurrencyCode = parts[23];
                    result.BarclaycardFreedomDiscValue = parts[24];
                    result.BarclaycardFreedomRedemptionValue = parts[25];
                    result.AccountonFileRegResult = parts[26];
                    result.TokenID = parts[27];
                    result.AVSPostCodeResult = parts[28];
                    result.AVSHouseNumberResult = parts[29];
                    result.CSCResult = parts[30];
                }

                if (parts.Length == 32)//updated to 24.00
                {
                    result.CaptureMethod = parts[18];
                    result.TxnCurrencyCode = parts[19];
                    result.OriginalTxnValue = parts[20];
                    result.OriginalCashbackValue = parts[21];
                    result.OriginalGratuityValue = parts[22];
                    result.OriginalTxnCurrencyCode = parts[23];
                    result.BarclaycardFreedomDiscValue = parts[24];
                    result.BarclaycardFreedomRedemptionValue = parts[25];
                    result.AccountonFileRegResult = parts[26];
                    result.TokenID = parts[27];
                    result.AVSPostCodeResult = parts[28];
                    result.AVSHouseNumberResult = parts[29];
                    result.CSCResult = parts[30];
                    result.CardNumberHash = parts[31];
                }

                if (parts.Length == 33)//updated to 24.3
                {
                    result.CaptureMethod = parts[18];
                    result.TxnCurrencyCode = parts[19];
                    result.OriginalTxnValue = parts[20];
                    result.OriginalCashbackValue = parts[21];
                    result.OriginalGratuityValue = parts[22];
                    result.OriginalTxnCurrencyCode = parts[23];
                    result.BarclaycardFreedomDiscValue = parts[24];
                    result.BarclaycardFreedomRedemptionValue = parts[25];
                    result.AccountonFileRegResult = parts[26];
                    result.TokenID = parts[27];
                    result.AVSPostCodeResult = parts[28];
                    result.AVSHouseNumberResult = parts[29];
                    result.CSCResult = parts[30];
                    result.CardNumberHash = parts[31];
                    result.VGISReference = parts[32];
                }

                if (parts.Length == 40)//updated to 24.8
                {
                    result.CaptureMethod = parts[18];
                    result.TxnCurrencyCode = parts[19];
                    result.OriginalTxnValue = parts[20];
                    result.OriginalCashbackValue = parts[21];
                    result.OriginalGratuityValue = parts[22];
                    result.OriginalTxnCurrencyCode = parts[23];
                    result.BarclaycardFreedomDiscValue = parts[24];
                    result.BarclaycardFreedomRedemptionValue = parts[25];
                    result.AccountonFileRegResult = parts[26];
                    result.TokenID = parts[27];
                    result.AVSPostCodeResult = parts[28];
                    result.AVSHouseNumberResult = parts[29];
                    result.CSCResult = parts[30];
                    result.CardNumberHash = parts[31];
                    result.VGISReference = parts[32];
                    result.Trac1DisData = parts[33];
                    result.CharityDonationValue = parts[34];
                    result.CharityMerchantNo = parts[35];
                    result.OriginalCharityDonationValue = parts[36];
                    result.TransactionID = parts[37];
                    result.AuthServerName = parts[38];
                    result.CardSchemeNo = parts[39];
                }
                return result;

            }
            catch (Exception)
            {
                // Any failure returns default(TRecordResponse). Its Result of 0 reads as
                // Completed, and TerminateLoop and every text field are null.
                return new TRecordResponse();
            }

        }

        /// <summary>
        /// Close down the ctrl either screenless or TCP/IP
        /// </summary>
        public void CloseCtrl()
        {
            // Checks each socket's Connected flag, which reflects the last operation, then shuts
            // the socket down in both directions, closes it and disposes it. Nothing here is
            // caught, so a shutdown error reaches the caller.
            if (clientSock != null && clientSock.Connected)
            {
                clientSock.Shutdown(SocketShutdown.Both);
                clientSock.Close();
                clientSock.Dispose();
            }
            if (statusSock != null && statusSock.Connected)
            {
                statusSock.Shutdown(SocketShutdown.Both);
                statusSock.Close();
                statusSock.Dispose();
            }
        }

        /// <summary>
        /// Build the L2 login string
        /// </summary>
        /// <param name="login">login details, login true for a login, false for a logout</param>
        /// <returns></returns>
        public string BuildLoginCmd(L2LoginCmd login)
        {
            // Formats a login or logout line for the shared CurrentDevice. On a Vx820, a login
            // with options "*" gives "L2,user,pin,*\r\n". On UX, with empty StoreId and
            // TerminalName and a zero CountryCode, it gives "L2,user,pin,,,,\r\n". A logout on
            // either device is loginCmd and options, so Login's logout sends "O,0\r\n".
            log.Info("Entered BuildLoginCmd");
            string result = string.Empty;
            try
            {
                switch (CurrentDevice)
                {
                    case DeviceTypes.Vx820:
                        if (login.login)
                            result = login.loginCmd + "," + login.userId + "," + login.PIN + "," + login.options + "\r\n";
                        else// log out
                            result = login.loginCmd + "," + login.options + "\r\n";
                        break;
                    case DeviceTypes.UX:
                        if (login.login)
                        {
                            if (login.CountryCode == 0)
                                result = login.loginCmd + "," + login.userId + "," + login.PIN + "," + login.StoreId + "," + login.TerminalName + ",," + "\r\n";
                            else
                                result = login.loginCmd + "," + login.userId + "," + login.PIN + "," + login.StoreId + "," + login.TerminalName + "," + login.CountryCode.ToString() + "\r\n";
                        }
                        else// log out
                            result = login.loginCmd + "," + login.options + "\r\n";
                        break;
                    case DeviceTypes.NotSelected:
                        log.Warn("No Device Selected");
                        return result = string.Empty;
                }


                return result;

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result = string.Empty;
            }
            finally
            {
                // Only the length is logged, which keeps the PIN out of the log.
                log.Info("Exiting BuildLoginCmd - Result length = " + result.Length);
            }
        }

        /// <summary>
        /// Performs either a login or Logout
        /// </summary>
        /// <param name="login">bool true for a login, false for a logout</param>
        /// <param name="UserId">userId used for login</param>
        /// <param name="PIN">PIN used for Login</param>
        /// <returns></returns>
        public bool Login(bool login, string UserId, string PIN)
        {
            // Starts a login or logout on a new transaction connection and returns true once the
            // connect has started. The outcome arrives later from ReceiveCallback as LoginSuccess,
            // LogoutSuccess or an error event. The arguments replace the stored credentials on
            // both paths, so a logout overwrites them as well.
            log.Info("Entered Login(" + login + "," + UserId + ",****)");
            bool result = false;
            try
            {
                // Goes ahead when no transaction connection is open, or when a record is pending.
                // The second case lets ReceiveCallback log in again after a not-logged-in reply
                // while the original transaction still waits to be resent.
                if (!txnInProgress || this.currentRecord != null)
                {
                    if (CurrentDevice != DeviceTypes.NotSelected)
                    {
                        // Login uses the "L2" command with options "*", and logout the "O" command
                        // with options "0". Each opens a fresh socket through Connect.
                        if (login == true)
                            this.Connect(BuildLoginCmd(new L2LoginCmd { login = login, userId = UserId, PIN = PIN, options = "*", loginCmd = "L2" }));
                        else
                            this.Connect(BuildLoginCmd(new L2LoginCmd { login = login, userId = UserId, PIN = PIN, options = "0", loginCmd = "O" }));
                        PedUserID = UserId;
                        PedUserPIN = PIN;
                        return result = true;
                    }
                    else
                    {
                        log.Warn("Device not selected");
                        return result = false;
                    }
                }
                else
                {
                    // Raised synchronously on the caller's thread, before false is returned.
                    MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = "Txn in progress" });
                    log.Warn("Txn in Progress");
                    return result = false;
                }
            }
            catch (Exception ex)
            {
                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = ex.Message });
                log.Error(ex.Message);
                return result = false;
            }
            finally
            {
                log.Info("Leaving Login - Result = " + result);
            }
        }

        /// <summary>
        /// Checks the amount and starts a new transaction connection that carries a purchase or the
        /// given transType. It returns true once the connect has started, and results come through
        /// MessageReceived. Connect(TRecord) also stores the record as currentRecord, which
        /// ReceiveCallback resends after a successful login.
        /// </summary>
        public bool SendTxnRecord(string txnAmount, string txnRef, string accountId, int transType = TxnTypes.purchase)
        {
            log.Info("Entered SendTxnRecord(" + txnAmount + "," + txnRef + "," + accountId + ")");
            bool result = false;
            try
            {
                // Uses the same gate as Login: the record is blocked only while a connection is
                // open and no record is pending.
                if (!txnInProgress || currentRecord != null)
                {
                    // The checked text replaces txnAmount, so the record carries the
                    // invariant-culture form of the amount.
                    if (!FormatAmount(txnAmount, out txnAmount))
                    {
                        MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = "Invalid Amount Format" });
                        log.Warn("Invalid Amount Format");
                        return result = false;
                    }
                    // The transaction type is purchase unless the caller passes another, and the
                    // modifier is TRecord's default of 0.
                    Connect(new TRecord { TxnValue = txnAmount, TxnReference = txnRef, AccoundID = accountId, transType = transType });
                    return result = true;
                }
                else
                {
                    MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = "Txn in progress" });
                    log.Warn("Txn in Progress or currentRecord is null - TxnInProgress = " + txnInProgress + " - currentRecord = " + currentRecord);
                    return result = false;
                }
            }
            catch (Exception ex)
            {
                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = ex.Message });
                log.Error(ex.Message);
                return result = false;
            }
            finally
            {
                log.Info("Exiting SendTxnRecord - Result = " + result);
            }
        }

        public bool ContinueTxn(ContinueActionIDs continueId, string data = "")
        {
            // The data is masked in the log only for ReplaceAccount, where it is sent as the
            // MGRPIN value.
            log.Info("Entered ContinueTxn(" + continueId.ToString() + "," + (continueId == ContinueActionIDs.ReplaceAccount && data != string.Empty ? "****" : data) + ")");
            bool result = false;
            string ContCmd = string.Empty;
            try
            {

                // Builds a CONTTXN command from the action's number and optional data; Send adds
                // the line ending. On a Vx820 the command ends with a comma: ContinueTransaction
                // gives "CONTTXN,2," and ReplaceAccount with data "1234" gives
                // "CONTTXN,34,MGRPIN=1234,". On UX the same calls give "CONTTXN,2" and
                // "CONTTXN,34,1234".
                switch (CurrentDevice)
                {
                    case DeviceTypes.Vx820:
                        // Empty data means no data field; on a Vx820 the number is still followed
                        // by a comma.
                        if (data == string.Empty)
                            ContCmd = "CONTTXN," + (int)continueId + ",";
                        else
                        {
                            if (continueId == ContinueActionIDs.ReplaceAccount)
                                data = "MGRPIN=" + data;
                            ContCmd = "CONTTXN," + (int)continueId + "," + data + ",";
                        }
                        break;
                    case DeviceTypes.UX:
                        if (data == string.Empty)
                            ContCmd = "CONTTXN," + (int)continueId;
                        else
                            ContCmd = "CONTTXN," + (int)continueId + "," + data;
                        break;
                    case DeviceTypes.NotSelected:
                        log.Warn("Device Not Selected");
                        return result = false;
                }

                // The read loop that ConnectCallback started on this socket receives the reply, so
                // only a send is started here. The new StateObject just carries the socket to
                // Send.
                if (this.clientSock != null && IsSocketConnected(clientSock))//should already be connected
                {
                    StateObject txnState = new StateObject();
                    txnState.workSocket = clientSock;
                    txnState.cmd = ContCmd;
                    Send(txnState, ContCmd);
                }
                else
                {
                    // With no open socket, a new connection is started and ConnectCallback sends
                    // the command once it connects. True means the send or connect was started.
                    Connect(ContCmd);
                }
                return result = true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result = false;
            }
            finally
            {
                log.Info("Exiting ContinueTxn - Result = " + result);
            }
        }

        /// <summary>
        /// Check the printer status, only call if expecting a receipt
        /// </summary>
        /// <returns>-1 - general error, 0 - ready, 1 - offline, 3 - door open, 4 - in error, 5 - not available, 6 - out of paper, 7 - jammed</returns>
        private int CheckPrinterStatus()
        {
            // Queries the named local print queue and returns the first problem it finds, or 0
            // when no flag is set. It returns -1 when printing is disabled, no printer name is
            // stored, or the query throws; callers treat -1 as an unknown printer error.
            log.Info("Entered CheckPrinterStatus");
            int result = -1;// 0 = ready
            try
            {
                if (PrintReceipts && PrinterName != string.Empty)
                {
                    LocalPrintServer printServer = new LocalPrintServer();
                    PrintQueue printQueue = printServer.GetPrintQueue(PrinterName);
                    // The checks stop at the first flag that is set, so a queue that is both
                    // offline and out of paper reports Offline (1).
                    if (printQueue.IsOffline)
                        return result = (int)PrinterStatus.Offline;
                    if (printQueue.IsDoorOpened)
                        return result = (int)PrinterStatus.DoorOpen;
                    if (printQueue.IsInError)
                        return result = (int)PrinterStatus.InError;
                    if (printQueue.IsNotAvailable)
                        return result = (int)PrinterStatus.NotAvailable;
                    if (printQueue.IsOutOfPaper)
                        return result = (int)PrinterStatus.OutOfPaper;
                    if (printQueue.IsPaperJammed)
                        return result = (int)PrinterStatus.Jammed;
                    return result = (int)PrinterStatus.Ready;
                }
                else
                {
                    log.Warn("PrintReceips and PrinterName must both be valid.");
                    return result;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result;
            }
            finally
            {
                log.Info("Exiting CheckPrinterStatus Result = " + result);
            }
        }

        public bool PostOfflineTxns()
        {
            // Sends the bare "OLS" command for every device type, on the open transaction socket
            // or a new one. ReceiveCallback picks the result out of a Completed reply's text as
            // OfflineUploadSuccess, OfflineUploadFailed or NoOfflineTxns.
            log.Info("Entered PostOffLineTxns()");
            bool result = false;
            string ContCmd = string.Empty;
            try
            {
                ContCmd = "OLS";
                if (this.clientSock != null && IsSocketConnected(clientSock))//should already be connected
                {
                    StateObject txnState = new StateObject();
                    txnState.workSocket = clientSock;
                    txnState.cmd = ContCmd;
                    Send(txnState, ContCmd);
                }
                else
                {
                    Connect(ContCmd);
                }
                return result = true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result = false;
            }
            finally
            {
                log.Info("Exiting PostOfflineTxns - Result = " + result);
            }
        }

        public bool ReprintReceipt()
        {
            // Sends "REP,101" for both device types. In ReceiveCallback, a Completed reply whose
            // text contains "receipt reprinted" prints the receipt again, and a
            // ReprintReportFailed code raises RePrintFailed.
            log.Info("Entered ReprintReceipt()");
            bool result = false;
            string ContCmd = string.Empty;
            try
            {
                switch (CurrentDevice)
                {
                    case DeviceTypes.UX:
                        ContCmd = "REP,101";
                        break;
                    case DeviceTypes.Vx820:
                        ContCmd = "REP,101";
                        break;
                    case DeviceTypes.NotSelected:
                        log.Warn("No device selected");
                        return result = false;
                }
                if (this.clientSock != null && IsSocketConnected(clientSock))//should already be connected
                {
                    StateObject txnState = new StateObject();
                    txnState.workSocket = clientSock;
                    txnState.cmd = ContCmd;
                    Send(txnState, ContCmd);
                }
                else
                {
                    Connect(ContCmd);
                }
                return result = true;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return result = false;
            }
            finally
            {
                log.Info("Exiting ReprintReceipt - Result = " + result);
            }
        }

        /// <summary>
        /// handles closing both sockets - call before destroying the object
        /// </summary>
        public void Shutdown()
        {
            // Closes only the sockets that pass IsSocketConnected, shutting down both directions
            // first. Unlike CloseCtrl it uses the poll-based check, so a socket the peer has
            // already closed is skipped. The StateObject wrappers carry nothing else.
            if (IsSocketConnected(clientSock))
            {
                var state = new StateObject
                {
                    workSocket = clientSock
                };

                state.workSocket.Shutdown(SocketShutdown.Both);
                state.workSocket.Close();
            }

            if (IsSocketConnected(statusSock))
            {
                var state = new StateObject
                {
                    workSocket = statusSock
                };

                state.workSocket.Shutdown(SocketShutdown.Both);
                state.workSocket.Close();
            }
        }

        private void CreateStatusSocket()
        {
            // Starts the asynchronous connect to the status endpoint. Completion runs
            // StatusConnectCallback on another thread, and only failures raised while starting are
            // reported here, as GeneralError. This method is called only from the constructor, so
            // nothing in this class reopens the status connection after it drops.
            statusSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            statusSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            try
            {
                var state = new StateObject();
                statusSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                state.workSocket = statusSock;
                statusSock.BeginConnect(remoteStatusEP, new AsyncCallback(StatusConnectCallback), state);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.GeneralError,
                    StatusDescription = e.Message
                });
            }
        }

        private void StatusConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Completes the status connection, reports it, posts the first read and then sends
                // state.cmd. For this state that is the empty default, so only a line ending is
                // written. Connection failures are reported as StatusSocketError.
                StateObject state = (StateObject)ar.AsyncState;
                state.workSocket.EndConnect(ar);
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.StatusSocketConnected,
                    StatusDescription = "Status Socket Connected - " + state.workSocket.RemoteEndPoint.ToString()
                });
                StatusReceive(state);
                Send(state, state.cmd);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.StatusSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void StatusReceive(StateObject state)
        {
            try
            {
                // Posts one asynchronous read of up to BufferSize bytes. StatusReceiveCallback
                // posts every read after it.
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
                    new AsyncCallback(StatusReceiveCallback), state);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.StatusSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void StatusReceiveCallback(IAsyncResult ar)
        {
            // Handles one read on the status socket. It appends the bytes to any unterminated
            // tail, cuts out each complete line, and turns each line's third field into a
            // StatusMessageArgs with a fixed description and prompt. It may then answer the prompt
            // or print a receipt, raises MessageReceived, and posts the next read. The next read
            // is posted only at the end of a pass, so a zero-byte read or any exception ends the
            // loop.
            StateObject state = (StateObject)ar.AsyncState;
            try
            {
                // A socket already closed by Shutdown or CloseCtrl ends the loop quietly here.
                if (state.workSocket == null || !state.workSocket.Connected)
                {
                    return;
                }

                var bytesRead = state.workSocket.EndReceive(ar);
                if (bytesRead > 0)
                {
                    // ASCII decoding turns each byte above 127 into '?'. state.sb holds only this
                    // read's text, because the earlier tail is kept in partialMessage.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));
                    string temp = partialMessage + state.sb.ToString();
                    log.Debug("Message Received = " + temp);
                    #region check for multiple messages in one call (happens with paypoint txns)
                    // When no line ending is found IndexOf gives -1, so index becomes 1 for a
                    // two-character CR LF and the loop stops. For "a,b,46\r\nx,y" the first pass
                    // gives index 8, stores "a,b,46" and leaves "x,y", which becomes
                    // partialMessage for the next read.
                    int index = temp.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
                    while (index > 1)
                    {
                        // A line ending at the very start gives index 2 and stores an empty
                        // string, which the length check below skips.
                        StatusMessages.Add(temp.Substring(0, index).Replace(Environment.NewLine, String.Empty));
                        temp = temp.Substring(index, temp.Length - index);
                        index = temp.IndexOf(Environment.NewLine) + Environment.NewLine.Length;
                    }

                    // Whatever follows the last line ending becomes partialMessage. An empty
                    // remainder clears it, so a read that ends on a line ending leaves nothing
                    // pending.
                    if (temp == string.Empty)
                        partialMessage = string.Empty;
                    else
                        partialMessage = temp;
                    #endregion check for multiple messages
                    #region handle response
                    foreach (string s in StatusMessages)
                    {
                        if (s.Length > 1) //ignore blank messages caused by console screen message blanking
                        {
                            // parts[2] is read without a check, so a line needs at least three
                            // comma fields. A shorter line throws, and the catch ends the read
                            // loop.
                            List<string> parts = s.Split(',').ToList();
                            // we now want to flag this event in some way depending on which main flow has been called
                            StatusMessageArgs outBound = new StatusMessageArgs();
                            int statusCode = -1;
                            // A non-numeric code raises a GeneralError event instead. A numeric
                            // code is cast even when StatusCodes has no member for it.
                            if (int.TryParse(parts[2], out statusCode))
                            {
                                // statusCode has been returned correctly
                                outBound.StatusCode = (StatusCodes)statusCode;
                                // Only the fifth field is copied, so a payload that contains
                                // commas is cut at its first comma. The CustomerReceipt case
                                // therefore rebuilds the payload from parts.
                                if (parts.Count > 4)
                                    outBound.Parameters = parts[4];
                                outBound.ScreenMessage = string.Empty;
                                switch (outBound.StatusCode)
                                {
                                    case StatusCodes.WaitingForGratuity:
                                        outBound.StatusDescription = "Waiting for Gratuity";
                                        outBound.ScreenMessage = "Enter Gratuity";
                                        break;
                                    case StatusCodes.GratuityBeenEntered:
                                        outBound.StatusDescription = "Gratuity been entered";
                                        break;
                                    case StatusCodes.AwaitingCard:
                                        outBound.StatusDescription = "Awaiting Card";
                                        outBound.ScreenMessage = "Present/Insert Card"; //new insert card message to handle the issue of chip and pin users trying to use "OFF-line swipe" and getting declined in error when actually their card is fine.
                                        break;
                                    case StatusCodes.SwipeCard:
                                        outBound.StatusDescription = "Swipe Card";
                                        outBound.ScreenMessage = "Swipe/Remove Card";
                                        break;
                                    case StatusCodes.CardInserted:
                                        outBound.StatusDescription = "Card Inserted";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.CardRemoved:
                                        outBound.StatusDescription = "Card Removed";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.CardProcessing:
                                        outBound.StatusDescription = "Card Processing";
                                        outBound.ScreenMessage = "Do Not Remove Card";
                                        break;
                                    case StatusCodes.ChangeCard:
                                        outBound.StatusDescription = "Change Card";
                                        outBound.ScreenMessage = "Use Alternative Payment Method";
                                        break;
                                    case StatusCodes.KeyInCardDetailsEntry:
                                        outBound.StatusDescription = "Key in card details entry";
                                        outBound.ScreenMessage = "Key Card Number";
                                        break;
                                    case StatusCodes.WaitingForCashback:
                                        outBound.StatusDescription = "Waiting for Cashback";
                                        outBound.ScreenMessage = "Enter Cashback";
                                        break;
                                    case StatusCodes.PinEntry:
                                        outBound.StatusDescription = "Pin Entry";
                                        outBound.ScreenMessage = "Enter PIN";
                                        break;
                                    case StatusCodes.RiskManagementComplete:
                                        outBound.StatusDescription = "Risk Management Complete";
                                        break;
                                    case StatusCodes.AuthorisingTransaction:
                                        outBound.StatusDescription = "Authorising Transaction";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.WaitingForResult:
                                        outBound.StatusDescription = "Waiting for Result";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.AuthResultReceived:
                                        outBound.StatusDescription = "Authorisation Result Received";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.PrintingMerchantReceipt:
                                        outBound.StatusDescription = "Printing Merchant Receipt";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.SigConfirmationRequired:
                                        outBound.StatusDescription = "Signature Confirmation Required";
                                        outBound.ScreenMessage = "Please Wait";
                                        //end txn immediately as we dont support signature
                                        if (UnattendedMode == true)
                                        {
                                            // The reply is sent on this callback thread after a
                                            // 100 ms pause, before this status reaches
                                            // subscribers. ContinueTxn reuses the open transaction
                                            // socket.
                                            Thread.Sleep(100);
                                            ContinueTxn(ContinueActionIDs.RejectSignature);
                                        }
                                        break;
                                    case StatusCodes.ContinueRequired:
                                        outBound.StatusDescription = "Continue Required";
                                        if (UnattendedMode == true)
                                        {
                                            Thread.Sleep(100);
                                            // ContinueRequired is answered with
                                            // ContinueTransaction only in unattended mode;
                                            // otherwise the caller must call ContinueTxn.
                                            ContinueTxn(ContinueActionIDs.ContinueTransaction);
                                        }
                                        break;
                                    case StatusCodes.ConfirmAuthCode:
                                        outBound.StatusDescription = "Confirm Authroisation Code";
                                        if (UnattendedMode == true)
                                        {
                                            Thread.Sleep(100);
                                            // Unattended mode rejects the authorisation code
                                            // instead of confirming it.
                                            ContinueTxn(ContinueActionIDs.RejectAuthCode);
                                        }
                                        break;
                                    case StatusCodes.ConfirmingTransaction:
                                        outBound.StatusDescription = "Confirming Transaction";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.RejectingTransaction:
                                        outBound.StatusDescription = "Transaction Declined";
                                        outBound.ScreenMessage = "Declined";
                                        break;
                                    case StatusCodes.FinalResultReceived:
                                        outBound.StatusDescription = "Final Result Received";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;

                                    case StatusCodes.VoiceReferral:
                                        outBound.StatusDescription = "Voice Referral Required";
                                        outBound.ScreenMessage = "Referral";
                                        if (UnattendedMode == true)
                                        {
                                            Thread.Sleep(100);
                                            // Unattended mode rejects a voice referral.
                                            ContinueTxn(ContinueActionIDs.VoiceReferalRejected);
                                        }
                                        break;
                                    case StatusCodes.RemoveCard:
                                        outBound.StatusDescription = "Request to Remove Card";
                                        outBound.ScreenMessage = "Remove Card";
                                        break;
                                    case StatusCodes.DownloadingFile:
                                        outBound.StatusDescription = "Downloading config file";
                                        outBound.ScreenMessage = "Loading";
                                        break;
                                    case StatusCodes.UpdatingPED:
                                        outBound.StatusDescription = "Updating PED with new config file";
                                        outBound.ScreenMessage = "Loading";
                                        break;
                                    case StatusCodes.CardDataRetrieval:
                                        outBound.StatusDescription = "Receiving Card Data";
                                        break;
                                    case StatusCodes.StartingTransaction:
                                        outBound.StatusDescription = "Starting Transaction";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.PerformingDownload:
                                        outBound.StatusDescription = "Performing config file download";
                                        outBound.ScreenMessage = "Loading";
                                        break;
                                    case StatusCodes.RequestingReport:
                                        outBound.StatusDescription = "Requesting Report";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.ExpiryDateRequired:
                                        outBound.StatusDescription = "Expriry date input required";
                                        outBound.ScreenMessage = "Expries MM/YY";
                                        break;
                                    case StatusCodes.StartDateRequired:
                                        outBound.StatusDescription = "Start date input required";
                                        outBound.ScreenMessage = "Valid From MM/YY";
                                        break;
                                    case StatusCodes.AVSHouseNumberRequired:
                                        outBound.StatusDescription = "House number input required";
                                        outBound.ScreenMessage = "Enter House Number";
                                        break;
                                    case StatusCodes.AVSPostCodeRequired:
                                        outBound.StatusDescription = "Post Code input required";
                                        outBound.ScreenMessage = "Enter Post Code";
                                        break;
                                    case StatusCodes.CSCRequired:
                                        outBound.StatusDescription = "Card CSC entry required";
                                        outBound.ScreenMessage = "Enter Card Security Code";
                                        break;
                                    case StatusCodes.LoginRequired:
                                        outBound.StatusDescription = "Account log in required";
                                        break;
                                    case StatusCodes.Ready:
                                        // A Ready status resets the count of server reconnect
                                        // attempts.
                                        reconnectCount = 0;
                                        // client ready or at the very least console awaiting response
                                        outBound.StatusDescription = "Device is ready";
                                        outBound.ScreenMessage = "Ready";
                                        break;
                                    case StatusCodes.CardNotAccepted:
                                        outBound.StatusDescription = "Card Not Accepted";
                                        outBound.ScreenMessage = "Not Accepted";
                                        break;
                                    case StatusCodes.TransactionCancelled:
                                        outBound.StatusDescription = "Transaction has been cancelled";
                                        outBound.ScreenMessage = "Transaction Void";
                                        break;
                                    case StatusCodes.PrintingCustomerReceipt:
                                        outBound.StatusDescription = "Printing customer receipt";
                                        outBound.ScreenMessage = "Please Wait";
                                        // With unattended mode and printing both on, a Vx820
                                        // prints when this status arrives, reading the receipt
                                        // file. UX waits for the CustomerReceipt status, which
                                        // carries the receipt itself.
                                        if (UnattendedMode == true && PrintReceipts == true)
                                            switch (CurrentDevice)
                                            {
                                                case DeviceTypes.NotSelected:
                                                    break;
                                                case DeviceTypes.UX:
                                                    break;
                                                case DeviceTypes.Vx820:
                                                    try
                                                    {
                                                        // The printer is checked first. Any status other
                                                        // than Ready becomes a PrinterError event with a
                                                        // matching text, and nothing is printed.
                                                        int printerStatus = CheckPrinterStatus();
                                                        // BuildReceiptData can wait up to ten 100 ms sleeps
                                                        // for the file and ten more for a new write time,
                                                        // about two seconds. This blocks the callback and
                                                        // every later status read meanwhile.
                                                        if (printerStatus == (int)PrinterStatus.Ready)
                                                        {
                                                            //print receipt
                                                            if (!PrintReceipt(this.BuildReceiptData(CurrentDevice)))
                                                                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = "Error with the receipt data" });
                                                        }
                                                        else
                                                        {
                                                            //event the printer error
                                                            string printerError = string.Empty;
                                                            // The UX and reprint branches use the same
                                                            // status-to-text mapping. PrinterStatus values
                                                            // without a case, and -1, fall to the default text.
                                                            switch (printerStatus)
                                                            {
                                                                case (int)PrinterStatus.Offline:
                                                                    printerError = "Printer is offline";
                                                                    break;
                                                                case (int)PrinterStatus.DoorOpen:
                                                                    printerError = "Printer door is open";
                                                                    break;
                                                                case (int)PrinterStatus.InError:
                                                                    printerError = "Printer is in error";
                                                                    break;
                                                                case (int)PrinterStatus.Jammed:
                                                                    printerError = "Printer is jammed";
                                                                    break;
                                                                case (int)PrinterStatus.NotAvailable:
                                                                    printerError = "Printer is not available";
                                                                    break;
                                                                case (int)PrinterStatus.OutOfPaper:
                                                                    printerError = "Printer is out of paper";
                                                                    break;
                                                                default:
                                                                    printerError = "Unknown Printer Error";
                                                                    break;
                                                            }
                                                            MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = printerError });
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = ex.Message });
                                                    }
                                                    break;
                                            }
                                        break;
                                    case StatusCodes.InitialisingPED:
                                        outBound.StatusDescription = "Initialising PED";
                                        outBound.ScreenMessage = "Please Wait";
                                        break;
                                    case StatusCodes.PEDUnavailable:
                                        outBound.StatusDescription = "PED is unavailable";
                                        break;
                                    case StatusCodes.CardApplicationSelection:
                                        outBound.StatusDescription = "Card application input required";
                                        outBound.ScreenMessage = "Select Payment Type";
                                        break;
                                    case StatusCodes.RetryDownload:
                                        outBound.StatusDescription = "Retry file download";
                                        break;
                                    case StatusCodes.RestartAfterSoftwareUpdate:
                                        outBound.StatusDescription = "Restart after software update";
                                        break;
                                    case StatusCodes.UnsafeDownload:
                                        outBound.StatusDescription = "Unsafe Download";
                                        break;
                                    case StatusCodes.UnexpectedLogin:
                                        outBound.StatusDescription = "Unexpected Login";
                                        if (UnattendedMode == true)
                                        {
                                            Thread.Sleep(100);
                                            // Unattended mode answers an unexpected login by
                                            // cancelling the account replacement.
                                            ContinueTxn(ContinueActionIDs.CancelReplaceAccount);
                                        }
                                        break;
                                    case StatusCodes.RegisterForAccountOnFile:
                                        outBound.StatusDescription = "Register for account on file";
                                        break;
                                    case StatusCodes.AwaitingTokenId:
                                        outBound.StatusDescription = "Awaiting token ID";
                                        break;
                                    case StatusCodes.DownloadComplete:
                                        outBound.StatusDescription = "Download complete";
                                        break;
                                    case StatusCodes.DownloadStillBeenPrepared:
                                        outBound.StatusDescription = "Download still been prepared";
                                        break;
                                    case StatusCodes.ServerConnectionFailed:
                                        // Handled in both modes. Starting from 0, the count goes
                                        // to 1, 2 and 3, with a ReconnectToServer sent each time.
                                        // On the fourth failure 3 is not below 3, so
                                        // AbortServerReconnect is sent and the count goes back to
                                        // 0.
                                        Thread.Sleep(100);
                                        if (reconnectCount < 3)
                                        {
                                            reconnectCount++;
                                            ContinueTxn(ContinueActionIDs.ReconnectToServer);
                                        }
                                        else
                                        {
                                            reconnectCount = 0;
                                            ContinueTxn(ContinueActionIDs.AbortServerReconnect);
                                        }
                                        outBound.StatusDescription = "Server connection failed";
                                        break;
                                    case StatusCodes.ResumeDownload:
                                        outBound.StatusDescription = "Resume Download";
                                        break;
                                    case StatusCodes.CardError:
                                        outBound.StatusDescription = "Card Error";
                                        break;
                                    case StatusCodes.UpdateTransactionValueDecision:
                                        outBound.StatusDescription = "Update Transaction Value Decision";
                                        break;
                                    case StatusCodes.InvalidAmount:
                                        outBound.StatusDescription = "Invalid amount entered";
                                        break;
                                    case StatusCodes.MerchantRefRequired:
                                        outBound.StatusDescription = "Merchant Reference Required";
                                        break;
                                    case StatusCodes.EnterAmount:
                                        outBound.StatusDescription = "Enter Amount";
                                        outBound.ScreenMessage = "Please Enter Amount";
                                        break;
                                    case StatusCodes.ConfirmAuthorisation:
                                        outBound.StatusDescription = "Confirm Autorisation";
                                        break;
                                    case StatusCodes.CardExpired:
                                        outBound.StatusDescription = "Card Expired";
                                        outBound.ScreenMessage = "Card has Expired";
                                        break;
                                    case StatusCodes.InvalidAccount:
                                        outBound.StatusDescription = "Invalid Account";
                                        break;
                                    case StatusCodes.InvalidCaptureMethod:
                                        outBound.StatusDescription = "Invalid Caputre Method";
                                        break;
                                    case StatusCodes.InvalidCardNumber:
                                        outBound.StatusDescription = "Invalid Card Number";
                                        break;
                                    case StatusCodes.InvalidConfiguration:
                                        outBound.StatusDescription = "Invalid Configuration";
                                        break;
                                    case StatusCodes.InvalidExpiryDate:
                                        outBound.StatusDescription = "Invalid Expiry Date";
                                        break;
                                    case StatusCodes.InvalidTrack2Format:
                                        outBound.StatusDescription = "Invalid Track 2 Format";
                                        break;
                                    case StatusCodes.InvalidTransactionType:
                                        outBound.StatusDescription = "Invalid Transaction Type";
                                        break;
                                    case StatusCodes.KeyedEntryNotAllowed:
                                        outBound.StatusDescription = "Keyed Entry Not Allowed";
                                        break;
                                    case StatusCodes.CardSchemeNotRecognised:
                                        outBound.StatusDescription = "Card Scheme Not Recognised";
                                        break;
                                    case StatusCodes.TransactionTypeNotAllowed:
                                        outBound.StatusDescription = "Transaction Type Not Allowed";
                                        break;
                                    case StatusCodes.InvalidCardSecurityCode:
                                        outBound.StatusDescription = "Invalid Card Security Number";
                                        break;
                                    case StatusCodes.MerchantReceipt:
                                        outBound.StatusDescription = "Merchant Receipt Received";
                                        break;
                                    case StatusCodes.InvalidAuthCode:
                                        outBound.StatusDescription = "Invalid Authorisation Code";
                                        break;
                                    case StatusCodes.PinBlocked:
                                        outBound.StatusDescription = "Pin Blocked";
                                        outBound.ScreenMessage = "Pin is Blocked";
                                        break;
                                    case StatusCodes.PinTryLimitExceeded:
                                        outBound.StatusDescription = "Pin Try Limit Exceeded";
                                        outBound.ScreenMessage = "Pin try limit Exceeded";
                                        break;
                                    case StatusCodes.CannotContinueTransaction:
                                        outBound.StatusDescription = "Cannot Continue Transaction";
                                        outBound.ScreenMessage = "Transaction Cancelled";
                                        break;
                                    case StatusCodes.PromptForAuthCode:
                                        outBound.StatusDescription = "Prompt for Authorisation Code";
                                        break;
                                    case StatusCodes.InvalidAuthorisationCode:
                                        outBound.StatusDescription = "Invalid Authorisation Code";
                                        break;
                                    case StatusCodes.OfflineTxnFailed:
                                        outBound.StatusDescription = "Offline Transaction Failed";
                                        break;
                                    case StatusCodes.ContactlessInitSuccess:
                                        outBound.StatusDescription = "Initialisation of Contactless Successful";
                                        break;
                                    case StatusCodes.PinEntered:
                                        outBound.StatusDescription = "Pin Entered";
                                        outBound.ScreenMessage = "Pin Entered";
                                        break;
                                    case StatusCodes.CardSwiped:
                                        outBound.StatusDescription = "Card Swiped";
                                        outBound.ScreenMessage = "Card Swiped";
                                        break;
                                    case StatusCodes.CancellingTransaction:
                                        outBound.StatusDescription = "Cancelling Transaction";
                                        outBound.ScreenMessage = "Cancelling Transaction";
                                        break;
                                    case StatusCodes.CardPresented:
                                        outBound.StatusDescription = "Card Presented";
                                        outBound.ScreenMessage = "Card Presented";
                                        break;
                                    case StatusCodes.ServerError:
                                        outBound.StatusDescription = "Server Error";
                                        break;
                                    case StatusCodes.OptionalDownloadAvailable:
                                        outBound.StatusDescription = "Optional Download Available";
                                        break;
                                    case StatusCodes.CardNotRecognised:
                                        outBound.StatusDescription = "Card Not Recognised";
                                        outBound.ScreenMessage = "Card Not Recognised";
                                        break;
                                    case StatusCodes.CardSchemeNotAllowTxn:
                                        outBound.StatusDescription = "Card Scheme Does Not Allow Transaction";
                                        break;
                                    case StatusCodes.ConnectionFailedDownload:
                                        outBound.StatusDescription = "Connection Failed On Download";
                                        break;
                                    case StatusCodes.OfflineStoreIsFull:
                                        outBound.StatusDescription = "Offline Store Is Full";
                                        break;
                                    case StatusCodes.BarcodeInitialisation:
                                        outBound.StatusDescription = "Barcode Initialisation";
                                        break;
                                    case StatusCodes.BarcodeResult:
                                        outBound.StatusDescription = "Barcode Result Received";
                                        break;
                                    case StatusCodes.BarcodeClosed:
                                        outBound.StatusDescription = "Barcode Closed";
                                        break;
                                    case StatusCodes.BarcodeScanItem:
                                        outBound.StatusDescription = "Barcode Scan Item";
                                        outBound.ScreenMessage = "Scan Barcode";
                                        break;
                                    case StatusCodes.AwaitingKBDCapture:
                                        outBound.StatusDescription = "Awaiting Keyboard Capture";
                                        break;
                                    case StatusCodes.AwaitingNFCSmartCard:
                                        outBound.StatusDescription = "Awaiting NFC Card Read";
                                        break;
                                    case StatusCodes.CustomerReceipt:
                                        outBound.StatusDescription = "Customer Receipt Received";
                                        // On UX the receipt prints when this status arrives; the
                                        // payload from the fifth field on holds the receipt XML.
                                        if (UnattendedMode == true && PrintReceipts == true)
                                            switch (CurrentDevice)
                                            {

                                                case DeviceTypes.NotSelected:
                                                    break;
                                                case DeviceTypes.Vx820:
                                                    break;
                                                case DeviceTypes.UX:
                                                    try
                                                    {
                                                        int printerStatus = CheckPrinterStatus();
                                                        // parts from index 4 are joined with commas again,
                                                        // which undoes the split so that XML containing
                                                        // commas reaches BuildCustomerReceipt whole. A null
                                                        // voucher from a failed parse makes BuildReceiptData
                                                        // return null, and PrintReceipt then returns false.
                                                        if (printerStatus == (int)PrinterStatus.Ready)
                                                        {
                                                            //print receipt
                                                            if (!PrintReceipt(this.BuildReceiptData(CurrentDevice, BuildCustomerReceipt(string.Join(",", parts.Skip(4))))))
                                                                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = "Error with the receipt data" });
                                                        }
                                                        else
                                                        {
                                                            //event the printer error
                                                            string printerError = string.Empty;
                                                            switch (printerStatus)
                                                            {
                                                                case (int)PrinterStatus.Offline:
                                                                    printerError = "Printer is offline";
                                                                    break;
                                                                case (int)PrinterStatus.DoorOpen:
                                                                    printerError = "Printer door is open";
                                                                    break;
                                                                case (int)PrinterStatus.InError:
                                                                    printerError = "Printer is in error";
                                                                    break;
                                                                case (int)PrinterStatus.Jammed:
                                                                    printerError = "Printer is jammed";
                                                                    break;
                                                                case (int)PrinterStatus.NotAvailable:
                                                                    printerError = "Printer is not available";
                                                                    break;
                                                                case (int)PrinterStatus.OutOfPaper:
                                                                    printerError = "Printer is out of paper";
                                                                    break;
                                                                default:
                                                                    printerError = "Unknown Printer Error";
                                                                    break;
                                                            }
                                                            MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = printerError });
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = ex.Message });
                                                    }
                                                    break;
                                            }
                                        break;
                                    case StatusCodes.Disconnect:
                                        outBound.StatusDescription = "Disconnected";
                                        break;
                                    // Codes without a case are still raised, with an empty
                                    // description and prompt.
                                    default:
                                        break;
                                }
                                log.Debug("Status - " + outBound.StatusCode + "," + outBound.StatusDescription + "," + outBound.Parameters);
                                // Raised after any automatic reply or printing above, so
                                // subscribers see the status after this class has acted on it.
                                MessageReceived?.Invoke(outBound);
                            }
                            else
                            {
                                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.GeneralError, StatusDescription = "General Error" });
                            }
                        }
                    }
                    #endregion
                    // state.sb is cleared after each pass because any unterminated tail has moved
                    // to partialMessage. The shared list is cleared so the next read handles only
                    // its own lines.
                    state.sb.Clear();
                    StatusMessages.Clear();
                    state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None,
                        new AsyncCallback(StatusReceiveCallback), state);
                }
            }
            catch (Exception ex)
            {
                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.StatusSocketError, StatusDescription = ex.Message });
            }
        }

        /// <summary>
        /// Build the Receipt for the printer utility - For Vx820 this reads the receipt file written by the payment client, for UX this builds the receipt text from the voucher details
        /// </summary>
        /// <param name="device">The device you are printing for, lese it changes how the receiptFile byte[] is built</param>
        /// <returns></returns>
        private byte[] BuildReceiptData(DeviceTypes device, VoucherDetails receipt = null)
        {
            try
            {
                // UX lays the voucher out as text lines of 31 characters, centring some and
                // right-aligning values, then encodes everything as ASCII. Vx820 ignores the
                // voucher and returns the bytes of the receipt file once its last-write time has
                // changed.
                switch (device)
                {
                    case DeviceTypes.UX:
                        List<String> temp = new List<string>();
                        string line = string.Empty;
                        if (receipt != null)
                        {
                            #region Card Holder Copy
                            string cardHolder = "*** CARDHOLDER COPY ***";// or merchant copy, needs to be below headers
                            // Centring pads on the left by half the spare width. "*** CARDHOLDER
                            // COPY ***" is 23 characters, so PadLeft((31 - 23) / 2 + 23) =
                            // PadLeft(27) adds 4 spaces. Text of 31 characters or more is left
                            // unchanged, because PadLeft never shortens.
                            int lineLength = 31;
                            temp.Add(cardHolder.PadLeft((lineLength - cardHolder.Length) / 2 + cardHolder.Length) + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(receipt.Header + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            #endregion
                            #region Transaction Details
                            line = string.Empty;
                            temp.Add(line.PadLeft(lineLength, '-') + Environment.NewLine);
                            temp.Add(receipt.CardScheme + Environment.NewLine);
                            temp.Add(receipt.PAN + Environment.NewLine);
                            temp.Add(receipt.TxnType + Environment.NewLine);
                            temp.Add(receipt.CaptureMethod + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(receipt.CreditDebitMessage.PadLeft((lineLength - receipt.CreditDebitMessage.Length) / 2 + receipt.CreditDebitMessage.Length) + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            string symCode = receipt.CurrencyAbbreviation + receipt.Amount;
                            // The label is padded to leave just enough room for the value. A
                            // 3-character abbreviation and "12.50" give PadRight(23), so the line
                            // is 31 characters. A value longer than 31 makes the width negative
                            // and PadRight throw; a null field fails on its Length. Either way the
                            // method returns null.
                            temp.Add("Amount:".PadRight(lineLength - (receipt.CurrencyAbbreviation.Length + receipt.Amount.Length)) + receipt.CurrencyAbbreviation + receipt.Amount + Environment.NewLine);
                            temp.Add("TOTAL:".PadRight(lineLength - (receipt.CurrencyAbbreviation.Length + receipt.Amount.Length)) + receipt.CurrencyAbbreviation + receipt.Amount + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(receipt.CVM.PadLeft((lineLength - receipt.CVM.Length) / 2 + receipt.CVM.Length) + Environment.NewLine);
                            temp.Add(receipt.KeepText1.PadLeft((lineLength - receipt.KeepText1.Length) / 2 + receipt.KeepText1.Length) + Environment.NewLine);
                            temp.Add(receipt.KeepText2.PadLeft((lineLength - receipt.KeepText2.Length) / 2 + receipt.KeepText2.Length) + Environment.NewLine);
                            temp.Add("PTID:".PadRight(lineLength - receipt.PTID.Length) + receipt.PTID + Environment.NewLine);
                            temp.Add("MID:".PadRight(lineLength - receipt.MID.Length) + receipt.MID + Environment.NewLine);
                            temp.Add("TID:".PadRight(lineLength - receipt.TID.Length) + receipt.TID + Environment.NewLine);
                            // Convert.ToDateTime parses with the current culture, and the printed
                            // date and time also use current-culture formats, so the receipt text
                            // depends on the machine's regional settings.
                            DateTime txnDate = Convert.ToDateTime(receipt.TxnDateTime);
                            temp.Add("DATE:".PadRight(lineLength - txnDate.ToShortDateString().Length) + txnDate.ToShortDateString() + Environment.NewLine);
                            temp.Add("TIME:".PadRight(lineLength - txnDate.ToLongTimeString().Length) + txnDate.ToLongTimeString() + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            

                            line = string.Empty;
                            // This separator is 32 dashes, one more than the others.
                            temp.Add(line.PadLeft(lineLength+1, '-') + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            #endregion
                            #region Account On File
                            // Only the text "true", in any case, adds the token registration
                            // lines. A null AccountOnFile throws, and the method returns null.
                            if (receipt.AccountOnFile.ToLower() == "true")
                            {
                                temp.Add(string.Empty + Environment.NewLine); // first empty line
                                temp.Add("Account On File");
                                temp.Add("Registration Details");

                                temp.Add("Result::".PadRight(lineLength- receipt.TokenRegistrationResult.Length) + receipt.TokenRegistrationResult + Environment.NewLine);
                                temp.Add("Token ID::".PadRight(lineLength - receipt.TokenID.Length) + receipt.TokenID + Environment.NewLine);
                                
                                line = string.Empty;
                                temp.Add(line.PadLeft(lineLength, '-') + Environment.NewLine);
                                temp.Add(string.Empty + Environment.NewLine); // first empty line
                            }
                            #endregion
                            #region Authorisation Details
                            temp.Add("Authcode:".PadRight(lineLength - receipt.AuthCode.Length) + receipt.AuthCode + Environment.NewLine);
                            temp.Add("Ref:".PadRight(lineLength - receipt.Reference.Length) + receipt.Reference + Environment.NewLine);
                            temp.Add("AID:".PadRight(lineLength - receipt.AID.Length) + receipt.AID + Environment.NewLine);
                            temp.Add("App Seq:".PadRight(lineLength - receipt.AppSeq.Length) + receipt.AppSeq + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            line = string.Empty;
                            temp.Add(line.PadLeft(lineLength, '-') + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(receipt.Footer.PadLeft((lineLength - receipt.Footer.Length) / 2 + receipt.Footer.Length) + Environment.NewLine);
                            temp.Add(string.Empty + Environment.NewLine); // first empty line
                            temp.Add(string.Empty + Environment.NewLine); // first empty line 
                            #endregion
                            // Each line is encoded as ASCII and the byte arrays are joined, so
                            // characters outside ASCII print as '?'.
                            return (temp.SelectMany(s => Encoding.ASCII.GetBytes(s))).ToArray();
                        }
                        // Without a voucher the UX path has nothing to print and returns null.
                        return null;
                    case DeviceTypes.Vx820:
                        int timeout = 0;
                        try
                        {
                            // Waits up to ten 100 ms sleeps, about one second, for the receipt
                            // file to exist. Reaching ten counts as a missing file.
                            while (!File.Exists(ReceiptPath) && timeout < 10)
                            {
                                System.Threading.Thread.Sleep(100);
                                timeout++;
                            }
                            if (timeout < 10)
                            {
                                //now test the LastWriteTime to ensure the PaymentNET task is completed writing the file
                                var newWriteTime = File.GetLastWriteTime(ReceiptPath);
                                timeout = 0;
                                // A receipt counts as new only when its last-write time differs
                                // from the one stored at construction or at the previous print,
                                // and another second of polling is allowed for this. If no file
                                // existed at construction the stored time is DateTime's default,
                                // so the first file found counts as new at once.
                                while (DateTime.Compare(oldReceiptTime, newWriteTime) == 0 && timeout < 10)
                                {
                                    System.Threading.Thread.Sleep(100);
                                    timeout++;
                                    newWriteTime = File.GetLastWriteTime(ReceiptPath);
                                }
                                if (timeout < 10)
                                {
                                    // The new time is stored before the read, so the next receipt
                                    // is picked up only after the file is written again.
                                    oldReceiptTime = newWriteTime;
                                    return File.ReadAllBytes(ReceiptPath);
                                }
                                else
                                {
                                    log.Warn("Unable to read receipt file : " + ReceiptPath);
                                    return null;
                                }
                            }
                            else
                            {
                                log.Warn("Receipt File doesnt exist : " + ReceiptPath);
                                return null;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex.Message);
                            return null;
                        }
                    case DeviceTypes.NotSelected:
                        log.Warn("No device selected");
                        return null;
                    default:
                        log.Warn("Invalid device selected");
                        return null;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Prints the receipt
        /// </summary>
        /// <param name="receiptData">The bytes of the customer receipt we are printing</param>
        /// <returns>Status of the output</returns>
        private bool PrintReceipt(byte[] receiptData)
        {
            // Prints the bytes as monospace text on the stored printer through a
            // StandardPrintController, which shows no progress dialog. It returns false for null
            // data, for printer settings that are not valid, or on InvalidPrinterException. Other
            // exceptions reach the caller, and each caller in this class wraps the call.
            if (receiptData != null)
            {
                // The copy is five bytes longer and pre-filled with 10, the line feed, so five
                // blank lines follow the receipt: 100 receipt bytes become 105, and the last five
                // are line feeds.
                byte[] printingReceiptContent = new byte[receiptData.Length + 5];
                for (uint i = 0; i < printingReceiptContent.Length; i++)
                    printingReceiptContent[i] = 10;
                receiptData.CopyTo(printingReceiptContent, 0);

                StreamReader streamToPrint = null;
                // The reader is kept in _streamToPrint because PrintDocument_PrintPage reads from
                // it. Print runs the page handler before it returns, so the reader is disposed in
                // finally only after printing.
                _streamToPrint = streamToPrint = new StreamReader(new MemoryStream(printingReceiptContent));
                try
                {
                    PrintController printerController = new StandardPrintController();
                    _printFont = new Font(FontFamily.GenericMonospace, 10);
                    var document = new PrintDocument
                    {
                        PrintController = printerController,
                        PrinterSettings =
                        {
                            PrinterName = PrinterName
                        }
                    };
                    // IsValid is false when PrinterName does not name a usable printer; the method
                    // then returns false without printing.
                    if (!document.PrinterSettings.IsValid)
                    {
                        log.Warn("Unable to print out receipt. Printer is out of paper or offline.");
                        return false;
                    }

                    // Each call creates a new PrintDocument, so the handler is attached once per
                    // print.
                    document.PrintPage += PrintDocument_PrintPage;

                    // Margins are in hundredths of an inch; the page handler divides them again,
                    // by 4 and by 6.
                    document.DefaultPageSettings.Margins.Left = 80;
                    document.DefaultPageSettings.Margins.Top = 30;

                    document.Print();

                    return true;
                }
                catch (InvalidPrinterException)
                {
                    return false;
                }
                finally
                {
                    if (streamToPrint != null)
                        streamToPrint.Dispose();
                }
            }
            return false;
        }

        private void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Draws each line of _streamToPrint one font height below the one before, starting at
            // a quarter of the left margin and a sixth of the top margin. With the 80 and 30
            // margins set in PrintReceipt, text starts at about 20 and 5 hundredths of an inch.
            // HasMorePages stays false, so all lines are drawn on a single page.
            float yPos;
            int count = 0;

            if (e == null)
                return;

            var leftMargin = e.MarginBounds.Left / 4.0f;
            var topMargin = e.MarginBounds.Top / 6.0f;
            string oneLineOfText = null;
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            while ((oneLineOfText = _streamToPrint.ReadLine()) != null)
            {
                // yPos grows by the font's line height on this Graphics, so the third line (count
                // 2) sits two line heights below the top position.
                yPos = topMargin + (count * _printFont.GetHeight(e.Graphics));
                e.Graphics.DrawString(oneLineOfText, _printFont, Brushes.Black, leftMargin, yPos, new StringFormat());
                count++;
            }

            var centerPage = e.MarginBounds.Width / 2;

        }

        /// <summary>
        /// Detects if the socket is still connected for both main buffers
        /// </summary>
        /// <param name="s">The Socket we want to check</param>
        /// <returns>true - Connected, false - no longer connected</returns>
        bool IsSocketConnected(Socket s)
        {
            // Poll with SelectRead waits up to 1000 microseconds and is true when data is readable
            // or the connection has closed. True with nothing Available means the peer has closed,
            // so the socket counts as disconnected, as it does when Connected is false. A null
            // socket counts as disconnected.
            if (s == null)
                return false;
            return !((s.Poll(1000, SelectMode.SelectRead) && (s.Available == 0)) || !s.Connected);
        }

        // connect.
        private void CreateClientSocket(string IpAddress, int port)
        {
            // Prepares clientState with a new, unconnected TCP socket that allows address reuse.
            clientState = new StateObject();
            clientState.workSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            clientState.workSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }


        public void Connect(TRecord txnRecord)
        {
            try
            {
                // Opens a fresh transaction connection for a record. It builds the command text
                // now, stores the record as currentRecord so it can be resent after a login, and
                // leaves the send to ConnectCallback. The earlier clientSock reference is replaced
                // without being closed here. Failures while starting raise GeneralError.
                clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                clientSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                var state = new StateObject();
                state.workSocket = clientSock;
                // The command is built from the shared CurrentDevice at this moment, so a device
                // change after this line does not alter it.
                state.cmd = BuildTxnCmd(txnRecord);
                state.txnRecord = txnRecord;
                this.currentRecord = txnRecord;
                clientSock.BeginConnect(remoteCmdEP, new AsyncCallback(ConnectCallback), state);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.GeneralError,
                    StatusDescription = e.Message
                });
            }
        }

        public void Connect(string cmd)
        {
            try
            {
                // Works like the record overload for a ready-made command, but leaves
                // currentRecord untouched and reports start failures as TxnSocketError.
                clientSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                clientSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                var state = new StateObject();
                state.workSocket = clientSock;
                state.cmd = cmd;

                clientSock.BeginConnect(remoteCmdEP, new AsyncCallback(ConnectCallback), state);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            // Runs when a transaction connect finishes. It reports the endpoint and posts the
            // first read before sending, so the reply cannot arrive unread. It then marks a
            // transaction as in progress and sends the command stored in the state. A failed
            // connect raises TxnSocketError and leaves txnInProgress unchanged.
            try
            {
                // Retrieve the socket from the state object.
                StateObject state = (StateObject)ar.AsyncState;

                // Complete the connection.
                state.workSocket.EndConnect(ar);
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketConnected,
                    StatusDescription = "Txn Socket Connected - " + state.workSocket.RemoteEndPoint.ToString()
                });
                // Begin receiving the data from the remote device.
                Receive(state);
                // Set only after the connection succeeds; DisconnectCallback clears it once the
                // server closes the connection.
                txnInProgress = true;
                Send(state, state.cmd);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void Send(StateObject state, string data)
        {
            // Sends the data plus Environment.NewLine as ASCII on the state's socket,
            // asynchronously. If the poll-based check fails, it raises TxnSocketError with "Socket
            // Not Open for Sending", also when the state belongs to the status socket.
            try
            {
                if (IsSocketConnected(state.workSocket))
                {
                    // Commands that already end in CR LF, such as those from BuildTxnCmd and
                    // BuildLoginCmd, go out with a second line ending.
                    byte[] byteData = Encoding.ASCII.GetBytes(data + Environment.NewLine);
                    state.workSocket.BeginSend(byteData,
                    0, byteData.Length, 0, new AsyncCallback(SendCallback), state);
                }
                else
                {
                    MessageReceived?.Invoke(new StatusMessageArgs
                    {
                        StatusCode = StatusCodes.TxnSocketError,
                        StatusDescription = "Socket Not Open for Sending"
                    });
                }
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            // Completes the asynchronous send and logs how many bytes went out; errors become
            // TxnSocketError events.
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                int bytesSent = state.workSocket.EndSend(ar);
                log.DebugFormat("Sent {0} bytes to server.", bytesSent);
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void Receive(StateObject state)
        {
            // Posts the first read on a transaction socket; ReceiveCallback posts the ones after
            // it. A failure to post is written only to the console, and no event is raised.
            try
            {
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            // Reads transaction replies one CR LF line at a time. Each line goes through
            // BuildTxnResponse, its result code picks an event, and final outcomes clear
            // currentRecord. When the server closes the connection (a zero-byte read), or any step
            // throws, the socket is shut down and disconnected, which ends the transaction through
            // DisconnectCallback.
            StateObject state = (StateObject)ar.AsyncState;
            try
            {
                var bytesRead = state.workSocket.EndReceive(ar);
                if (bytesRead > 0)
                {
                    // Decoded with Encoding.Default, whereas the status socket uses ASCII.
                    state.sb.Append(Encoding.Default.GetString(state.buffer, 0, bytesRead));
                    while (state.sb.ToString().Contains("\r\n"))
                    {
                        string pending = state.sb.ToString();
                        // For "6,0,...\r\n5,1", lineEnd falls just after the CR LF, and only the
                        // first line stays in state.sb while it is handled. The rest, "5,1", is
                        // put back afterwards.
                        int lineEnd = pending.IndexOf("\r\n") + 2;
                        state.sb.Clear().Append(pending, 0, lineEnd);
                        if (state.sb.ToString().Replace("\r\n", "").Length > 1)//ignore blank messages caused by console screen message blanking
                        {
                            // The line is parsed with its CR LF, so the ending stays on the last
                            // field. The Contains tests below still match text that ends that way.
                            TRecordResponse txnStatus = Ocius.BuildTxnResponse(state.sb.ToString());
                            log.Debug("TxnStatus - " + state.sb.ToString());
                            switch (txnStatus.Result)
                            {
                                case TxnResponseCodes.PedUserAlreadyLoggedIn:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.PedUserAlreadyLoggedIn,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Ped User Already Logged In"
                                    });
                                    break;
                                case TxnResponseCodes.PedUserNotLoggedIn:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.PedUserNotLoggedIn,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Ped User Not Logged In"
                                    });
                                    // Login goes ahead here only when a record is pending, because
                                    // this connection is still open; otherwise it raises a "Txn in
                                    // progress" error. After a successful login, the "Login
                                    // Successful" reply resends the pending record.
                                    if (UnattendedMode == true)
                                    { Login(true, PedUserID, PedUserPIN); }
                                    break;
                                case TxnResponseCodes.ReprintReportFailed:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.RePrintFailed,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Receipt Reprint Failed"
                                    });
                                    break;
                                case TxnResponseCodes.CardSchemeNotRecognised:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.CardSchemeNotRecognised,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Card Scheme Not Recognised"
                                    });
                                    break;
                                case TxnResponseCodes.EFTNotConfigured:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.EFTNotConfigured,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "EFT Not Configured"
                                    });
                                    break;
                                case TxnResponseCodes.UnspecifiedError2:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.ServiceNotAllowed,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Service Not Allowed"
                                    });
                                    break;
                                case TxnResponseCodes.CancelledTxn:
                                    // Cancellation is reported only on the final line, when
                                    // TerminateLoop is "1"; the verification field's text becomes
                                    // the prompt.
                                    if (txnStatus.TerminateLoop == "1")
                                    {
                                        currentRecord = null;
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.TransactionCancelled,
                                            ScreenMessage = txnStatus.CustomerVerificationMethod,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Transaction Cancelled"
                                        });
                                    }
                                    break;
                                case TxnResponseCodes.TimeoutWaitingForCard:
                                    MessageReceived?.Invoke(new StatusMessageArgs
                                    {
                                        StatusCode = StatusCodes.TimeoutWaitingForCard,
                                        Parameters = state.sb.ToString(),
                                        StatusDescription = "Timeout Waiting For Card"
                                    });
                                    break;
                                case TxnResponseCodes.Completed:
                                    // A Completed reply is identified by the text in
                                    // CustomerVerificationMethod, tested in this order, and the
                                    // first match wins. The order is logout, login, anything
                                    // containing "complete", offline upload success, offline
                                    // upload failure, no offline transactions and receipt
                                    // reprinted; otherwise a final line is a successful payment. A
                                    // null field, as a parse failure leaves it, throws here.
                                    if (txnStatus.CustomerVerificationMethod.Contains("Logout Successful"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.LogoutSuccess,
                                            StatusDescription = "Logout Success"
                                        });
                                    }
                                    else if (txnStatus.CustomerVerificationMethod.Contains("Login Successful"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.LoginSuccess,
                                            StatusDescription = "Login Success"
                                        });
                                        // After a successful login, the pending record is resent
                                        // through SendTxnRecord after 250 ms, which opens another
                                        // transaction connection and stores a new currentRecord.
                                        if (currentRecord != null)
                                        {
                                            Thread.Sleep(250);
                                            SendTxnRecord(currentRecord.TxnValue, currentRecord.TxnReference, currentRecord.AccoundID, currentRecord.transType);
                                        }
                                    }
                                    else if (txnStatus.TerminateLoop == "1" && txnStatus.CustomerVerificationMethod.ToLower().Contains("complete"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.ReprintSuccess,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Receipt Reprint Succesfull"
                                        });
                                    }
                                    else if (txnStatus.TerminateLoop == "1" && txnStatus.CustomerVerificationMethod.ToLower().Contains("offline upload succesfull"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.OfflineUploadSuccess,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Offline Txn Upload Success"
                                        });
                                    }
                                    else if (txnStatus.TerminateLoop == "1" && txnStatus.CustomerVerificationMethod.ToLower().Contains("offline upload failed"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.OfflineUploadFailed,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Offline Txn Upload Failed"
                                        });
                                    }
                                    else if (txnStatus.TerminateLoop == "1" && txnStatus.CustomerVerificationMethod.ToLower().Contains("no offline txns"))
                                    {
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.NoOfflineTxns,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "No Offline Txns"
                                        });
                                    }
                                    else if (txnStatus.TerminateLoop == "1" && txnStatus.CustomerVerificationMethod.ToLower().Contains("receipt reprinted"))
                                    {
                                        try
                                        {
                                            // The receipt is read with
                                            // BuildReceiptData(CurrentDevice) and no voucher,
                                            // which uses the Vx820 file path. ReprintSuccess is
                                            // raised after either printer branch, and is skipped
                                            // only when an exception occurs.
                                            int printerStatus = CheckPrinterStatus();
                                            if (printerStatus == (int)PrinterStatus.Ready)
                                            {
                                                //print receipt
                                                if (!PrintReceipt(this.BuildReceiptData(CurrentDevice)))
                                                    MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = "Error with the receipt data" });
                                            }
                                            else
                                            {
                                                //event the printer error
                                                string printerError = string.Empty;
                                                switch (printerStatus)
                                                {
                                                    case (int)PrinterStatus.Offline:
                                                        printerError = "Printer is offline";
                                                        break;
                                                    case (int)PrinterStatus.DoorOpen:
                                                        printerError = "Printer door is open";
                                                        break;
                                                    case (int)PrinterStatus.InError:
                                                        printerError = "Printer is in error";
                                                        break;
                                                    case (int)PrinterStatus.Jammed:
                                                        printerError = "Printer is jammed";
                                                        break;
                                                    case (int)PrinterStatus.NotAvailable:
                                                        printerError = "Printer is not available";
                                                        break;
                                                    case (int)PrinterStatus.OutOfPaper:
                                                        printerError = "Printer is out of paper";
                                                        break;
                                                    default:
                                                        printerError = "Unknown Printer Error";
                                                        break;
                                                }
                                                MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = printerError });
                                            }
                                            MessageReceived?.Invoke(new StatusMessageArgs
                                            {
                                                StatusCode = StatusCodes.ReprintSuccess,
                                                StatusDescription = "Receipt Reprinted Successfully"
                                            });
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageReceived?.Invoke(new StatusMessageArgs { StatusCode = StatusCodes.PrinterError, StatusDescription = ex.Message });
                                        }
                                    }
                                    else
                                    {
                                        // Any other Completed text on a final line counts as a
                                        // successful payment. A Completed line whose TerminateLoop
                                        // is not "1" raises nothing.
                                        if (txnStatus.TerminateLoop == "1")
                                        {
                                            authorised = false;
                                            currentRecord = null;
                                            MessageReceived?.Invoke(new StatusMessageArgs
                                            {
                                                StatusCode = StatusCodes.SuccesfullPayment,
                                                Parameters = state.sb.ToString(),
                                                StatusDescription = "Succesfull Payment"
                                            });
                                        }
                                    }
                                    break;
                                case TxnResponseCodes.Declined:
                                    if (txnStatus.TerminateLoop == "1")
                                    {
                                        currentRecord = null;
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.UnsuccesfullPayment,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Unsuccesfull Payment"
                                        });
                                    }
                                    break;
                                case TxnResponseCodes.Authorised:
                                    // An Authorised line that is not final only sets the
                                    // authorised flag and clears currentRecord; no event is raised
                                    // for it.
                                    if (txnStatus.TerminateLoop == "0")
                                    {
                                        currentRecord = null;
                                        authorised = true;
                                    }
                                    break;
                                case TxnResponseCodes.Rejected:
                                    if (txnStatus.TerminateLoop == "1")
                                    {
                                        currentRecord = null;
                                        MessageReceived?.Invoke(new StatusMessageArgs
                                        {
                                            StatusCode = StatusCodes.UnsuccesfullPayment,
                                            Parameters = state.sb.ToString(),
                                            StatusDescription = "Unsuccesfull Payment"
                                        });
                                    }
                                    break;

                                default:
                                    break;
                            }
                        }
                        // The buffer is cleared only after a complete reply has been handled.
                        // Text after the line end is kept for the next reply.
                        state.sb.Clear();
                        state.sb.Append(pending, lineEnd, pending.Length - lineEnd);
                    }
                    // Get the rest of the data.
                    state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                         new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    // Signal that all bytes have been received.
                    state.workSocket.Shutdown(SocketShutdown.Both);
                    // A zero-byte read means the server has closed its side. No further read is
                    // posted, and the disconnect, with reuse allowed, completes in
                    // DisconnectCallback, which clears txnInProgress.
                    state.workSocket.BeginDisconnect(true,
                         new AsyncCallback(DisconnectCallback), state);
                }
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.GeneralError,
                    StatusDescription = e.Message
                });
                // Any parse or handler exception also ends the transaction connection, so
                // txnInProgress is cleared through DisconnectCallback, or directly when the
                // socket can no longer be shut down.
                try
                {
                    state.workSocket.Shutdown(SocketShutdown.Both);
                    state.workSocket.BeginDisconnect(true,
                        new AsyncCallback(DisconnectCallback), state);
                }
                catch (Exception)
                {
                    txnInProgress = false;
                }
            }
        }

        private void DisconnectCallback(IAsyncResult ar)
        {
            // Clears txnInProgress before EndDisconnect, so the flag is cleared even when
            // completing the disconnect throws. It then reports the disconnection with the remote
            // endpoint.
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                txnInProgress = false;
                state.workSocket.EndDisconnect(ar);
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketDisconnected,
                    StatusDescription = "Txn Socket Disconnected - " + state.workSocket.RemoteEndPoint.ToString()
                });
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.TxnSocketError,
                    StatusDescription = e.Message
                });
            }
        }

        private void DisconnectStatusSockCallback(IAsyncResult ar)
        {
            // Completes a status socket disconnect started with BeginDisconnect and reports
            // StatusSocketDisconnected, or StatusSocketError if completing it throws.
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                state.workSocket.EndDisconnect(ar);
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.StatusSocketDisconnected,
                    StatusDescription = "Status Socket Disconnected - " + state.workSocket.RemoteEndPoint.ToString()
                });
            }
            catch (Exception e)
            {
                MessageReceived?.Invoke(new StatusMessageArgs
                {
                    StatusCode = StatusCodes.StatusSocketError,
                    StatusDescription = e.Message
                });
            }
        }
    }
}
