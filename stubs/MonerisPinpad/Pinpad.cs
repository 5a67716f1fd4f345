// STAND-IN for the Moneris serial pinpad (the device the Nst SDK talks to on its COM port), which
// can't be had here. It reads the SDK stand-in's request lines ("INIT store host", "KEYEXCHANGE",
// "PURCHASE|REFUND|PURCHASECORRECTION|PREAUTHCOMPLETION orderId transactionNo amount") and answers
// each with one line of receipt fields, "Name=Value|Name=Value...". The answer comes from the
// request and from the card the operator presents: the amount's cents give the response code
// (.00-.49 approved, .50-.96 declined, .97 pad needs initialising, .98 cancel key, .99 prompt timed
// out), a card set to "declined" declines everything, and the cardholder's language is put on the
// receipt. An undated pad leaves the receipt's date empty.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace MonerisPinpad
{
    public class Pinpad
    {
        private int _refNo;
        public string Language = "English";
        public bool CardDeclined;
        public bool Undated;
        public Action<string> Received = delegate { };

        /// <summary>Answers request lines until the reader ends.</summary>
        public void Run(TextReader reader, TextWriter writer)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                Received(line);
                writer.Write(Answer(line) + "\n");
                writer.Flush();
            }
        }

        public string Answer(string request)
        {
            string[] words = request.Split(' ');
            if (words[0] == "INIT")
                return "READY";
            if (words[0] == "KEYEXCHANGE")
                return "ErrorCode=Success|Completed=true|Message=KEYS EXCHANGED";
            decimal amount;
            if (words.Length < 4 || !decimal.TryParse(words[3], NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                return "ErrorCode=PosPad|ErrorMessage=PosPad: 101";
            int cents = (int)(amount * 100) % 100;
            if (cents >= 97)
                return "ErrorCode=PosPad|ErrorMessage=PosPad: " + (cents == 99 ? 400 : cents == 98 ? 401 : 160) + "|Lang=" + Language;
            string code = CardDeclined ? "051" : cents.ToString("D3");
            bool approved = int.Parse(code) < 50;
            string refNo = Interlocked.Increment(ref _refNo).ToString("D8");
            return "Completed=true|ResponseCode=" + code + "|IsoCode=" + (approved ? "00" : "05") + "|Message=" + (approved ? "APPROVED" : "DECLINED")
                + "|AuthCode=" + (approved ? "M" + refNo.Substring(2) : "") + "|RefNum=" + refNo + "|CardType=V|AccountType=4|Pan=" + (4000 + _refNo % 1000)
                + "|PanEntry=C|CvmIndicator=P|AppLabel=VISA CREDIT|Aid=A0000000031010|Lang=" + Language + (Undated ? "|TransDate=" : "");
        }
    }
}
