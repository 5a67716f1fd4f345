namespace Torrador.Win.DeviceHandling.Devices
{
    /// <summary>
    /// Signature for the device driver interface that will be implemented by devices which 'support payments'
    /// </summary>
    public interface ISupportsPayment
    {
        /// <summary>
        /// Requests are asynchronous; each result comes back through these events rather than a
        /// return value.
        /// </summary>
        event PaymentProcessedHandler OnPaymentProcessed;
        event PaymentRefusedHandler OnPaymentRefused;
        event PaymentErrorHandler OnPaymentError;
        event PaymentCancelledHandler OnPaymentCancelled;

        event TokenGeneratedHandler OnTokenGenerated;
        event TokenGeneratedPartiallyHandler OnTokenGeneratedPartially;
        event TokenRefusedHandler OnTokenRefused;

        event PaymentVoidProcessedHandler OnPaymentVoidProcessed;

        event PaymentProgressHandler OnPaymentProgress;

        event CustomCommandCallBackHandler OnCustomCommandCallBack;

        /// <summary>
        /// Short form that leaves all the extra payment flags unset.
        /// </summary>
        void RequestPayment(string merchantAccountNumber, string merchantReference,
                            decimal amount, decimal cashbackAmount, bool refund);

        /// <summary>
        /// Amounts are decimal; refund reverses the direction of the payment, and cardType limits
        /// which cards are accepted.
        /// </summary>
        void RequestPayment(string merchantAccountNumber, string merchantReference,
                            decimal amount, decimal cashbackAmount, bool refund, bool offline, bool forceOnline, bool cardholderNotPresent,
                            bool authoriseOnly, bool continuousAuthority, bool recoveredTransaction, bool allowZeroValuePreAuth, bool unattendedDevice, //unattended device is the new name for accountOnFile
                            bool electronicCommerce, bool cnpBetting, string accountId, PinpadCardType cardType);

        /// <summary>
        /// Cancels the payment in progress; the outcome is reported by OnPaymentCancelled.
        /// </summary>
        void CancelPayment();

        void Login(string userId, string password, string options);
        void Logout();

        /// <summary>
        /// Tokenises a card without taking a payment; the result arrives through the token events.
        /// </summary>
        void RequestToken(string merchantAccountNumber, string merchantReference, string accountId, bool customerNotPresent);

        /// <summary>
        /// The void needs the order id and transaction number of the original payment; the result
        /// arrives through OnPaymentVoidProcessed.
        /// </summary>
        void RequestPaymentVoid(string orderId, string transactionNumber, decimal amount, bool cardholderNotPresent);

        /// <summary>
        /// The command text goes to the payment device; its answer arrives through
        /// OnCustomCommandCallBack.
        /// </summary>
        void RequestCustomCommand(string command);
    }

    /// <summary>
    /// Contains result codes that can be returned in a PaymentProcessedEvent to indicate the result of the requested transaction
    /// </summary>
    /// <remarks>
    /// The result codes are divided into ranges as follows:
    /// 
    /// 0 and +ve responses - process (online/offline) has been completed
    /// -ve custom driver responses - transaction could not be completed at this stage, but can be retried (Ociusx_USB.dll)
    /// -ve driver responses
    /// 50-99 and 250-299 - internal EPOS validation responses, will prevent transaction from being completed (eg. bad request)
    /// 100+ - EPOS deciding to void the transaction as the payment terminal ++cant do it previously - transaction not completed/failed/declined
    /// 
    /// </remarks>
    public enum OciusTransactionResult
    {
        /// <summary>
        /// Transaction has been accepted by the PIN Pad and has been committed to the current store (and will be included in the totals and submission during the next PIN Pad End Of Day process).
        /// </summary>
        Completed = 0,
        /// <summary>
        /// Declined is a positive code, so it falls in the completed range even though the payment
        /// was not approved.
        /// </summary>
        Declined = 7,
        // General error codes that are unrelated to the communication with the Pin Pad
        // These values (between -100 and -29) have been copied from the Pin Pad Integration Guide 
        UnspecifiedError = -1,             // Currently only returned if the Pin Pad returns an unknown Result
        /// <summary>
        /// Negative codes are driver or terminal errors; code relying on the sign to tell them from
        /// completion must keep them below zero.
        /// </summary>
        InvalidTransactionType = -2,
        InvalidCard = -3,
        CardSchemeNotRecognised = -4,
        CardSchemeNotAccepted = -5,
        InvalidCardNumberLcd = -6,
        InvalidCardNumberLength = -7,
        InvalidCardNumberPcd = -8,
        ExpiredCard = -9,
        CardNotYetValid = -10,
        InvalidCardServiceCode = -11,
        FileOrXmlMissingOrWrongFormat = -12,
        FilePermanentlyLocked = -13,
        OutOfMemory = -14,
        // Account day has to be closed
        AccountNumberDoesNotExist = -15,
        /// <summary>
        /// The ceiling-limit codes concern the amount or cashback requested.
        /// </summary>
        ValueExceedsCeilingLimit = -16,
        CashbackExceedsCeilingLimit = -17,
        TransactionCurrencyIsInvalid = -18,
        LayAwaysNotAllowed = -19,
        LayAwayAlreadyStored = -20,
        EftSystemNotConfigured = -21,
        InternalErrorBufferTooSmall = -22,
        UnknownCommsDeviceType = -23,
        ConfigurationFileIsInvalid = -24,
        NoValidAccounts = -25,
        InvalidChannel = -26,
        SystemErrorModuleNotLoaded = -27,       // Currently only used if attempting to call a Pin Pad function when the library is not open
        GeneralTransactionError = -28,
        TransactionStoreUnavailable = -29,
        UnspecifiedError1 = -30,                // Currently only returned when the communication to the Pin Pad fails when sending a request
        UnspecifiedError2 = -31,                // Currently only returned if there is a timeout when waiting for a transaction result from the Pin Pad
        LibraryNotOpen = -32,                   // Currently not used
        TextError = -33,                        // Currently not used
        ModifierFieldInvalidOrMissing = -34,
        InvalidCardTrack1 = -35,
        InvalidCardTrack3 = -36,
        InvalidOrMissingExpiryDate = -37,
        InvalidOrMissingIssueNumber = -38,
        InvalidOrMissingStartDate = -39,
        PurchaseOrRefundValueBadOrMissing = -40,
        CashbackValueBadOrMissing = -41,
        AuthCodeBadorMissing = -42,
        ChequeAccountNumberBadOrMissing = -43,
        InvalidChequeSortCode = -44,
        InvalidOrMissingChequeNumber = -45,
        InvalidOrMissingChequeType = -46,
        InvalidEftSerialNumber = -47,
        UnexpectedCpcData = -48,
        TransactionAlreadyConfirmedOrRejected = -49,
        CopyProtectionFailure = -50,
        PostConfirmReversalNotAllowed = -51,
        TransactionDataInconsistentWithStore = -52,
        TransactionAlreadyVoid = -53,
        CardOnHotList = -54,
        AttemptToConfirmADeclinedTransaction = -55,
        EftErrBadCV2 = -56,
        EftErrBadAVS = -57,
        InvalidMerchantDetails = -58,
        InvalidMobileNumberFormat = -59,
        InvalidOrMissingBankAccountNumber = -60,
        /// <summary>
        /// The numbering jumps from -60 to -64; -61 to -63 are not defined here.
        /// </summary>
        UnexpectedOrInvalidAuthorisationResponse = -64,
        InvalidVoucherTargetType = -65,
        InvalidRefundPin = -66,
        ReportNotSupported = -67,
        ReportFailed = -68,
        GratuityValueExceeded = -69,
        InvalidCaptureNotSupported = -70,
        CashbackNotAllowedByCard = -71,
        CashAdvanceNotAllowedByCard = -72,
        MaxRefundValueExceeded = -73,
        BillAlreadyComplete = -74,
        NoEtuAccounts = -75,
        CardIsOnlineOnly = -76,
        CancelFailedInPayment = -77,
        LoginFailed = -78,
        ConfirmationStatusUnknown = -79,
        BillReferenceAlreadyExists = -80,
        PrintReportFailed = -81,
        NetworkError = -82,
        InvalidRecord = -83,
        PedUserAlreadyLoggedIn = -84,
        PedUserNotLoggedIn = -85,
        SubmissionOfOfflineTransactionsFailed = -86,
        ProblemInNetwork = -87,
        VoiceReferralTimeout = -88,
        InvalidAccountID = -89,
        ServiceNotAllowed = -90,
        CardNotAccepted = -91,
        UnknownCard = -92,
        NotInRange = -93,
        ApplicationBlocked = -94,
        CardBlocked = -95,
        CardError = -96,
        AuthorisationError = -97,
        UnknownClient = -98,
        TransactionOrBillCancelled = -99,
        PinBypassFailed = -100,

        // Validation failures - these values (between 50 and 99) have been copied from the Pin Pad Integration Guide 
        // Basic XML format problems
        InvalidRequestFormatError = 50,
        /// <summary>
        /// 50 to 99 are request validation failures, so the transaction never started.
        /// </summary>
        InvalidRequestMissingMandatoryData = 51,
        InvalidRequestUnsupportedType = 52,
        InvalidRequestUnsupportedversion = 53,
        // Payment request doesn't contain valid values
        InvalidRequestInvalidData = 54,
        // Pin pad is busy with another transaction
        TerminalBusy = 55,
        InvalidRequestOther = 99,


        // POS responses to failures, transaction not carried out (ie. didn't give value to the customer) values (between 100 and 199) have been copied from the Pin Pad Integration Guide 
        // POS decided not to start the transaction (e.g. balance too low)
        TransactionNotAcceptedDueToTerminalConditions = 100,
        // POS determined that connection to acquirer was offline.
        // Transaction was not approved.
        // Resubmitted request may complete.
        TransactionNotCompletedDueToCommunicationFailures = 101,
        // POS cancelled/ended the transaction for other reason
        TransactionNotCompletedDueToOtherReasons = 102,
        // POS cancelled/ended or timed out the request .
        // The result depends on which stage the request had reached.
        // Customer may have been given something so POS should check logs.
        TransactionFunctionCancelledOrTimed = 103,


        // Terminal and acquirer responses (between 200 and 299) have been copied from the Pin Pad Integration Guide 
        // Online declined
        TransactionOnlineDeclined = 201,
        // Voice Authorisation timeout (will be automatically declined)
        TransactionOfflineDeclined = 202,
        // Transaction reversed by card removal
        TransactionReversedDueToPrematureCardRemoval = 204,
        // External message authentication code failure
        TransactionReversedDueToMACfailure = 205,
        // Not allowed e.g. credit card cashback in excess of limit
        TransactionNotCompletedDueToExceedingAllowedLimit = 210,
        // POS response errors (between 250 and 299) have been copied from the Pin Pad Integration Guide 
        // General purpose error code for POS confirmations of various operations fail
        RequestRejectedNoMatchingRecord = 250,
        // A PIN pad could not perform an operation as the POS did not provide additional input in the response field of the request (e.g. a card hotlist check has failed and the card needs to be retained).
        //
        // In order to complete operation a confirmation transaction must be sent, with <ADDITIONALEPOSINPUTTYPE> field set to a non-zero value.
        RequiredAdditionalInputWasNotProvided = 251,
        // A PIN pad could not use information provided by the POS in <ADDITIONALEPOSINPUTTYPE> and <ADDITIONALEPOSINPUTDATA> fields as they are invalid (e.g. the <ADDITIONALEPOSINPUTTYPE> value was outside the range of values acceptable to a PIN pad).
        // 
        // In order to continue with the transaction a confirmation request should be sent (without <ADDITIONALEPOSINPUT...> fields.
        RequiredAdditionalEPOSInputWasProvidedButInvalid = 252,




        /// <summary>
        /// Sits outside every documented range, so range checks will not catch it.
        /// </summary>
        AdditionalEPOSInputIsRequiredBefore = 999
    }

    /// <summary>
    /// Restricts which card kind the pin pad will accept.
    /// </summary>
    public enum PinpadCardType 
    {
        Any,
        Debit,
        Credit
    }

    /// <summary>
    /// NotSet is the default and is not sent, because it changes nothing.
    /// </summary>
    public enum RegisterAccountOnFileRequest
    {
        /// <summary>
        /// Not used actively as only need to pass states that change something
        /// </summary>
        NotSet,
        DoNotRegister,
        Register,
        RegisterOnly
    }

    /// <summary>
    /// NotPerformed comes back only when the request asked for registration.
    /// </summary>
    public enum RegisterAccountOnFileResult
    {
        /// <summary>
        /// This is for clients that don't support this property (or won't be if user doesn't ask for it)
        /// </summary>
        NotSet,
        /// <summary>
        /// Won't be returned if value in request is NotSet
        /// </summary>
        NotPerformed,
        /// <summary>
        /// Performed and ok
        /// </summary>
        Success,
        /// <summary>
        /// Performed and failed (request should be cancelled)
        /// </summary>
        Failed
    }
}
