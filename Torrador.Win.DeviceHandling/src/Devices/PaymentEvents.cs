/*
 * Defines the event argument types for card payments that are saved, processed, refused, fail or
 * are cancelled, and for generated card tokens. Each type holds the Device that raised it and
 * copies its constructor arguments into properties unchanged, with no validation or formatting,
 * and every property has a public setter. The processed, refused and token types repeat one set of
 * card fields: dates, issue number, merchant and terminal ids, scheme name, floor limit, sequence
 * number, authorisation code, verification method and capture method. Refused adds a result object
 * and an error string. Token adds a card number and the generated token. Error and cancelled carry
 * only a device and a message.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
  #region SavePaymentDataEventHandler

  public class SavePaymentDataEventArgs : EventArgs
  {
      /// <summary>
      /// Short form for a save without the extra transaction details. TransactionType, MerchantRef
      /// and TerminalId stay null and IsRecovered stays false, so readers must allow for those
      /// defaults.
      /// </summary>
      public SavePaymentDataEventArgs(Device device, string contents, DateTime tranDate, string tranNo, string orderId, bool approved, decimal? total, string authCode)
      {
        this.Device = device;
        this.Contents = contents;
        // The tranDate argument is stored in the property called DateTime.
        this.DateTime = tranDate;
        this.TranNo = tranNo;
        this.OrderId = orderId;
        this.Approved = approved;
        // Total is decimal?, so null stays distinct from a zero total, and readers need a null
        // check before doing arithmetic with it.
        this.Total = total;
        this.AuthCode = authCode;
      }

      /// <summary>
      /// Long form that sets every property. The TranType parameter goes to TransactionType and
      /// isReco goes to IsRecovered.
      /// </summary>
      public SavePaymentDataEventArgs(Device device, string contents, DateTime tranDate, string tranNo, string orderId, bool approved, decimal? total, string authCode, string TranType, bool isReco, string merchantRef, string terminalId)
      {
          this.Device = device;
          this.Contents = contents;
          this.DateTime = tranDate;
          this.TranNo = tranNo;
          this.OrderId = orderId;
          this.Approved = approved;
          this.Total = total;
          this.AuthCode = authCode;
          this.IsRecovered = isReco;
          this.TransactionType = TranType;
          this.MerchantRef = merchantRef;
          this.TerminalId = terminalId;
      }

      public Device Device { get; set; }
      public DateTime DateTime { get; set; }
      public string TranNo { get; set; }
      public string OrderId { get; set; }
      /// <summary>
      /// Contents is a free-form string that passes through untouched; nothing here parses or
      /// checks it.
      /// </summary>
      public string Contents { get; set; }
      /// <summary>
      /// Approved comes only from the constructor argument or the setter; nothing here derives it
      /// from Total or AuthCode.
      /// </summary>
      public Boolean Approved { get; set; }
      
      public decimal? Total { get; set; }
      public string AuthCode { get; set; }

      /// <summary>
      /// TransactionType is a plain string rather than an enum, so its accepted values are decided
      /// by the raising code, not here.
      /// </summary>
      public string TransactionType { get; set; }
      /// <summary>
      /// IsRecovered is false after the short constructor; only the long constructor or the setter
      /// can make it true.
      /// </summary>
      public bool IsRecovered { get; set; }
      public string MerchantRef { get; set; }
      public string TerminalId { get; set; }
  }

  #endregion

  #region PaymentProcessedHandler

  /// <summary>
  /// Holds the amounts and card details of a processed transaction as the raising code supplies
  /// them. The single constructor requires all sixteen values, so there is no partial form with
  /// defaults.
  /// </summary>
  public class PaymentProcessedEventArgs : EventArgs
  {
      private Device m_Device;
      /// <summary>
      /// Transaction, cashback and gratuity amounts are kept as separate values; this class stores
      /// no combined figure.
      /// </summary>
      private decimal m_TransactionValue;
      private decimal m_CashbackValue;
      private decimal m_GratuityValue;
      /// <summary>
      /// Card dates and the issue number are strings, so their format is whatever the raising code
      /// supplies, and an empty string is accepted.
      /// </summary>
      private string m_CardExpiryDate;
      private string m_CardIssueNumber;
      private string m_CardStartDate;
      private DateTime m_TransactionDateTime;
      private string m_MerchantNumber;
      private string m_TerminalId;
      private string m_CardSchemeName;
      /// <summary>
      /// The floor limit is only stored here; it is never compared with TransactionValue.
      /// </summary>
      private decimal m_CardFloorLimit;
      private string m_EftSequenceNumber;
      private string m_AuthorisationCode;
      private string m_CustomerVerificationMethod;
      private string m_CaptureMethod;
      
      /// <summary>
      /// Many adjacent parameters share the type string or decimal, so the compiler cannot catch
      /// two arguments passed in the wrong order. Named arguments at call sites avoid that.
      /// </summary>
      public PaymentProcessedEventArgs(Device device,
                                      decimal transactionValue,
                                      decimal cashbackValue,
                                      decimal gratuityValue,
                                      string cardExpiryDate,
                                      string cardIssueNumber,
                                      string cardStartDate,
                                      DateTime transactionDateTime,
                                      string merchantNumber,
                                      string terminalId,
                                      string cardSchemeName,
                                      decimal cardFloorLimit,
                                      string eftSequenceNumber,
                                      string authorisationCode,
                                      string customerVerificationMethod,
                                      string captureMethod)
      {
        m_Device = device;
        m_TransactionValue = transactionValue;
        m_CashbackValue = cashbackValue;
        m_GratuityValue = gratuityValue;
        m_CardExpiryDate = cardExpiryDate;
        m_CardIssueNumber = cardIssueNumber;
        m_CardStartDate = cardStartDate;
        m_TransactionDateTime = transactionDateTime;
        m_MerchantNumber = merchantNumber;
        m_TerminalId = terminalId;
        m_CardSchemeName = cardSchemeName;
        m_CardFloorLimit = cardFloorLimit;
        m_EftSequenceNumber = eftSequenceNumber;
        m_AuthorisationCode = authorisationCode;
        m_CustomerVerificationMethod = customerVerificationMethod;
        m_CaptureMethod = captureMethod;
      }

      /// <summary>
      /// Device refers to the raising device object itself, so a handler can read its DeviceId or
      /// ToFriendlyName directly.
      /// </summary>
      public Device Device 
      {
          get { return m_Device; }
          set	{ m_Device = value; }
      }

      /// <summary>
      /// TransactionValue is a plain decimal, unlike the nullable Total on
      /// SavePaymentDataEventArgs, so every processed event carries a number.
      /// </summary>
      public decimal TransactionValue
      {
          get { return m_TransactionValue; }
          set	{ m_TransactionValue = value; }
      }

      public decimal CashbackValue
      {
          get { return m_CashbackValue; }
          set	{ m_CashbackValue = value; }
      }

      public decimal GratuityValue
      {
          get { return m_GratuityValue; }
          set	{ m_GratuityValue = value; }
      }

      public string CardExpiryDate
      {
          get { return m_CardExpiryDate; }
          set	{ m_CardExpiryDate = value; }
      }

    public string CardIssueNumber
      {
          get { return m_CardIssueNumber; }
          set	{ m_CardIssueNumber = value; }
      }

      public string CardStartDate
      {
          get { return m_CardStartDate; }
          set	{ m_CardStartDate = value; }
      }

      /// <summary>
      /// DateTime is a value type, so the getter returns a copy, and the stored value changes only
      /// through the setter.
      /// </summary>
      public DateTime TransactionDateTime
      {
          get { return m_TransactionDateTime; }
          set	{ m_TransactionDateTime = value; }
      }

      public string MerchantNumber
      {
          get { return m_MerchantNumber; }
          set	{ m_MerchantNumber = value; }
      }

      public string TerminalId
      {
          get { return m_TerminalId; }
          set	{ m_TerminalId = value; }
      }

      public string CardSchemeName
      {
          get { return m_CardSchemeName; }
          set	{ m_CardSchemeName = value; }
      }

      public decimal CardFloorLimit
      {
          get { return m_CardFloorLimit; }
          set	{ m_CardFloorLimit = value; }
      }

      public string EftSequenceNumber
      {
          get { return m_EftSequenceNumber; }
          set	{ m_EftSequenceNumber = value; }
      }

      public string AuthorisationCode
      {
          get { return m_AuthorisationCode; }
          set	{ m_AuthorisationCode = value; }
      }

      public string CustomerVerificationMethod
      {
          get { return m_CustomerVerificationMethod; }
          set	{ m_CustomerVerificationMethod = value; }
      }

      public string CaptureMethod
      {
          get { return m_CaptureMethod; }
          set	{ m_CaptureMethod = value; }
      }
  }
  #endregion

  #region PaymentRefusedHandler
  /// <summary>
  /// Has the same card and amount fields as PaymentProcessedEventArgs, plus an
  /// OciusTransactionResult and an ErrorString. The two classes share no base type beyond
  /// EventArgs, so a change to the shared fields must be made in both.
  /// </summary>
  public class PaymentRefusedEventArgs : EventArgs
  {
    private Device m_Device;
    /// <summary>
    /// The result value is stored as passed; this class reads nothing from it and does not derive
    /// ErrorString from it.
    /// </summary>
    private OciusTransactionResult m_OciusTransactionResult;
    private decimal m_TransactionValue;
    private decimal m_CashbackValue;
    private decimal m_GratuityValue;
    private string m_CardExpiryDate;
    private string m_CardIssueNumber;
    private string m_CardStartDate;
    private DateTime m_TransactionDateTime;
    private string m_MerchantNumber;
    private string m_TerminalId;
    private string m_CardSchemeName;
    private decimal m_CardFloorLimit;
    private string m_EftSequenceNumber;
    private string m_AuthorisationCode;
    private string m_CustomerVerificationMethod;
    private string m_CaptureMethod;
    /// <summary>
    /// The error text is kept apart from the result object, and nothing checks that the two agree.
    /// </summary>
    private string m_ErrorString;

    /// <summary>
    /// Takes eighteen parameters in the same order as the processed-event constructor, with the
    /// result inserted second and errorString added last. Keep that order when adding fields.
    /// </summary>
    public PaymentRefusedEventArgs(Device device, 
                                   OciusTransactionResult result,
                                   decimal transactionValue,
                                   decimal cashbackValue,
                                   decimal gratuityValue,
                                   string cardExpiryDate,
                                   string cardIssueNumber,
                                   string cardStartDate,
                                   DateTime transactionDateTime,
                                   string merchantNumber,
                                   string terminalId,
                                   string cardSchemeName,
                                   decimal cardFloorLimit,
                                   string eftSequenceNumber,
                                   string authorisationCode,
                                   string customerVerificationMethod,
                                   string captureMethod,
                                   string errorString)
    {
      m_Device = device;
      m_OciusTransactionResult = result;
      m_TransactionValue = transactionValue;
      m_CashbackValue = cashbackValue;
      m_GratuityValue = gratuityValue;
      m_CardExpiryDate = cardExpiryDate;
      m_CardIssueNumber = cardIssueNumber;
      m_CardStartDate = cardStartDate;
      m_TransactionDateTime = transactionDateTime;
      m_MerchantNumber = merchantNumber;
      m_TerminalId = terminalId;
      m_CardSchemeName = cardSchemeName;
      m_CardFloorLimit = cardFloorLimit;
      m_EftSequenceNumber = eftSequenceNumber;
      m_AuthorisationCode = authorisationCode;
      m_CustomerVerificationMethod = customerVerificationMethod;
      m_CaptureMethod = captureMethod;
      m_ErrorString = errorString;
    }

    public Device Device 
    {
      get { return m_Device; }
      set	{ m_Device = value; }
    }

    /// <summary>
    /// The property has the same name as its type, OciusTransactionResult, which C# permits.
    /// </summary>
    public OciusTransactionResult OciusTransactionResult 
    {
        get { return m_OciusTransactionResult; }
        set	{ m_OciusTransactionResult = value; }
    }

    /// <summary>
    /// The amount fields mirror PaymentProcessedEventArgs, so a handler can show a refused sale
    /// with the same figures it would show for an approved one.
    /// </summary>
    public decimal TransactionValue
    {
      get { return m_TransactionValue; }
      set	{ m_TransactionValue = value; }
    }

    public decimal CashbackValue
    {
      get { return m_CashbackValue; }
      set	{ m_CashbackValue = value; }
    }

    public decimal GratuityValue
    {
      get { return m_GratuityValue; }
      set	{ m_GratuityValue = value; }
    }

    public string CardExpiryDate
    {
      get { return m_CardExpiryDate; }
      set	{ m_CardExpiryDate = value; }
    }

    public string CardIssueNumber
    {
      get { return m_CardIssueNumber; }
      set	{ m_CardIssueNumber = value; }
    }

    public string CardStartDate
    {
      get { return m_CardStartDate; }
      set	{ m_CardStartDate = value; }
    }

    public DateTime TransactionDateTime
    {
      get { return m_TransactionDateTime; }
      set	{ m_TransactionDateTime = value; }
    }

    public string MerchantNumber
    {
      get { return m_MerchantNumber; }
      set	{ m_MerchantNumber = value; }
    }

    public string TerminalId
    {
      get { return m_TerminalId; }
      set	{ m_TerminalId = value; }
    }

    public string CardSchemeName
    {
      get { return m_CardSchemeName; }
      set	{ m_CardSchemeName = value; }
    }

    public decimal CardFloorLimit
    {
      get { return m_CardFloorLimit; }
      set	{ m_CardFloorLimit = value; }
    }

    public string EftSequenceNumber
    {
      get { return m_EftSequenceNumber; }
      set	{ m_EftSequenceNumber = value; }
    }

    public string AuthorisationCode
    {
      get { return m_AuthorisationCode; }
      set	{ m_AuthorisationCode = value; }
    }

    public string CustomerVerificationMethod
    {
      get { return m_CustomerVerificationMethod; }
      set	{ m_CustomerVerificationMethod = value; }
    }

    public string CaptureMethod
    {
      get { return m_CaptureMethod; }
      set	{ m_CaptureMethod = value; }
    }

    /// <summary>
    /// ErrorString is writable like the other properties, so a handler can replace the text before
    /// later readers of the same instance see it.
    /// </summary>
    public string ErrorString
    {
      get { return m_ErrorString; }
      set	{ m_ErrorString = value; }
    }
  }
  #endregion

  #region PaymentErrorHandler
  /// <summary>
  /// Carries only the device and a message for a payment failure, with no amounts or card data; it
  /// has the same shape as BarcodeErrorEventArgs.
  /// </summary>
  public class PaymentErrorEventArgs : EventArgs
  {
    private Device m_Device;
    private string m_Message;

    public PaymentErrorEventArgs(Device device, string message)
    {
      m_Device = device;
      m_Message = message;
    }

    public Device Device 
    {
      get { return m_Device; }
      set	{ m_Device = value; }
    }

    public string Message
    {
      get	{ return m_Message; }
      set	{ m_Message = value; }
    }
  }
  #endregion

    #region PaymentCancelledHandler
  /// <summary>
  /// Has the same fields as PaymentErrorEventArgs; the separate type lets handlers tell a
  /// cancellation from an error by the argument type alone.
  /// </summary>
  public class PaymentCancelledEventArgs : EventArgs
  {
    private Device m_Device;
    private string m_Message;

    public PaymentCancelledEventArgs(Device device, string message)
    {
      m_Device = device;
      m_Message = message;
    }

    public Device Device 
    {
      get { return m_Device; }
      set	{ m_Device = value; }
    }

    public string Message
    {
      get	{ return m_Message; }
      set	{ m_Message = value; }
    }
  }
  #endregion

  #region TokenGeneratedHandler
  /// <summary>
  /// Holds card details for a token event, without transaction, cashback or gratuity amounts, and
  /// adds the card number and the generated token.
  /// </summary>
  public class TokenGeneratedEventArgs : EventArgs
  {
    private Device m_Device;
    /// <summary>
    /// The card number is stored as a string exactly as passed, so leading zeros and any separators
    /// are kept.
    /// </summary>
    private string m_CardNumber;
    private string m_CardExpiryDate;
    private string m_CardIssueNumber;
    private string m_CardStartDate;
    private DateTime m_TransactionDateTime;
    private string m_MerchantNumber;
    private string m_TerminalId;
    private string m_CardSchemeName;
    private decimal m_CardFloorLimit;
    private string m_EftSequenceNumber;
    private string m_AuthorisationCode;
    private string m_CustomerVerificationMethod;
    private string m_CaptureMethod;
    private string m_GeneratedToken;
    
    /// <summary>
    /// Takes fifteen parameters: the device, the card number, the card fields in the same order as
    /// the payment events, and tokenId last.
    /// </summary>
    public TokenGeneratedEventArgs(Device device,
                                    string cardNumber,
                                    string cardExpiryDate,
                                    string cardIssueNumber,
                                    string cardStartDate,
                                    DateTime transactionDateTime,
                                    string merchantNumber,
                                    string terminalId,
                                    string cardSchemeName,
                                    decimal cardFloorLimit,
                                    string eftSequenceNumber,
                                    string authorisationCode,
                                    string customerVerificationMethod,
                                    string captureMethod,
                                    string tokenId)
    {
      m_Device = device;
      m_CardNumber = cardNumber;
      m_CardExpiryDate = cardExpiryDate;
      m_CardIssueNumber = cardIssueNumber;
      m_CardStartDate = cardStartDate;
      m_TransactionDateTime = transactionDateTime;
      m_MerchantNumber = merchantNumber;
      m_TerminalId = terminalId;
      m_CardSchemeName = cardSchemeName;
      m_CardFloorLimit = cardFloorLimit;
      m_EftSequenceNumber = eftSequenceNumber;
      m_AuthorisationCode = authorisationCode;
      m_CustomerVerificationMethod = customerVerificationMethod;
      m_CaptureMethod = captureMethod;
      // The tokenId parameter is stored as GeneratedToken, so the property and the parameter have
      // different names.
      m_GeneratedToken = tokenId;
    }

    public Device Device 
    {
        get { return m_Device; }
        set	{ m_Device = value; }
    }

    public string CardNumber
    {
      get { return m_CardNumber; }
      set	{ m_CardNumber = value; }
    }

    public string CardExpiryDate
    {
      get { return m_CardExpiryDate; }
      set	{ m_CardExpiryDate = value; }
    }

    public string CardIssueNumber
    {
      get { return m_CardIssueNumber; }
      set	{ m_CardIssueNumber = value; }
    }

    public string CardStartDate
    {
      get { return m_CardStartDate; }
      set	{ m_CardStartDate = value; }
    }

    public DateTime TransactionDateTime
    {
      get { return m_TransactionDateTime; }
      set	{ m_TransactionDateTime = value; }
    }

    public string MerchantNumber
    {
      get { return m_MerchantNumber; }
      set	{ m_MerchantNumber = value; }
    }

    public string TerminalId
    {
      get { return m_TerminalId; }
      set	{ m_TerminalId = value; }
    }

    public string CardSchemeName
    {
      get { return m_CardSchemeName; }
      set	{ m_CardSchemeName = value; }
    }

    public decimal CardFloorLimit
    {
      get { return m_CardFloorLimit; }
      set	{ m_CardFloorLimit = value; }
    }

    public string EftSequenceNumber
    {
      get { return m_EftSequenceNumber; }
      set	{ m_EftSequenceNumber = value; }
    }

    public string AuthorisationCode
    {
      get { return m_AuthorisationCode; }
      set	{ m_AuthorisationCode = value; }
    }

    public string CustomerVerificationMethod
    {
      get { return m_CustomerVerificationMethod; }
      set	{ m_CustomerVerificationMethod = value; }
    }

    public string CaptureMethod
    {
      get { return m_CaptureMethod; }
      set	{ m_CaptureMethod = value; }
    }

    /// <summary>
    /// GeneratedToken holds the token string as the raising code passed it; this class neither
    /// creates nor validates it.
    /// </summary>
    public string GeneratedToken
    {
      get { return m_GeneratedToken; }
      set	{ m_GeneratedToken = value; }
    }
  }

  #endregion
}
