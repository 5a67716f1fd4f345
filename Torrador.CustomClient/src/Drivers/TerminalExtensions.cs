/*
 * Extension methods that interpret a TerminalReceipt: they classify it as errored, completed,
 * approved, cancelled, timed out or needing initialization, rebuild its transaction timestamp, and
 * dump its fields as tab-separated text. Approval needs a zero error code, a Completed flag that
 * parses as true, and a numeric response code. The cancel, timeout and initialization checks act
 * only on PosPad errors, and read the number after the colon in the error message through
 * GetPosPadError, which throws if the message is not in that form.
 */
namespace Torrador.CustomClient.Drivers
{
    using System;
    using System.Collections.Generic;
    using Nst;

    public static class TerminalExtensions
    {
        public static bool HasErrored(this TerminalReceipt receipt)
        {
            // Any nonzero underlying value counts as an error, whichever enum member it is.
            return (int)receipt.ErrorCode != 0;
        }

        public static bool IsTransactionApproved(this TerminalReceipt receipt)
        {
            if (!HasErrored(receipt) && HasCompleted(receipt))
            {
                int response;
                // Only codes 0 to 49 approve. For example, "027" parses to 27 and is approved,
                // while "50" is declined.
                if (int.TryParse(receipt.ResponseCode, out response))
                {
                    if (response >= 0 && response <= 49)
                    {
                        return true;
                    }

                    return false;
                }

                // A non-numeric code on a completed, error-free receipt throws rather than
                // returning false, so callers must be ready to catch.
                throw new Exception(string.Format("Invalid response code {0} received", receipt.ResponseCode));
            }

            return false;
        }

        public static bool CancelKeyPressed(this TerminalReceipt receipt)
        {
            // The && short-circuits, so the message is parsed only for PosPad errors. For those, a
            // message without exactly one colon throws instead of returning false.
            return receipt.ErrorCode == TerminalException.ErrorCodes.PosPad && GetPosPadError(receipt.ErrorMessage) == 401;
        }

        public static bool HasTimedout(this TerminalReceipt receipt)
        {
            return receipt.ErrorCode == TerminalException.ErrorCodes.PosPad && GetPosPadError(receipt.ErrorMessage) == 400;
        }

        public static bool RequiresInitialization(this TerminalReceipt receipt)
        {
            // The list is rebuilt on every call. A match needs an exact number among these four.
            List<int> initializationRequired = new List<int>();
            initializationRequired.Add(160);
            initializationRequired.Add(150);
            initializationRequired.Add(151);
            initializationRequired.Add(613);

            if (receipt.ErrorCode == TerminalException.ErrorCodes.PosPad)
            {
                int posPadError = GetPosPadError(receipt.ErrorMessage);

                return initializationRequired.Contains(posPadError);
            }

            return false;
        }

        public static DateTime? GetTransDateTime(this TerminalReceipt receipt)
        {
            DateTime? transDateTime = null;

            // Expects TransDate as year-month-day separated by hyphens and TransTime as
            // hours:minutes:seconds. Missing parts or non-numeric text throw.
            if (!string.IsNullOrEmpty(receipt.TransDate) && !string.IsNullOrEmpty(receipt.TransTime))
            {
                string[] dateRecord = receipt.TransDate.Split('-');
                string[] timeRecord = receipt.TransTime.Split(':');

                transDateTime = new DateTime(Convert.ToInt32(dateRecord.GetValue(0)), // Year
                     Convert.ToInt32(dateRecord.GetValue(1)), // Month
                       Convert.ToInt32(dateRecord.GetValue(2)));  // Day

                // The time is added as offsets, so an hour value above 23 rolls into the next day
                // instead of throwing.
                transDateTime = transDateTime.Value.AddHours(Convert.ToInt32(timeRecord.GetValue(0)));
                transDateTime = transDateTime.Value.AddMinutes(Convert.ToInt32(timeRecord.GetValue(1)));
                transDateTime = transDateTime.Value.AddSeconds(Convert.ToInt32(timeRecord.GetValue(2)));
            }

            return transDateTime;
        }

        public static string Serialize(this TerminalReceipt receipt)
        {
            string receiptDetails = "";

            // Assignment replaces the empty initial value. The first line right-aligns the label
            // and numeric code in 20 characters, then looks up the code's text.
            receiptDetails = ("Error Code:" + ((int)receipt.ErrorCode)).PadLeft(20) + "\t" + TerminalException.GetErrorMessage(receipt.ErrorCode) + "\r\n";
            receiptDetails += "---Error Code:\t" + receipt.ErrorCode.ToString() + "\r\n" +
                "---Error Message:\t" + receipt.ErrorMessage + "\r\n";

            // PadLeft never truncates, so labels of 20 characters or more, tab included, are kept
            // as is and their values fall out of column.
            receiptDetails += "ResponseCode:\t".PadLeft(20) + receipt.ResponseCode + "\r\n" +
                       "Message:\t".PadLeft(20) + receipt.Message + "\r\n" +
                       "Receipt ID:\t".PadLeft(20) + receipt.OrderId + "\r\n" +
                       "Echo Data:\t".PadLeft(20) + receipt.EchoData + "\r\n" +
                       "SAF Count:\t".PadLeft(20) + receipt.SafCount + "\r\n" +
                       "Auth Code:\t".PadLeft(20) + receipt.AuthCode + "\r\n" +
                       "Transaction Number:\t".PadLeft(20) + receipt.TransactionNo + "\r\n" +
                        "Account Type:\t".PadLeft(20) + receipt.AccountType + "\r\n" +
                       "Transaction Date:\t".PadLeft(20) + receipt.TransDate + "\r\n" +
                       "Transaction Time:\t".PadLeft(20) + receipt.TransTime + "\r\n" +
                       "Transaction Type:\t".PadLeft(20) + receipt.TransType + "\r\n" +
                       "Reference Number:\t".PadLeft(20) + receipt.RefNum + "\r\n" +
                       "Iso Code:\t".PadLeft(20) + receipt.IsoCode + "\r\n" +
                        "Amount:\t".PadLeft(20) + receipt.Amount + "\r\n" +
                        "Pan:\t".PadLeft(20) + receipt.Pan + "\r\n" +
                        "*******EMV********\t".PadLeft(20) + receipt.ReceiptId + "\r\n" +
                        "EMV Data1:\t".PadLeft(20) + receipt.MCEmvData1 + "\r\n" +
                        "EMV Data2:\t".PadLeft(20) + receipt.MCEmvData2 + "\r\n" +
                        "EMV Data3:\t".PadLeft(20) + receipt.MCEmvData3 + "\r\n" +
                        "APP Preferred Name:\t".PadLeft(20) + receipt.AppPreferredName + "\r\n" +
                        "APP Label:\t".PadLeft(20) + receipt.AppLabel + "\r\n" +
                        "Card Type:\t".PadLeft(20) + receipt.CardType + "\r\n" +
                        "Card Plan:\t".PadLeft(20) + receipt.CardPlan + "\r\n" +
                        "AID:\t".PadLeft(20) + receipt.Aid + "\r\n" +
                        "Pan Entry:\t".PadLeft(20) + receipt.PanEntry + "\r\n" +
                        "ARQC:\t".PadLeft(20) + receipt.ARQC + "\r\n" +
                        "TVR ARQC:\t".PadLeft(20) + receipt.TvrARQC + "\r\n" +
                        "TC ACC:\t".PadLeft(20) + receipt.TCACC + "\r\n" +
                        "TVR TC ACC:\t".PadLeft(20) + receipt.TvrTCACC + "\r\n" +
                        "CVM INDICATOR/PAN_ENTRY:\t".PadLeft(20) + receipt.CvmIndicator + "\r\n";

            return receiptDetails;
        }

        public static bool HasCompleted(this TerminalReceipt receipt)
        {
            // Null or empty gives false. Convert.ToBoolean accepts "true" or "false" in any case
            // and throws FormatException on other text.
            return !string.IsNullOrEmpty(receipt.Completed) && Convert.ToBoolean(receipt.Completed);
        }

        public static int GetPosPadError(string message)
        {
            string[] messageArray = message.Split(':');

            int posPadError;
            // Requires exactly one colon. For example, "PosPad: 401" splits into two parts, and "
            // 401" trims to 401. A message with two colons throws.
            if (messageArray.GetLength(0) == 2)
            {
                try
                {
                    posPadError = Convert.ToInt32(((string)messageArray.GetValue(1)).Trim());
                }
                catch (Exception ex)
                {
                    // Wraps a conversion failure, keeping the full message and the inner error
                    // text, but not the original exception object.
                    throw new Exception(string.Format("Unable to process PosPad Error {0}: {1}", message, ex.Message));
                }
            }
            else
            {
                throw new Exception("Unable to retrieve PosPadError");
            }

            return posPadError;
        }

        /// <summary>
        /// This list is public, static and mutable, so it is shared by all callers. The codes are
        /// stored as plain strings such as "5", not zero-padded.
        /// </summary>
        public static List<string> Iso_NotApproved = new List<string>
        {
            "5", 
            "51",
            "54",
            "55",
            "57",
            "58",
            "61",
            "62",
            "65",
            "75",
            "82",
            "92"
        };
    }
}
