/*
 * Defines the integer codes for cloud pinpad requests and responses: transaction kinds, validation
 * results, response kinds and transaction error codes. Every member carries an explicit value, so
 * numbers from a JSON response can be cast or deserialised straight to these enums, and reordering
 * members changes nothing. The error codes also carry readable Description texts.
 */
using Torrador.CustomClient.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
    #region Enums and Delegates
    public enum MonerisCloudTransactionType
    {
        /// <summary>
        /// Values 0 to 7 run without gaps; Pair is 0 and is therefore the value of an unset field.
        /// </summary>
        Pair = 0,

        Initialization = 1,

        Unpair = 2,

        BatteryStatus = 3,

        BatchClose = 4,

        Purchase = 5,

        PurchaseCorrection = 6,

        Refund = 7

    }

    public enum MonerisCloudResponseValidationCode
    {

        /// <summary>
        /// Success is 1 and failures occupy 900 to 908, so 0 and 2 to 899 have no member, and a
        /// zero-initialised field matches none.
        /// </summary>
        Success = 1,
        GlobalError = 900,
        InvalidMessageStructure = 901,
        InvalidRequestValue = 902,
        UnableToLocatePinpad = 903,
        PinpadInAnotherTransaction = 904,
        InvalidPostbackUrl = 905,
        PinpadConnectionTimedOut = 906,
        PinpadDisconnected = 907,
        PinpadNotConnected = 908
    }

    public enum MonerisCloudResponseType
    {
        InProgress = 0,
        Exception = 1,
        Error = 2,
        ValidationReceipt = 3,
        TransactionReceipt = 4

    }

    /// <summary>
    /// Members are not listed in numeric order (EmvNotSupported = 613 sits between 151 and 152);
    /// each Description attribute, read through reflection or TypeDescriptor, gives the text for
    /// display.
    /// </summary>
    public enum MonerisCloudResponseTransactionErrorCode
    {
        #region EMV

        [Description("Invalid transaction request parameter such as Amount.")]
        InvalidRequestParameter = 101,

        [Description("Invalid entry method.")]
        InvalidEntryMethod = 103,

        [Description("Bin table full.")]
        BinTableFull = 132,

        [Description("Bin range cannot be found.")]
        BinRangeNotFound = 139,

        [Description("Transaction not allowed.")]
        TransactionNotAllowed = 150,

        [Description("MSD Card Type not supported.")]
        MsdNotSupported = 151,

        [Description("EMV Card Type not supported.")]
        EmvNotSupported = 613,

        [Description("Refund Limit exceeded: Transaction not allowed.")]
        RefundLimitExceeded = 152,

        [Description("Transaction Not Allowed: Reinitialization required.")]
        ReinitializationRequired = 160,

        [Description("Bin range already added.")]
        BinRangeAlreadyAdded = 188,

        [Description("A card swiped at the ECR and included in the ECR request had a service code of either ‘2xx’ or ‘6xx’.")]
        EcrError = 190,

        [Description("Moneris Host error.")]
        MonerisHostError = 307,

        /// <summary>
        /// Codes 400 and 401 separate a cardholder timeout from an explicit cancel on the PINpad.
        /// </summary>
        [Description("The PINpad has timed out while waiting for the cardholder to respond to a displayed prompt.")]
        PinPadTimeout = 400,

        [Description("The CANCEL key was pressed in response to a cardholder prompt on the PINpad.")]
        PinPadCancel = 401,

        [Description("One or more master keys have been corrupted.")]
        MasterKeysCorrupted = 450,

        [Description("EMV card removed prior to completion of the transaction.")]
        EmvCardRemoved = 607,

        [Description("The transaction is declined by the EMV card prior to its being sent to the host.")]
        EmvDeclined = 608,

        [Description("Transaction Not Completed.")]
        TransactionNotCompleted = 616
        #endregion
    }



    #endregion
}
