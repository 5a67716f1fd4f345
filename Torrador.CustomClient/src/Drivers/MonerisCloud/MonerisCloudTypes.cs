/*
 * Defines the JSON shapes exchanged with a payment cloud service, plus a lookup table that turns
 * numeric transaction response codes into text. An outgoing message is a MonerisCloudRequestRoot
 * carrying store, token, transaction type and terminal fields, plus one request body derived from
 * MonerisCloudRequestBase, such as a purchase or a pairing body. Incoming JSON maps onto either
 * the validation root or the transaction root, each holding an error string and a receipt.
 * MonerisCloudResult gathers the request, the response type, an error and whichever receipt
 * arrived, so a caller can pass one object around. The code table is rebuilt on every read rather
 * than kept as shared state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Torrador.CustomClient.Drivers.MonerisCloud
{
    /// <summary>
    /// Static holder for the code-to-text lookup with no fields of its own; each read hands back a
    /// fresh dictionary, so callers never share one instance.
    /// </summary>
    public static class MonerisCloudResponseTransactionResponseCode
    {
        /// <summary>
        /// Maps a numeric response code to its description: for example, 76 gives "Low funds" and
        /// 10 gives "Approved for partial amount". Codes are sparse, and 11 to 22, 114 and many
        /// others have no entry. Indexing with an unlisted code throws KeyNotFoundException, while
        /// TryGetValue returns false and lets a caller fall back to showing the raw number.
        /// </summary>
        public static Dictionary<Int32, String> ResponseCodeDescriptions
        {
            get
            {
                // A new dictionary is built on every access, so reading this inside a loop
                // allocates the whole table each time, and edits made to one returned instance
                // never reach later reads. Keys must stay distinct because the collection
                // initializer calls Add, and a repeated key would throw ArgumentException on every
                // read. Order does not matter for lookup (408 sits after 441). Entries 85 and 252
                // contain no-break spaces (U+00A0), so an ordinal comparison against the same text
                // typed with ordinary spaces will not match.
                return new Dictionary<Int32, String>()
            {
                { 0,"Approved" },
                { 1,"Approved (No Balances)/Advice Acknowledged – Financial Liability Accepted" },
                { 2,"Approved, country club" },
                { 3,"Approved, maybe more ID" },
                { 4,"Approved, pending ID (sign paper draft)" },
                { 5,"Approved, blind" },
                { 6,"Approved, VIP" },
                { 7,"Approved, administrative transaction" },
                { 8,"Approved, national NEG file hit OK" },
                { 9,"Approved, commercial" },
                { 10,"Approved for partial amount" },
                { 23,"Amex - credit approval" },
                { 24,"Amex 77 - credit approval" },
                { 25,"Amex - credit approval" },
                { 26,"Amex - credit approval" },
                { 27,"Credit card approval" },
                { 28,"VIP Credit Approved" },
                { 29,"Credit Response Acknowledgement" },
                { 50,"Do Not Honor (CANNOT PROCESS PLEASE RE-TRY)" },
                { 51,"Expired Card" },
                { 52,"PIN retries exceeded" },
                { 53,"No sharing (CANNOT PROCESS PLEASE RE-TRY)" },
                { 54,"No security module (CANNOT PROCESS PLEASE RE-TRY)" },
                { 55,"Invalid transaction" },
                { 56,"No Support/Transaction Not Permitted to Acquirer" },
                { 57,"Lost or stolen card" },
                { 58,"Invalid status" },
                { 59,"Deny (Keep Card) – Restricted Card" },
                { 60,"No Chequing/Savings account" },
                { 61,"No PBF (CARD IS NOT SET UP REFER TO BRANCH)" },
                { 62,"PBF update error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 63,"Invalid authorization type (CANNOT PROCESS PLEASE RE-TRY)" },
                { 64,"Bad Track 2 (CANNOT PROCESS PLEASE RE-TRY)" },
                { 65,"Adjustment not allowed (CANNOT PROCESS OVER STORE LIMIT)" },
                { 66,"Invalid credit card advance increment (CANNOT PROCESS PLEASE RE-TRY)" },
                { 67,"Invalid transaction date (CANNOT PROCESS PLEASE RE-TRY)" },
                { 68,"PTLF error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 69,"Bad Message Error/No CVM Results (CANNOT PROCESS PLEASE RE-TRY)" },
                { 70,"Invalid Issuer (INVALID CARD REFER TO BRANCH)" },
                { 71,"Invalid route authorization (INVALID CARD REFER TO BRANCH)" },
                { 72,"Card on National NEG file (CANNOT PROCESS PLEASE RE-TRY)" },
                { 73,"Invalid route service (destination) (INVALID CARD REFER TO BRANCH)" },
                { 74,"Unable to authorize (CANNOT PROCESS PLEASE RE-TRY)" },
                { 75,"Invalid PAN length (CANNOT PROCESS PLEASE RE-TRY)" },
                { 76,"Low funds" },
                { 77,"Pre-auth full ($ LIMIT EXCEEDED REFER TO BRANCH)" },
                { 78,"Duplicate transaction (CANNOT PROCESS PLEASE RE-TRY)" },
                { 79,"Maximum online refund reached ($ LIMIT EXCEEDED REFER TO BRANCH)" },
                { 80,"Maximum offline refund reached ($ LIMIT EXCEEDED REFER TO BRANCH)" },
                { 81,"Maximum credit per refund reached ($ LIMIT EXCEEDED REFER TO BRANCH)" },
                { 82,"Number of times used exceeded (USAGE EXCEEDED REFER TO BRANCH)" },
                { 83,"Maximum refund credit reached ($ LIMIT EXCEEDED REFER TO BRANCH)" },
                { 84,"Duplicate transaction - authorization number has already been corrected by host." },
                { 85,"Inquiry not allowed (NOT\u00A0APPROVED\u00A0NO POS ACCESS)" },
                { 86,"Over floor limit (CANNOT PROCESS PLEASE RE-TRY)" },
                { 87,"Maximum number of refund credit by retailer (CANNOT PROCESS OVER STORE LIMIT)" },
                { 88,"Place call (CANNOT PROCESS PLEASE RE-TRY)" },
                { 89,"CAF status inactive or closed (CARD USE LIMITED REFER TO BRANCH)" },
                { 90,"Referral file full (CANNOT PROCESS PLEASE RE-TRY)" },
                { 91,"NEG file problem (CANNOT PROCESS PLEASE RE-TRY)" },
                { 92,"Advance less than minimum (CANNOT PROCESS OVER STORE LIMIT)" },
                { 93,"Delinquent (CANNOT PROCESS PLEASE RE-TRY)" },
                { 94,"Over table limit (CANNOT PROCESS PLEASE RE-TRY)" },
                { 95,"Amount over maximum (CANNOT PROCESS PLEASE RE-TRY)" },
                { 96,"PIN required (PIN ERROR PLEASE RE-TRY)" },
                { 97,"Mod 10 check failure (CANNOT PROCESS PLEASE RE-TRY)" },
                { 98,"Force Post (CANNOT PROCESS PLEASE RE-TRY)" },
                { 99,"Bad PBF (CANNOT PROCESS PLEASE RE-TRY)" },
                { 100,"Unable to process transaction (CANNOT PROCESS PLEASE RE-TRY)" },
                { 101,"Place call (CANNOT PROCESS PLEASE RE-TRY)" },
                { 102,"Refer – Call (CANNOT PROCESS PLEASE RE-TRY)" },
                { 103,"NEG file problem (CANNOT PROCESS PLEASE RE-TRY)" },
                { 104,"CAF problem (CANNOT PROCESS PLEASE RE-TRY)" },
                { 105,"Card not supported (INVALID CARD REFER TO BRANCH)" },
                { 106,"Amount over maximum (CANNOT PROCESS OVER STORE LIMIT)" },
                { 107,"Over daily limit (USAGE EXCEEDED REFER TO BRANCH)" },
                { 108,"CAF Problem (CANNOT PROCESS PLEASE RE-TRY)" },
                { 109,"Advance less than minimum (CANNOT PROCESS OVER STORE LIMIT)" },
                { 110,"Number of times used exceeded (USAGE EXCEEDED REFER TO BRANCH)" },
                { 111,"Delinquent (CANNOT PROCESS PLEASE RE-TRY)" },
                { 112,"Over table limit (CANNOT PROCESS PLEASE RE-TRY)" },
                { 113,"Timeout (CANNOT PROCESS PLEASE RE-TRY)" },
                { 115,"PTLF error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 121,"Administration file problem (CANNOT PROCESS PLEASE RE-TRY)" },
                { 122,"Unable to validate PIN: security module down (CANNOT PROCESS PLEASE RE-TRY)" },
                { 150,"Invalid Service Code/Merchant (CANNOT PROCESS PLEASE RE-TRY)" },
                { 200,"Invalid account (CANNOT PROCESS PLEASE RE-TRY)" },
                { 201,"Incorrect PIN (PIN ERROR PLEASE RE-TRY)" },
                { 202,"Advance less than minimum (CANNOT PROCESS PLEASE RE-TRY)" },
                { 203,"Administrative card needed (CANNOT PROCESS PLEASE RE-TRY)" },
                { 204,"Amount over maximum (CANNOT PROCESS OVER STORE LIMIT)" },
                { 205,"Invalid Advance Amount (CANNOT PROCESS PLEASE RE-TRY)" },
                { 206,"CAF not found (CARD NOT SET UP REFER TO BRANCH)" },
                { 207,"Invalid transaction date (CANNOT PROCESS PLEASE RE-TRY)" },
                { 208,"Invalid expiration date (CANNOT PROCESS PLEASE RE-TRY)" },
                { 209,"Invalid transaction code (CANNOT PROCESS PLEASE RE-TRY)" },
                { 210,"PIN key sync error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 212,"Destination not available (CANNOT PROCESS SYSTEM PROBLEM)" },
                { 251,"Error on cash amount (CANNOT PROCESS PLEASE RE-TRY)" },
                { 252,"Debit not supported (NOT\u00A0APPROVED\u00A0NO POS ACCESS)" },
                { 426,"AMEX - Denial 12" },
                { 427,"AMEX - Invalid merchant" },
                { 429,"AMEX - Account error" },
                { 430,"AMEX - Expired card" },
                { 431,"AMEX - Call Amex" },
                { 434,"AMEX - Call 03" },
                { 435,"AMEX - System down" },
                { 436,"AMEX - Call 05" },
                { 437,"AMEX - Declined" },
                { 438,"AMEX - Declined" },
                { 439,"AMEX - Service error" },
                { 440,"AMEX - Call Amex" },
                { 441,"AMEX - Amount error" },
                { 408,"CREDIT CARD - Card use limited - Refer to branch" },
                { 475,"CREDIT CARD - Invalid expiration date" },
                { 476,"CREDIT CARD - Invalid transaction, rejected" },
                { 477,"CREDIT CARD - Refer Call/Invalid Card Number" },
                { 478,"CREDIT CARD - Decline, Pick up card, Call" },
                { 479,"CREDIT CARD - Decline, Pick up card" },
                { 480,"CREDIT CARD - Decline, Pick up card" },
                { 481,"CREDIT CARD - Decline" },
                { 482,"CREDIT CARD - Expired Card" },
                { 483,"CREDIT CARD – Refer/Refer to Issuer" },
                { 484,"CREDIT CARD - Expired card - refer" },
                { 485,"CREDIT CARD - Not authorized" },
                { 486,"CREDIT CARD - CVV Cryptographic error" },
                { 487,"CREDIT CARD - Invalid CVV" },
                { 489,"CREDIT CARD - Invalid CVV" },
                { 490,"CREDIT CARD - Invalid CVV" },
                { 492,"System problem - ask cardholder to insert card in chip card reader" },
                { 800,"Bad format (CANNOT PROCESS PLEASE RE-TRY)" },
                { 801,"Bad data (CANNOT PROCESS PLEASE RE-TRY)" },
                { 802,"Invalid Clerk ID (CANNOT PROCESS PLEASE RE-TRY)" },
                { 809,"Bad close (CANNOT PROCESS PLEASE RE-TRY)" },
                { 810,"System timeout (CANNOT PROCESS PLEASE RE-TRY)" },
                { 811,"System error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 821,"Bad response length (CANNOT PROCESS PLEASE RE-TRY)" },
                { 877,"Invalid PIN block (CANNOT PROCESS PLEASE RE-TRY)" },
                { 878,"PIN length error (PIN ERROR PLEASE RE-TRY)" },
                { 880,"Final packet of a multi-packet transaction" },
                { 881,"Intermediate packet of a multi-packet transaction" },
                { 889,"MAC key sync error (CANNOT PROCESS PLEASE RE-TRY)" },
                { 898,"Bad MAC value (CANNOT PROCESS PLEASE RE-TRY)" },
                { 899,"Bad sequence number - resend transaction (Terminal must handle this internally - resend)" },
                { 900,"Capture - PIN Tries Exceeded" },
                { 901,"Capture - Expired Card" },
                { 902,"Capture - NEG Capture" },
                { 903,"Capture - CAF Status 3" },
                { 904,"Capture - Advance < Minimum" },
                { 905,"Capture - Num Times Used" },
                { 906,"Capture - Delinquent" },
                { 907,"Capture - Over Limit Table" },
                { 908,"Capture - Amount Over Maximum" },
                { 909,"Capture - Capture" },
                { 950,"Admin card is not enabled on Merchant profile (Declined. Admin Card Error)" },
                { 960,"Initialization Failure - No Match on Merchant ID" },
                { 961,"Initialization Failure - No Match on PED ID" },
                { 962,"Initialization Failure - No match on Printer ID" },
                { 963,"No match on Poll code" },
                { 964,"Initialization Failure - No match on Concentrator ID" },
                { 965,"Invalid software version number" },
                { 966,"Duplicate terminal name" },
                { 970,"Terminal/Clerk table full" },
                { 983,"Clerk Totals Unavailable: selected Clerk IDs do not exist or have zero totals" },
                { 989,"MAC Error on Transaction 95 (Initialization and Handshake), most often, this indicates that the wrong keys have been injected into a device/KMAC Sync Error" },
                { 990,"Chip card declines a host approved transaction" },
                { 991,"Chip card removed before ICC communications are completed" }
            };
            }
        }
    }

    /// <summary>
    /// Bundle a caller can fill after one exchange: which request was sent, how the reply was
    /// classified, any error text, and the receipt of the kind that came back.
    /// </summary>
    public class MonerisCloudResult
    {
        /// <summary>
        /// The request root as sent, kept so an outcome can be tied back to its store, terminal and
        /// transaction type.
        /// </summary>
        public MonerisCloudRequestRoot Request { get; set; }

        public MonerisCloudResponseType ResponseType { get; set; }

        /// <summary>
        /// A string rather than a flag, so it can carry text such as the "error" field of either
        /// response root; the receipts' own Error is only a Boolean.
        /// </summary>
        public String Error { get; set; }

        /// <summary>
        /// Both receipt properties are reference types that default to null, so a consumer checks
        /// which one is non-null or uses ResponseType to decide which to read.
        /// </summary>
        public MonerisCloudResponseValidationReceipt ValidationReceipt { get; set; }

        public MonerisCloudResponseTransactionReceipt TransactionReceipt { get; set; }
    }

    /// <summary>
    /// Shape of a validation reply: a top-level error string and a receipt object, bound to the
    /// lower-case JSON keys "error" and "receipt".
    /// </summary>
    public class MonerisCloudResponseValidationRoot
    {
        [JsonProperty("error")]
        public String Error { get; set; }
        /// <summary>
        /// Stays null when the JSON has no "receipt" key or holds null there, so check it before
        /// reading receipt fields.
        /// </summary>
        [JsonProperty("receipt")]
        public MonerisCloudResponseValidationReceipt Receipt { get; set; }
    }

    // Transactions have to include JsonProperty checks

    public class MonerisCloudRequestPurchase : MonerisCloudRequestBase
    {
        /// <summary>
        /// Declared explicitly because adding the four-argument constructor removes the implicit
        /// parameterless one. This keeps new MonerisCloudRequestPurchase() with object initializers
        /// working, and gives Json.NET a default constructor to use when deserializing.
        /// </summary>
        public MonerisCloudRequestPurchase() { }
        /// <summary>
        /// Copies the four values as given with no validation, so null or empty arguments pass
        /// straight into the JSON body.
        /// </summary>
        public MonerisCloudRequestPurchase(String orderId, String amount, String entryMethod, String txnNumber)
        {
            this.OrderId = orderId;
            this.Amount = amount;
            this.EntryMethod = entryMethod;
            this.TxnNumber = txnNumber;
        }

        /// <summary>
        /// JsonProperty fixes the camel-case key names apart from the C# names, so renaming a
        /// property here does not change the wire format.
        /// </summary>
        [JsonProperty("orderId")]
        public String OrderId { get; set; }
        /// <summary>
        /// Amount is text, not a number, so this class does no rounding or currency formatting;
        /// whatever string the caller supplies is written verbatim as the JSON value.
        /// </summary>
        [JsonProperty("amount")]
        public String Amount { get; set; }
        [JsonProperty("entryMethod")]
        public String EntryMethod { get; set; }
        [JsonProperty("txnNumber")]
        public String TxnNumber { get; set; }
    }

    /// <summary>
    /// Request body carrying only a pairing token; like the purchase body, it is placed in
    /// MonerisCloudRequestRoot.Request.
    /// </summary>
    public class MonerisCloudRequestPair : MonerisCloudRequestBase
    {
        /// <summary>
        /// Kept for the same reason as the purchase body's parameterless constructor: the
        /// one-argument constructor would otherwise remove it.
        /// </summary>
        public MonerisCloudRequestPair() { }
        public MonerisCloudRequestPair(String pairingToken)
        {
            this.PairingToken = pairingToken;
        }

        /// <summary>
        /// The token passes through unchanged; no length or format check is made here.
        /// </summary>
        [JsonProperty("pairingToken")]
        public String PairingToken { get; set; }
    }

    // Responses that are messages from the Cloud
    public class MonerisCloudResponseValidationReceipt
    {
        /// <summary>
        /// Nullable, so a missing or null "ResponseCode" in the reply leaves HasValue false instead
        /// of quietly becoming the enum's zero value; read it through HasValue or the ?? operator.
        /// </summary>
        [JsonProperty("ResponseCode")]
        public MonerisCloudResponseValidationCode? ResponseCode { get; set; } // Possibly null
        [JsonProperty("Message")]
        public String Message { get; set; }
        /// <summary>
        /// Completed, Error and TimedOut are plain Booleans, so a key absent from the JSON reads as
        /// false, and a false here cannot tell "not sent" apart from "sent as false".
        /// </summary>
        [JsonProperty("Completed")]
        public Boolean Completed { get; set; }
        [JsonProperty("Error")]
        public Boolean Error { get; set; }
        [JsonProperty("TimedOut")]
        public Boolean TimedOut { get; set; }
        [JsonProperty("CloudTicket")]
        public String CloudTicket { get; set; }
        /// <summary>
        /// This key is lower camel case while its siblings start with a capital letter. When no
        /// exact name matches, Json.NET falls back to a case-insensitive match on deserialization,
        /// so either spelling in the reply still binds here.
        /// </summary>
        [JsonProperty("receiptUrl")]
        public String ReceiptUrl { get; set; }
    }

    /// <summary>
    /// Shape of a transaction reply, with the same two keys as the validation root but its receipt
    /// read as MonerisCloudResponseTransactionReceipt. The caller must choose the root type that
    /// matches the reply before deserializing, because receipt fields the chosen type lacks are
    /// simply dropped.
    /// </summary>
    public class MonerisCloudResponseTransactionRoot
    {
        [JsonProperty("error")]
        public String Error { get; set; }
        [JsonProperty("receipt")]
        public MonerisCloudResponseTransactionReceipt Receipt { get; set; }
    }

    // Requests that are messages from the Client
    public class MonerisCloudRequestRoot
    {
        /// <summary>
        /// Store identity and API token travel in the body of every request built from this root,
        /// alongside the terminal id.
        /// </summary>
        [JsonProperty("storeId")]
        public String StoreId { get; set; }
        [JsonProperty("apiToken")]
        public String ApiToken { get; set; }
        /// <summary>
        /// Names which operation the body in Request stands for. Keeping it consistent with the
        /// concrete body type, purchase or pairing, is up to whoever fills the root, since nothing
        /// in these types links the two.
        /// </summary>
        [JsonProperty("txnType")]
        public MonerisCloudTransactionType TxnType { get; set; }
        [JsonProperty("terminalId")]
        public String TerminalId { get; set; }
        /// <summary>
        /// Declared as the base type so any derived body can be assigned. When serializing,
        /// Json.NET writes the members of the object's runtime type, so a purchase body's orderId,
        /// amount, entryMethod and txnNumber all appear under "request".
        /// </summary>
        [JsonProperty("request")]
        public MonerisCloudRequestBase Request { get; set; }
    }
}
