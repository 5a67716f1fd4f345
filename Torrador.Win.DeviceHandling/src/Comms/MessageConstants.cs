/*
 * Holds the string names used by the comms layer. MSG_ constants name message kinds, and the
 * PARAM_ constants after each one, up to the next blank line, name the keyed values grouped with
 * it. Every member except DEVICE_NONE is a string, and most values are uppercase words with no
 * separators. A few contain spaces, underscores or mixed case, or differ from their constant's
 * name, so search by value rather than by name. Because these are const, each value is copied into
 * every assembly that uses it when that assembly is compiled, so changing a value here also needs
 * those assemblies rebuilt.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
    public static class MessageConstants
    {
        /// <summary>
        /// This is the only int member, so it is compared as a number, never as text.
        /// </summary>
        public const int DEVICE_NONE = -1;

        /// <summary>
        /// ERRORMSG is a different key from PARAM_ERRORSTRING further down, and the two differ in
        /// text and casing, so neither can stand in for the other.
        /// </summary>
        public const string PARAM_ERRORMSG = "ERRORMSG";
        #region System messages

        /// <summary>
        /// The acknowledgement value is the full word CONNECTACKNOWLEDGE, not the constant's ACK
        /// suffix; the keys from COMMSVERSION to RETRYPAYMENTMSG are grouped with this message.
        /// </summary>
        public const string MSG_CONNECT =  "CONNECT";
        public const string MSG_CONNECT_ACK = "CONNECTACKNOWLEDGE";

        public const string PARAM_VERSION = "COMMSVERSION";
        public const string PARAM_PROGRAMNAME = "PROGRAMNAME";
        public const string PARAM_SERVERNAME = "SERVERNAME";
        public const string PARAM_PROCESSID = "PROCESSID";
        public const string PARAM_WINLOGINNAME = "WINLOGINNAME"; /*v2.8.0 - Added Login name to enable linkage to device service*/
        public const string PARAM_LOCALPCNAME = "LOCALPCNAME"; /*v2.8.0 - Added Workstation Name to aid with service support*/
        public const string PARAM_RETRYPAYMENTMSG = "RETRYPAYMENTMSG";
        
        /// <summary>
        /// TERMINATELINK has no parameter constants grouped with it.
        /// </summary>
        public const string MSG_TERMINATELINK = "TERMINATELINK";

        /// <summary>
        /// TESTLINK and TESTREPLY share the RESPONSESIZE and TESTRESPONSE keys listed just after
        /// them.
        /// </summary>
        public const string MSG_TESTLINK = "TESTLINK";
        public const string MSG_TESTREPLY = "TESTREPLY";

        public const string PARAM_RESPONSESIZE = "RESPONSESIZE";
        public const string PARAM_TESTRESPONSE = "TESTRESPONSE";

        /// <summary>
        /// The payment message acknowledgement is keyed only by ACKMSGID.
        /// </summary>
        public const string MSG_PAYMENTMSGACK = "PAYMENTMSGACK";
        public const string PARAM_ACKMSGID = "ACKMSGID";

        public const string MSG_REQUESTDEVICES = "REQUESTDEVICES";

        /// <summary>
        /// The device description keys use short generic values (DRIVER, TYPE, ID), so any other
        /// constant given the same text would be indistinguishable from them by value.
        /// </summary>
        public const string MSG_NEWDEVICE = "NEWDEVICE";
        public const string PARAM_DEVICEDRIVER = "DRIVER";
        public const string PARAM_DEVICETYPE = "TYPE";
        public const string PARAM_DEVICEID = "ID";
        public const string PARAM_DEVICEDETAIL = "DEVICEDETAIL";

        /// <summary>
        /// The received-barcode value is just BARCODE; REQUESTBARCODE and BARCODEERROR are separate
        /// values that only share that word.
        /// </summary>
        public const string MSG_BARCODERECEIVED = "BARCODE";

        public const string MSG_REQUESTBARCODE = "REQUESTBARCODE";
        public const string PARAM_BARCODENUMBER = "BARCODENUMBER";
        public const string PARAM_SCANNERNUMBER = "SCANNERNUMBER";

        public const string MSG_BARCODEERROR = "BARCODEERROR";
        public const string PARAM_ISMEMBERNO = "ISMEMBERNO";

        public const string MSG_REQUESTSMARTCARD = "REQUESTSMARTCARD";

        /// <summary>
        /// Smartcard field keys run from CARDNO down to PRACTICE. HOUSE NUMBER, POSTAL TOWN and
        /// ADDRESS VALID contain a space, so any code that splits or trims keys on whitespace would
        /// break them.
        /// </summary>
        public const string MSG_SMARTCARDRECEIVED = "SMARTCARDRECEIVED";
        public const string MSG_SMARTCARDERROR = "SMARTCARDERROR";
        public const string PARAM_SM_CARDNO = "CARDNO";
        public const string PARAM_SM_SURNAME = "SURNAME";
        public const string PARAM_SM_TITLE = "TITLE";
        public const string PARAM_SM_FORENAMES = "FORENAMES";
        public const string PARAM_SM_INITIALS = "INITIALS";
        public const string PARAM_SM_DOB = "DOB";
        public const string PARAM_SM_HOUSENUMBER = "HOUSE NUMBER";
        public const string PARAM_SM_SUBDWELLING = "SUBDWELLING";
        public const string PARAM_SM_STREETNAME = "STREET";
        public const string PARAM_SM_LOCALITY = "LOCALITY";
        public const string PARAM_SM_POSTTOWN = "POSTAL TOWN";
        public const string PARAM_SM_COUNTY = "COUNTY";
        public const string PARAM_SM_POSTCODE = "POSTCODE";
        public const string PARAM_SM_ADDRESSVALID = "ADDRESS VALID";
        public const string PARAM_SM_DISTRICT = "DISTRICT";
        public const string PARAM_SM_HOMETEL = "HOMETEL";
        public const string PARAM_SM_WORKTEL = "WORKTEL";
        public const string PARAM_SM_MOBILETEL = "MOBILETEL";
        public const string PARAM_SM_EMAIL = "EMAIL";
        public const string PARAM_SM_PRIVACY = "PRIVACY";
        //Smart 3.0 customer organisation

        public const string PARAM_SM_NAME = "NAME";
        public const string PARAM_SM_AUTHORITY = "AUTHORITY";
        public const string PARAM_SM_CONCESSION = "CONCESSION";
        public const string PARAM_SM_GENDER = "GENDER";
        public const string PARAM_SM_GENDERCODE = "GENDERCODE";
        public const string PARAM_SM_RESIDENT = "RESIDENT";
        public const string PARAM_SM_ETHNICCODE = "ETHNICCODE";
        /// <summary>
        /// The value PASSWORD is the same as PARAM_PASSWORD in the payment login group, so these
        /// two keys cannot be told apart by value alone.
        /// </summary>
        public const string PARAM_SM_PASSWORD = "PASSWORD";
        public const string PARAM_SM_ETHNICITY1 = "ETHNICITY1";
        public const string PARAM_SM_ETHNICITY2 = "ETHNICITY2";
        public const string PARAM_SM_NOTES = "NOTES";
        public const string PARAM_SM_AUTHLEVEL = "AUTHLEVEL";
        public const string PARAM_SM_VERIFIEDDATE = "VERIFIEDDATE";
        public const string PARAM_SM_EXPIRYDATE = "EXPIRYDATE";
        public const string PARAM_SM_AGEVERIFIED = "AGEVERIFIED";

        //Smart 3.0 medical and Transport password

        public const string PARAM_SM_STUDENT = "STUDENT";
        public const string PARAM_SM_SPECIALNEEDSCODE = "SPECIALNEEDSCODE";
        public const string PARAM_SM_MOBILITYCODE = "MOBILITYCODE";
        public const string PARAM_SM_UNEMPLOYED = "UNEMPLOYED";
        public const string PARAM_SM_INCOMELEVELCODE = "INCOMELEVELCODE";
        public const string PARAM_SM_STUDENTEXPIRYDATE = "STUDENTEXPIRYDATE";
        public const string PARAM_SM_MOBILITYEXPIRYDATE = "MOBILITYEXPIRYDATE";
        public const string PARAM_SM_UNEMPLOYMENTEXPIRYDATE = "UNEMPLOYMENTEXPIRYDATE";
        public const string PARAM_SM_INCOMELEVELEXPIRYDATE = "INCOMELEVELEXPIRYDATE";
        public const string PARAM_SM_ALLERGIES = "ALLERGIES";
        public const string PARAM_SM_BLOODGROUP = "BLOODGROUP";
        public const string PARAM_SM_SERIOUSILLNESS = "SERIOUSILLNESS";
        public const string PARAM_SM_NHSNUMBER = "NHSNUMBER";
        public const string PARAM_SM_PRACTICE = "PRACTICE";

        /// <summary>
        /// REQUESTPHOTO groups WIDTH and HEIGHT, which match the width and height arguments of
        /// IProvidesPhotos.RequestPhoto.
        /// </summary>
        public const string MSG_REQUESTPHOTO = "REQUESTPHOTO";
        public const string PARAM_WIDTH = "WIDTH";
        public const string PARAM_HEIGHT = "HEIGHT";

        public const string MSG_PHOTO = "PHOTO";
        public const string PARAM_PHOTODATA = "PHOTODATA";

        public const string MSG_PHOTOCANCELLED = "PHOTOCANCELLED";

        public const string MSG_PHOTOERROR = "PHOTOERROR";
        /// <summary>
        /// The value is mixed case, unlike the uppercase values around it, so an exact comparison
        /// must use ErrorString as written.
        /// </summary>
        public const string PARAM_ERRORSTRING = "ErrorString";

        /// <summary>
        /// PRINTRECEIPT is grouped with one text key, in line with the single string that
        /// ISupportsReceiptPrinting.PrintText takes.
        /// </summary>
        public const string MSG_PRINTRECEIPT = "PRINTRECEIPT";
        /* necessary to supply device number to be used if more than one printer*/
        public const string PARAM_RECEIPTTEXT = "RECEIPTTEXT";

        /// <summary>
        /// PRINTCARD carries one card data key, matching the single cardData string of
        /// ISupportsCardPrinting.PrintCard.
        /// </summary>
        public const string MSG_PRINTCARD = "PRINTCARD";
        /* necessary to supply SCP Card layout and all data!*/
        public const string PARAM_CARDDATA = "CARDDATA";

        /// <summary>
        /// Image receipts use RECEIPTIMAGEDATA, a key separate from RECEIPTTEXT; the matching
        /// interface method takes an Image rather than text.
        /// </summary>
        public const string MSG_PRINTRECEIPTIMAGE = "PRINTRECEIPTIMAGE";  
        public const string PARAM_RECEIPTIMAGEDATA = "RECEIPTIMAGEDATA";

        public const string MSG_OPENDRAWER = "OPENDRAWER";

        /// <summary>
        /// GATE_RELEASE_IMMEDIATELY keeps its underscores in the value, whereas the
        /// OPENGATEWITHRELEASEOPTION message value drops them.
        /// </summary>
        public const string MSG_OPENGATE = "OPENGATE";
        public const string PARAM_GATENUMBER = "GATENUMBER";
        public const string PARAM_GATE_RELEASE_IMMEDIATELY = "GATE_RELEASE_IMMEDIATELY";

        public const string MSG_SENDGATELIST = "SENDGATELIST";

        public const string MSG_OPENGATE_WITH_RELEASE_OPTION = "OPENGATEWITHRELEASEOPTION";

        /// <summary>
        /// The keys from MERCHANTACCOUNTNUMBER to PINPADCARDTYPE, 17 in all, line up one for one,
        /// in the same order, with the parameters of the longer RequestPayment overload in
        /// ISupportsPayment. Keep both lists in step when either changes.
        /// </summary>
        public const string MSG_REQUESTPAYMENT = "REQUESTPAYMENT";
        public const string MSG_REQUESTTOKEN = "REQUESTTOKEN";
        public const string PARAM_MERCHANTACCOUNTNUMBER = "MERCHANTACCOUNTNUMBER";
        public const string PARAM_MERCHANTREFERENCE = "MERCHANTREFERENCE";
        public const string PARAM_AMOUNT = "AMOUNT";
        public const string PARAM_CASHBACK_AMOUNT = "CASHBACKAMOUNT";
        public const string PARAM_REFUND = "REFUND";
        public const string PARAM_OFFLINE = "OFFLINE";
        public const string PARAM_FORCEONLINE = "FORCEONLINE";
        public const string PARAM_CARDHOLDERNOTPRESENT = "CARDHOLDERNOTPRESENT";
        public const string PARAM_AUTHORISEONLY = "AUTHORISEONLY";
        public const string PARAM_CONTINUOUSAUTHORITY = "CONTINUOUSAUTHORITY";
        public const string PARAM_RECOVEREDTRANSACTION = "RECOVEREDTRANSACTION";
        /// <summary>
        /// The value is ALLOWZEROVALUE; the PREAUTH part of the constant's name does not appear in
        /// the text.
        /// </summary>
        public const string PARAM_ALLOWZEROVALUE_PREAUTH = "ALLOWZEROVALUE";
        public const string PARAM_UNATTENDEDDEVICE = "UNATTENDEDDEVICE";
        public const string PARAM_ELECTRONICCOMMERCE = "ELECTRONICCOMMERCE";
        public const string PARAM_ALLOWCNPBETTING = "ALLOWCNPBETTING";
        public const string PARAM_ACCOUNTID = "ACCOUNTID";
        public const string PARAM_PINPADCARDTYPE = "PINPADCARDTYPE";

        /// <summary>
        /// The payment and token outcome messages are all distinct values, so a handler must test
        /// for each one separately.
        /// </summary>
        public const string MSG_PAYMENTRECEIVED = "PAYMENTRECEIVED";
        public const string MSG_TOKENGENERATED = "TOKENGENERATED";
        public const string MSG_TOKENREFUSED = "TOKENREFUSED";
        public const string MSG_TOKENCANCELLED = "TOKENCANCELLED";
        public const string MSG_TOKENERROR = "TOKENERROR";
        public const string MSG_PAYMENTREFUSED = "PAYMENTREFUSED";
        public const string PARAM_TRANSACTIONRESULT = "TRANSACTIONRESULT";
        public const string PARAM_TRANSACTIONVALUE = "TRANSACTIONVALUE";
        public const string PARAM_CASHBACKVALUE = "CASHBACKVALUE";
        public const string PARAM_GRATUITYVALUE = "GRATUITYVALUE";
        public const string PARAM_CARDEXPIRYDATE = "CARDEXPIRYDATE";
        public const string PARAM_CARDISSUENUMBER = "CARDISSUENUMBER";
        public const string PARAM_CARDSTARTDATE = "CARDSTARTDATE";
        public const string PARAM_TRANSACTIONDATETIME = "TRANSACTIONDATETIME";
        public const string PARAM_MERCHANTNUMBER = "MERCHANTNUMBER";
        public const string PARAM_TERMINALID = "TERMINALID";
        public const string PARAM_SCHEMENAME = "SCHEMENAME";
        /// <summary>
        /// The value here is CARDFLOORLIMIT, and PARAM_AUTHCODE's value is AUTHORISATIONCODE;
        /// neither matches its constant name.
        /// </summary>
        public const string PARAM_FLOORLIMIT = "CARDFLOORLIMIT";
        public const string PARAM_EFTSEQUENCENUMBER = "EFTSEQUENCENUMBER";
        public const string PARAM_AUTHCODE = "AUTHORISATIONCODE";
        public const string PARAM_CUSTOMERVERIFICATIONMETHOD = "CUSTOMERVERIFICATIONMETHOD";
        public const string PARAM_CAPTUREMETHOD = "CAPTUREMETHOD";
        /* Tokenisation */
        public const string PARAM_GENREATEDTOKEN = "GENERATEDTOKEN";
        public const string PARAM_CARDNUMBER = "CARDNUMBER";
        public const string PARAM_ISRECOVERED = "ISRECOVERED";
        public const string PARAM_TRANTYPE = "TRANTYPE";
        
        
        public const string MSG_PAYMENTERROR = "PAYMENTERROR";

        /// <summary>
        /// MERCHANTREF is a key separate from the MERCHANTREFERENCE used by payment requests, and
        /// the two values do not match.
        /// </summary>
        public const string PARAM_MERCHANT_REF = "MERCHANTREF";
         
        /// <summary>
        /// The login keys USERID, PASSWORD and OPTIONS match the three arguments of
        /// ISupportsPayment.Login.
        /// </summary>
        public const string MSG_PAYMENTLOGIN = "PAYMENTLOGIN";
        public const string MSG_PAYMENTLOGOUT = "PAYMENTLOGOUT";
        public const string PARAM_USERID = "USERID";
        public const string PARAM_PASSWORD = "PASSWORD";
        public const string PARAM_OPTIONS = "OPTIONS";

        public const string MSG_PAYMENTCANCEL = "PAYMENTCANCEL";
        public const string MSG_PAYMENTCANCELLED = "PAYMENTCANCELLED";
        public const string MSG_SAVEPAYMENTDATA = "SAVEPAYMENTDATA";
        public const string PARAM_ORDERID = "ORDERID";
        public const string PARAM_TRANNO = "TRANNO";
        public const string PARAM_DATETIME = "DATETIME";
        public const string PARAM_PAYMENTDATA = "PAYMENTDATA";
        public const string PARAM_APPROVED = "APPROVED";
        public const string MSG_PRINTPAYMENTDATA = "PRINTPAYMENTDATA";

        public const string MSG_TOKENGENERATEDPARTIALLY = "TOKENGENERATEDPARTIALLY";
 
        public const string MSG_PAYMENTVOIDPROCESSED = "PAYMENTVOIDPROCESSED";
        /// <summary>
        /// The ORDERID and TRANNO keys above match the orderId and transactionNumber that
        /// ISupportsPayment.RequestPaymentVoid takes.
        /// </summary>
        public const string MSG_PAYMENTVOID = "PAYMENTVOID";
        public const string PARAM_SUCCESS = "SUCCESS";

        public const string PARAM_ISCREDITCARD = "ISCREDITCARD";

        /// <summary>
        /// Document scan keys cover each argument of IScansDocument.ScanDocument except its options
        /// string. UNIQUEDOCSCANID is listed after BLACKANDWHITE here, although it comes first in
        /// the method.
        /// </summary>
        public const string MSG_DOCUMENTSCANNED = "DOCUMENTSCANNED";
        public const string MSG_DOCUMENTSCANCANCELLED = "DOCUMENTSCANCANCELLED";
        public const string MSG_DOCUMENTSCANERROR = "DOCUMENTSCANERROR";
        public const string MSG_SCANDOCUMENT = "SCANDOCUMENT";
        public const string PARAM_UPLOADURL = "UPLOADURL";
        public const string PARAM_FILENAME = "FILENAME";
        public const string PARAM_MIMETYPE = "MIMETYPE"; 
        public const string PARAM_BLACKANDWHITE = "BLACKANDWHITE"; 
        public const string PARAM_UNIQUEDOCSCANID = "UNIQUEDOCSCANID";
        public const string PARAM_MINSIZEBYTES = "MINSIZEBYTES";
        public const string PARAM_MAXSIZEBYTES = "MAXSIZEBYTES";

        /// <summary>
        /// The progress message value PAYMENTPROGRESSMESSAGE is a different key from the plain
        /// MESSAGE key used by the custom command callback.
        /// </summary>
        public const string MSG_PAYMENTPROGRESS = "PAYMENTPROGRESS";
        public const string PARAM_PAYMENT_MESSAGE = "PAYMENTPROGRESSMESSAGE";
        public const string PARAM_PAYMENT_NO_RETURN = "PAYMENTPROGRESSNORETURN";

        /// <summary>
        /// The callback groups ISERROR and MESSAGE, while the request below carries COMMAND,
        /// matching RequestCustomCommand's single string argument.
        /// </summary>
        public const string MSG_CUSTOMCOMMANDONPAYMENTDEVICECALLBACK = "CUSTOMCOMMANDONPAYMENTDEVICECALLBACK";      

        public const string PARAM_ISERROR = "ISERROR";  
        public const string PARAM_MESSAGE = "MESSAGE";

        public const string MSG_REQUESTCUSTOMCOMMANDONPAYMENTDEVICE = "REQUESTCUSTOMCOMMANDONPAYMENTDEVICE";
        public const string PARAM_COMMAND = "COMMAND";

        /// <summary>
        /// This acknowledgement value is the query name plus ACK, unlike CONNECTACKNOWLEDGE.
        /// </summary>
        public const string MSG_QUERYCONNECTIONSTATUS = "QUERYCONNECTIONSTATUS";
        public const string MSG_QUERYCONNECTIONSTATUS_ACK = "QUERYCONNECTIONSTATUSACK";

        
        /// <summary>
        /// TOKENID stands alone at the end of the system region, away from the other token keys.
        /// </summary>
        public const string PARAM_TOKENID = "TOKENID";
        #endregion

        #region StickyLabelPrinter messages
        /// <summary>
        /// STICKYLABELSTEXT matches the single text argument of IStickyLabelPrinter.Print.
        /// </summary>
        public const string MSG_PRINTSTICKYLABELS = "PRINTSTICKYLABELS";
        public const string PARAM_STICKYLABELSTEXT = "STICKYLABELSTEXT";
        #endregion
    }
}
