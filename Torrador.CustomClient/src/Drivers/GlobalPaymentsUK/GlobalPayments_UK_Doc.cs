/*
 * Holds the data types shared by the GlobalPayments UK driver. These are event arguments for raw
 * messages, connections, errors and ready receipts; a receive buffer holder; a record of one
 * payment's progress; and request classes that turn their fields into the fixed-width text sent to
 * the pinpad. The two forms in this document build a request, call GetString and pass the result
 * to the host's SendMessage. The pinpad form fills a GlobalPaymentsUKPaymentMetaData as replies
 * arrive, and callers read the outcome through PaymentCollectedSuccessfully and GetDeclineMessage.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    #region EventArgs

    public class RawMessageEventArgs : EventArgs
    {
        public RawMessageEventArgs(string message)
        {
            RawMessage = message;
        }
        public string RawMessage { get; set; }
    }

    public class ClientConnectionEventArgs : EventArgs
    {
        public ClientConnectionEventArgs(string ipAddress)
        {
            IpAddress = ipAddress;
        }
        public string IpAddress { get; set; }
    }

    public class HostInfoEventArgs : EventArgs
    {

    }

    public class HostErrorEventArgs : EventArgs
    {
        public HostErrorEventArgs(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; set; }
    }

    #endregion

    #region Misc Classes

    /// <summary>
    /// Raised by the pinpad form for each receipt to print; every call in this document leaves
    /// Width null, and Receipt is fixed at construction.
    /// </summary>
    public class GlobalPaymentsUKReceiptReadyEventArgs : EventArgs
    {
        public string Receipt { get; private set; }
        public int? Width { get; set; }

        public GlobalPaymentsUKReceiptReadyEventArgs(int? iWidth, string iReceipt)
        {
            Receipt = iReceipt;
            Width = iWidth;
        }
    }

    public class GlobalPaymentsUKLoginInfo
    {
        /// <summary>
        /// EPOS Number (or Unique Identifier).  2 digits; zero padded
        /// </summary>
        public int EPosNumber { get; set; }
    }

    /// <summary>
    /// Per-connection receive state: a 65536-byte buffer plus fields for the message being
    /// assembled. Only HeaderBytesLength is given a value (2) here; the other fields start at their
    /// defaults.
    /// </summary>
    public class GlobalPaymentsUKPacket
    {
        private const int BufferLength = 65536;

        public Socket thisSocket;
        public byte[] dataBuffer;
        public string szData;
        public int MessageLength;
        public bool FirstBlockRecieved;
        public int MessageSizeHeader;
        public int HeaderBytesLength;

        public GlobalPaymentsUKPacket()
        {
            this.dataBuffer = new byte[BufferLength];
            HeaderBytesLength = 2;
        }
        /// <summary>
        /// Swaps in a new zeroed array instead of clearing the old one, so code still holding the
        /// previous array keeps its contents.
        /// </summary>
        public void ResetBuffer()
        {
            this.dataBuffer = new byte[BufferLength];
        }
    }

    /// <summary>
    /// Progress and outcome of one payment, created by frmGlobalPaymentsUKPinpad.Initialize and
    /// updated by its reply handler; each response property stays null until the matching reply
    /// arrives.
    /// </summary>
    public class GlobalPaymentsUKPaymentMetaData
    {
        public GlobalPaymentsUKResponseMessagePaymentFinalization FinalizationResponse { get; set; }
        public GlobalPaymentsUKResponseMessagePaymentReversal ReversalResponse { get; set; }
        public GlobalPaymentsUKResponseMessageReceipt Receipt { get; set; }
        public decimal AmountRequested { get; set; }
        public int EPosReference { get; set; }
        public bool Refund { get; set; }
        public bool CardholderNotPresent { get; set; }
        public bool SuccessInitial { get; set; }
        public bool IsCancelled { get; set; }
        public bool SignatureVerificationRequired { get; set; }
        public bool SignatureVerified { get; set; }
        public bool SignatureVerificationReversalSuccess { get; set; }
        public string Error { get; set; }
        public string MerchantReference { get; set; }
        public GlobalPaymentsUKPaymentStep CurrentStep { get; set; }

        /// <summary>
        /// A payment counts only when the first reply succeeded and, if a signature check was asked
        /// for, the signature was confirmed. For example, SuccessInitial true,
        /// SignatureVerificationRequired true and SignatureVerified false gives false.
        /// </summary>
        public bool PaymentCollectedSuccessfully()
        {
            return SuccessInitial && (!SignatureVerificationRequired || SignatureVerified);
        }

        public string GetDeclineMessage()
        {
            if (PaymentCollectedSuccessfully())
            {
                return "";
            }

            // A disconnect or send failure before any Command reply leaves FinalizationResponse
            // null, and Decline is returned then.
            if (!SuccessInitial)
            {
                return FinalizationResponse != null ? FinalizationResponse.GetUserMessage() : "Decline";
            }

            if (ReversalResponse != null)
            {
                ReversalResponse.GetUserMessage();
            }
            // Reached when the first reply succeeded but the signature was not confirmed.
            return "Decline";
        }

        public GlobalPaymentsUKPaymentMetaData()
        {

        }
    }

    #endregion

    #region Requests

    /// <summary>
    /// Base request whose default values describe a chip-and-pin sale; subclasses change
    /// PrivateData to ask for receipts or reports instead.
    /// </summary>
    public class GlobalPaymentsUKPaymentRequest
    {
        public const int PaymentType_Sale = 1;
        public const int PaymentType_Refund = 2;

        public int EPosNumber { get; set; }
        public decimal  Amount { get; set; }
        public string ReturnRep { get; set; }
        public int PaymentMode { get; set; }        
        public GlobalPaymentsUKPaymentMode PaymentType { get; set; }
        public int Currency { get; set; }        
        public string PrivateData { get; set; }        
        public string ImmediateAnswer { get; set; }        
        public string ForceOnline { get; set; }

        public GlobalPaymentsUKPaymentRequest()
        {
            ReturnRep = "1";
            PaymentMode = 0;    //Chip and Pin
            PaymentType = GlobalPaymentsUKPaymentMode.Sale;
            Currency = 826;
            PrivateData = "0000000000";
            ImmediateAnswer = "A010";
            ForceOnline = "B010";
        }

        /// <summary>
        /// The fields are fixed width and concatenated with no separators. For example, EPosNumber
        /// 3 and Amount 12.50 with the defaults give "03" + "00001250" + "1" + "0" +
        /// "1" (a refund "2") + "826" + "0000000000" + "A010" + "B010".
        /// </summary>
        public virtual string GetString()
        {
            string message = "";
            // D2 pads to two digits but does not cut longer values, so 123 stays 123.
            message += EPosNumber.ToString("D2");
            // The amount is sent in hundredths, with the format rounding to a whole number;
            // PadLeft never shortens, so a value with more than eight digits widens the field.
            message += string.Format("{0:0}", Amount * 100).PadLeft(8, '0');
            message += ReturnRep;
            message += Convert.ToString(PaymentMode);
            message += Convert.ToString(PaymentType == GlobalPaymentsUKPaymentMode.Refund ? PaymentType_Refund : PaymentType_Sale);
            message += Currency.ToString();
            // PadRight also never truncates: TICKET becomes TICKET0000, and BANKING becomes
            // BANKING000.
            message += PrivateData.PadRight(10,'0');
            message += ImmediateAnswer;
            message += ForceOnline;
            return message;
        }
    }

    public class GlobalPaymentsUKReceiptRequest : GlobalPaymentsUKPaymentRequest
    {
        /// <summary>
        /// Keeps the sale defaults but sends PrivateData TICKET, padded to TICKET0000; EPosNumber
        /// and Amount stay zero unless the caller sets them.
        /// </summary>
        public GlobalPaymentsUKReceiptRequest()
        {
            this.PrivateData = "TICKET";
        }
    }

    public class GlobalPaymentsUKReportRequest : GlobalPaymentsUKPaymentRequest
    {
        /// <summary>
        /// Carries a report command such as ZBAL in PrivateData; the amount stays 0 and is sent as
        /// 00000000.
        /// </summary>
        public GlobalPaymentsUKReportRequest(int ePosNumber, string command)
        {
            this.EPosNumber = ePosNumber;
            this.PrivateData = command;
        }
    }

    #endregion

}
