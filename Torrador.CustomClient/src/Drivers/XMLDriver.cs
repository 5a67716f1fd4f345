using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Net.Sockets;


namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// Holds the fields of an L2 sign-in request; login and loginCmd default to a login, and an
    /// empty string means the value was not given.
    /// </summary>
    public class L2LoginCmd
    {
        public int CountryCode;

        public bool login = true;
        public string loginCmd = "L2";
        public string userId = string.Empty;
        public string PIN = string.Empty;
        public string StoreId = string.Empty;
        public string TerminalName = string.Empty;
        public string options = string.Empty;
    }

    // State object for receiving data from remote device.  
    public class StateObject
    {
        // Client socket. 
        public Socket workSocket = null;

        // Size of receive buffer.
        public const int BufferSize = 2048;

        // Receive buffer.
        public byte[] buffer = new byte[BufferSize];

        // object returned.
        public System.Text.StringBuilder sb = new System.Text.StringBuilder();

        /// <summary>
        /// Command text of the request in progress, kept beside the socket and buffer so the
        /// receive callback can tell which reply it is reading.
        /// </summary>
        public string cmd = String.Empty;

        /// <summary>
        /// Transaction record tied to this exchange, created empty for each state object.
        /// </summary>
        public TRecord txnRecord = new TRecord();
    }

    /// <summary>
    /// One transaction request record; empty strings mean a field is left blank, and transType and
    /// RegisterForAccount default to 1.
    /// </summary>
    public class TRecord
    {        
        public int modifier = 0;
        public string msgType = "T";
        public string accNumber = "";
        public int transType = 1;
        public string PoSRoutingBillID = "";
        public string PANTrack2 = "";
        public string CSC = "";
        public string ExpiryDate = "";
        public string IssueNumber = "";
        public string StartDate = "";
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
        public string AccoundID = "";
        public string Gratuity = "";
        public string NDIValue = "";
        public int RegisterForAccount = 1;
        public string TokenID = "";

        /// <summary>
        /// Both default to "1", so donation and gratuity prompts are off unless a caller changes
        /// them.
        /// </summary>
        public string SupressDonation = "1";
        public string SupressGratuity = "1";
    }

    /// <summary>
    /// Decoded reply to a transaction record; most values stay as strings exactly as the terminal
    /// sent them.
    /// </summary>
    public class TRecordResponse
    {
        public TxnResponseCodes Result;                    // A = Payment Approved
        public string TerminateLoop;              // 0 = Normal / 1 = User abort
        public string TotalTxnValueProcessed;     // Amount excluding cashback or gratuity.
        public string CashbackValue;              // Amount excluding Txn value or gratuity.
        public string GratuityValue;              // Amount excluding Txn value or cashback.
        public string PAN;                        // Masked PAN.
        public string ExpiryDate;                 // In Format 'YYYYMM'
        public string IssueNo;                    // Issue No for customer card, nominal.
        public string StartDate;                  // In Format 'YYYYMM', nominal.
        public DateTime TxnDateTime;              // YYYY-MM-DD HH:MM:SS
        public string MerchantNumber;             // Uniquely identifies the merchant.
        public string TerminalID;
        public string SchemeName;                 // The payment card scheme.
        public string FloorLimit;                 // Not applicable.
        public string EFTSeqNumber;               // Major processing parameter
        public string AuthCode;                   // If OK will contain a valid auth code; else blank.
        public string ReferralTelNo;              // Not implemented.
        public string CustomerVerificationMethod; // Indicates if the customer presented a PIN or a not' on chip and PIN cards.
        public string CaptureMethod;              // Manual, Swipe, Chip.
        public string TxnCurrencyCode;            // In the format 1245.
        public string OriginalTxnValue;           // Refunds only.
        public string OriginalCashbackValue;      // Refunds only.
        public string OriginalGratuityValue;      // Refunds only.
        public string OriginalTxnCurrencyCode;    // Refunds only.
        public string BarclaycardFreedomDiscValue;      // If discount applied
        public string BarclaycardFreedomRedemptionValue; // If points redeemed
        public string AccountonFileRegResult;            // 'A'=Ok, otherwise no.
        public string TokenID;                           // If OK will contain the token id.
        public string AVSPostCodeResult;				 // from pinpad indicates result of postcode checks
        public string AVSHouseNumberResult;				 // from pinpad indicates result of house number checks
        public string CSCResult;						 // from pinpad indicates result of CSC checks
        public string CardNumberHash;					 // from pinpad will be a hash of card number
        public string VGISReference;					 // from pinpad will be a reference ID for Visa Global Initiatives
        public string Trac1DisData;                      // clear form of TRAC 1 data sent if TRAC 1 data being sent
        public string CharityDonationValue; //Charatiy Conation Value when Charity Donation mode set by user
        public string CharityMerchantNo; //Charatiy Merchant number when Charity Donation mode set by user
        public string OriginalCharityDonationValue; //original charity donation value for Refund
        public string TransactionID;
        public string AuthServerName;    // Authorisation server name from when authorisation was requested
        public string CardSchemeNo;          // Card scheme Number
    }
}
