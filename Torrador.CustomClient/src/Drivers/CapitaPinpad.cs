/*
 * Defines the two integer code sets used with the pinpad: progress and status codes reported while
 * a payment runs, and the result codes of a finished transaction. Both enums carry explicit
 * values, so integers received from the device or service can be cast straight to them; an integer
 * with no matching member still casts without error and simply has no name. Several names occur in
 * both enums with different numbers, so one enum must never be cast to the other.
 */
using Torrador.CustomClient.Drivers;
using System.ServiceModel;
using System.Web.Services;
using Torrador.CustomClient.CapitaPinpadServiceClient;
using System.Net.Sockets;
using System.Management;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Codes run from -1 to 1001 with many gaps (for instance 9, 26, 27 and 30 have no member), so
    /// a switch over these values needs a default branch.
    /// </summary>
    public enum StatusCodes
    {
        /// <summary>
        /// Unknown Error
        /// </summary>
        GeneralError = -1,

        /// <summary>
        /// Waiting for Gratuity Number
        /// </summary>
        WaitingForGratuity = 1,
        
        
        /// <summary>
        /// Gratuity Number Entered
        /// </summary>
        GratuityBeenEntered = 2,
        
        
        /// <summary>
        /// Waiting for a card to be swiped or to receive a RCM
        /// </summary>
        AwaitingCard = 3,

        /// <summary>
        /// Find Card:Please swipe a card on the Pinpad UA
        /// </summary>
        SwipeCard = 4,
        
        
        CardInserted = 5,

        /// <summary>
        /// Card has been removed
        /// </summary>
        CardRemoved = 6,

        /// <summary>
        /// Device has completed reading the card and determined how to carry out the
        ///     transaction
        /// </summary>
        CardProcessing = 7,

        /// <summary>
        /// Find Card: Please Change Card on the Pinpad UA
        /// </summary>
        ChangeCard = 8,

        KeyInCardDetailsEntry = 10,
        WaitingForCashback = 11,

        /// <summary>
        /// Please Enter PIN on Pinpad UA
        /// </summary>
        PinEntry = 12,

        /// <summary>
        /// Card processed and Risk analysis complete
        /// </summary>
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

        /// <summary>
        /// Numbering resumes at 28 after RemoveCard = 25; 26 and 27 are unused.
        /// </summary>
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


        /// <summary>
        /// Device ready for Payment Transaction
        /// </summary>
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
        CustomerReceiptRequired = 256,
        OutOfPaper = 257,
        /// <summary>
        /// CustomerReceipt jumps to 530, well above the preceding 257, so code that groups status
        /// codes by numeric range must allow for it.
        /// </summary>
        CustomerReceipt = 530,
        /// <summary>
        /// The 600 to 620 block covers login, payment outcome, socket, printing and offline upload
        /// results; TimeoutWaitingForCard, PedUserNotLoggedIn, PedUserAlreadyLoggedIn and
        /// EFTNotConfigured reuse names from TxnResponseCodes, but with positive values.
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
        /// <summary>
        /// The status and transaction sockets each have their own connected, disconnected and error
        /// codes: 609 to 611 and 612 to 614.
        /// </summary>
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
        /// <summary>
        /// Highest value, and the only one in the thousands.
        /// </summary>
        Disconnect = 1001
    }

    /// <summary>
    /// Negative values are failures, 0 is Completed and positive values are authorisation outcomes.
    /// For example, -135 is TimeoutWaitingForCard, whereas the same name in StatusCodes is 608, so
    /// converting between the enums must go by name, not by cast.
    /// </summary>
    public enum TxnResponseCodes
    {
        TimeoutWaitingForCard = -135,
        CancelledTxn = -99,
        PedUserNotLoggedIn = -85,
        PedUserAlreadyLoggedIn = -84,
        ReprintReportFailed = -81,
        /// <summary>
        /// Distinct from UnspecifiedError at -1; both must be handled wherever an unspecified
        /// failure is checked.
        /// </summary>
        UnspecifiedError2 = -31,
        EFTNotConfigured = -21,
        CashbackExceedsCeilingLimit = -17,
        ValueExcceedsCeilingLimit = -16,
        AccountNumberDoesntExist = -15,
        OutOfMemory = -14,
        FilePermenantlyLocked = -13,
        FileXMLMissing_orWrongFormat = -12,
        InvalidCardServiceCode = -11,
        CardNotYetValid = -10,
        ExpiredCard = -9,
        InvalidCardNumber_PCD = -8,
        InvalidCardNumberLength = -7,
        InvalidCardNumber_LCD = -6,
        CardSchemeNotAccepted = -5,
        CardSchemeNotRecognised = -4,
        InvalidTrack2 = -3,
        InvalidTxnType = -2,
        UnspecifiedError = -1,
        /// <summary>
        /// The only zero member, so default(TxnResponseCodes) and any unset field of this type read
        /// as Completed rather than as an error.
        /// </summary>
        Completed = 0,
        Referred = 2,
        Declined = 5,
        Authorised = 6,
        Rejected = 7,
        /// <summary>
        /// Positive codes skip 1, 3 and 4; those integers have no name.
        /// </summary>
        CommunicationFailure = 8

    }
}
