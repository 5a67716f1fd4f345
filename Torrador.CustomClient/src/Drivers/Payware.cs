/*
 * Declares the event callbacks raised around two socket connections, one for transactions and one
 * for status, and the enums for continue actions and terminal status. Socket events carry plain
 * EventArgs on connect or disconnect, and dedicated args on error or message. The terminal status
 * enum is a bit set, so one value can report several conditions at once; the transaction and batch
 * enums have implicit values starting at zero.
 */
using System;
using System.Xml.XPath;
using System.IO.Pipes;
using System.Management;
using Torrador.CustomClient.UI;
using System.Net.Sockets;
using System.ServiceProcess;

namespace Torrador.CustomClient.Drivers
{
    public delegate void OciusPaywareTxnSocketConnectedHandler(object sender, EventArgs e);
    public delegate void OciusPaywareTxnSocketDisconnectedHandler(object sender, EventArgs e);
    public delegate void OciusPaywareStatusSocketConnectedHandler(object sender, EventArgs e);
    public delegate void OciusPaywareTxnSocketErrorHandler(object sender, OciusPaywareTxnSocketErrorEventArgs e);
    public delegate void OciusPaywareStatusSocketErrorHandler(object sender, OciusPaywareStatusSocketErrorEventArgs e);
    /// <summary>
    /// Transaction and status message callbacks take the same OciusPaywareStatusMessageArgs, so a
    /// single handler method can subscribe to both.
    /// </summary>
    public delegate void OciusPaywareTxnMessageRecievedHandler(object sender, OciusPaywareStatusMessageArgs e);
    public delegate void OciusPaywareStatusMessageRecievedHandler(object sender, OciusPaywareStatusMessageArgs e);

    #region Enums
    /// <summary>
    /// Numbered 1 to 74 with gaps at 50, 51 and 69 to 72, so 0 has no member and is not a valid
    /// action.
    /// </summary>
    public enum OciusContinueActionIDs
    {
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
        NoFurtherPaymentRequired = 68,
        AcceptCustomerReceipt = 73,
        RejectCustomerReceipt = 74
    }

    /// <summary>
    /// Each member is one bit, from 1 up to 8388608, covering 24 bits. For example, a status of 96
    /// is 32 | 64, meaning TransactionInProgress together with TerminalWaitingForAdditionalInput,
    /// so tests must use &amp; or HasFlag rather than equality.
    /// </summary>
    [Flags()]
    public enum NoireAppStatusCode
    {
        /// <summary>
        /// Zero means no bit is set; HasFlag(None) is always true, so test for None with equality
        /// instead.
        /// </summary>
        None = 0,
        TerminalNotInitialized = 1,
        AutomaticDownloadPending = 2,
        UpgradeProcessFailed = 4,
        FailureDownloadingHost1Parameters = 8,
        FailureDownloadingHost2Parameters = 16,
        TransactionInProgress = 32,
        TerminalWaitingForAdditionalInput = 64,
        Byte0Bit7Res = 128,
        BusinessDayCloseFailed = 256,
        BusinessDayIsFull = 512,
        Byte1Bit2Res = 1024,
        Byte1Bit3Res = 2048,
        Byte1Bit4Res = 4096,
        Byte2Bit5Res = 8192,
        Byte2Bit6Res = 16384,
        Byte2Bit7Res = 32768,
        Byte3Bit0Res = 65536,
        Byte3Bit1Res = 131072,
        Byte3Bit2Res = 262144,
        Byte3Bit3Res = 524288,
        Byte3Bit4Res = 1048576,
        Byte3Bit5Res = 2097152,
        Byte3Bit6Res = 4194304,
        Byte3Bit7Res = 8388608
    }
    /// <summary>
    /// Implicit values 0 to 3 follow declaration order, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum NoireTransactionType
    {
        Purchase,
        Refund,
        CustomerNotPresentPurchase,
        CustomerNotPresentRefund
    }

    /// <summary>
    /// Balanced is 0, so an unset field or default value reads as Balanced rather than Unknown.
    /// </summary>
    public enum NoireBatchStatus
    {
        Balanced,
        UnBalanced,
        Unknown
    }
    #endregion


}
