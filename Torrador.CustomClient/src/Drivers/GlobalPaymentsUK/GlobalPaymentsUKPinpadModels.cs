using System.Xml.XPath;
using System.Xml.Serialization;

namespace Torrador.CustomClient.Drivers.GlobalPaymentsUK
{
    #region Enums
    /// <summary>
    /// Defines the types of Transaction responses that can be returned by the Pinpad When _processing a
    /// transaction.
    /// </summary>
    /// 
    public enum GlobalPaymentsUKResponseMessageType
    {
        /// <summary>
        /// Implicit values start at 0 in declaration order; add members only at the end if the
        /// numbers are stored or compared.
        /// </summary>
        PaymentFinalization,
        PaymentProgress,
        Broadcast,
        Receipt,
        Reversal,
        Command
    }
    public enum GlobalPaymentsUKPaymentMode
    {
        Sale,
        Refund
    }
    /// <summary>
    /// Steps in order from Started to Finished, numbered 0 to 3.
    /// </summary>
    public enum GlobalPaymentsUKPaymentStep
    {
        Started,
        SignatureVerifiction,
        CardHolderCopyPrompt,
        Finished
    }
    #endregion


}
