/*
 * Parses the gateway's XML reply to a start or status request into
 * PaymentExpressServiceClientStatusRes, with an optional nested
 * PaymentExpressServiceClientStatusResultRes for the Result element. GetFromString reads each
 * child of the Scr root through three helpers: ReadNodeString for text, ReadNodeInt for numbers
 * and ReadButtonEnabled for the en attribute on button elements. Only TxnType, TxnRef and, when
 * Result is present, its RC element are required. Every other field falls back to "" or null, and
 * the raw reply text is kept beside the parsed fields.
 */
using System;
using System.Linq;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressServiceClientStatusRes
    {
        public String TxnType { get; set; }
        /// <summary>
        /// The Int32? fields are null when the element is missing or has no text, which callers can
        /// tell apart from zero.
        /// </summary>
        public Int32? StatusId { get; set; }
        public Int32? TxnStatusId { get; set; }
        /// <summary>
        /// Stays null when the reply has no Complete element; the pinpad form treats null and 1
        /// alike as a finished transaction.
        /// </summary>
        public Int32? Complete { get; set; }
        public String Reco { get; set; }
        public Int32? Tmo { get; set; }
        public String TxnRef { get; set; }
        public String DL1 { get; set; }
        public String DL2 { get; set; }
        public String B1 { get; set; }
        public String B2 { get; set; }
        public Boolean B1Enabled { get; set; }
        public Boolean B2Enabled { get; set; }
        public Int32? RcptW { get; set; }
        public String Rcpt { get; set; }

        public PaymentExpressServiceClientStatusResultRes Result { get; set; }

        /// <summary>
        /// Unparsed reply text. The pinpad form stores it as MerchantReceiptResponse once it has
        /// printed a receipt.
        /// </summary>
        public String XmlData { get; set; }

        public static PaymentExpressServiceClientStatusRes GetFromString(String data)
        {
            var doc = new System.Xml.XmlDocument();
            try { doc.LoadXml(data); }
            catch (Exception ex) { throw new Exception("Error parse response from pinpad. " + ex.Message); }
            var root = doc.SelectSingleNode("Scr");
            if (root == null)
                return null;

            var pp = new PaymentExpressServiceClientStatusRes();
            pp.XmlData = data;
            pp.TxnType = ReadNodeString(root, "TxnType");
            pp.StatusId = ReadNodeInt(root, "StatusId", false);
            pp.TxnStatusId = ReadNodeInt(root, "TxnStatusId", false);
            pp.Complete = ReadNodeInt(root, "Complete", false);
            // The XML element is spelled ReCo, while the property is Reco.
            pp.Reco = ReadNodeString(root, "ReCo", false);
            pp.Tmo = ReadNodeInt(root, "Tmo", false);
            pp.TxnRef = ReadNodeString(root, "TxnRef");
            pp.DL1 = ReadNodeString(root, "DL1", false);
            pp.DL2 = ReadNodeString(root, "DL2", false);
            pp.B1 = ReadNodeString(root, "B1", false);
            pp.B2 = ReadNodeString(root, "B2", false);
            // B1 and B2 are each read twice: their text becomes the button caption, and their en
            // attribute becomes the visibility flag.
            pp.B1Enabled = ReadButtonEnabled(root, "B1");
            pp.B2Enabled = ReadButtonEnabled(root, "B2");
            pp.RcptW = ReadNodeInt(root, "RcptW", false);
            pp.Rcpt = ReadNodeString(root, "Rcpt", false);

            // Result is optional. Without it the Result property stays null, so its fields, RC and
            // MID included, are unavailable.
            var result = root.SelectSingleNode("Result");
            if (result != null)
            {
                var res = new PaymentExpressServiceClientStatusResultRes();
                res.AC = ReadNodeString(result, "AC", false);
                res.AP = ReadNodeInt(result, "AP", false);
                res.CN = ReadNodeString(result, "CN", false);
                res.Complete = ReadNodeInt(result, "Complete", false);
                res.CT = ReadNodeString(result, "CT", false);
                res.DS = ReadNodeString(result, "DS", false);
                res.DS_TZ = ReadNodeString(result, "DS_TZ", false);
                res.DT = ReadNodeString(result, "DT", false);
                res.DT_TZ = ReadNodeString(result, "DT_TZ", false);
                res.PIX = ReadNodeString(result, "PIX", false);
                res.RID = ReadNodeString(result, "RID", false);
                res.RRN = ReadNodeString(result, "RRN", false);
                // RC is the only required element inside Result, so a Result element without RC
                // makes the whole parse throw "RC not found".
                res.RC = ReadNodeString(result, "RC");
                res.RT = ReadNodeString(result, "RT", false);
                res.RTT = ReadNodeString(result, "RTT", false);
                res.ST = ReadNodeString(result, "ST", false);
                res.TR = ReadNodeString(result, "TR", false);
                res.DBID = ReadNodeString(result, "DBID", false);
                res.MID = ReadNodeString(result, "MID", false);

                pp.Result = res;
            }

            return pp;
        }

        private static String ReadNodeString(System.Xml.XmlNode doc, String node, Boolean validateNode = true)
        {
            var x = doc.SelectSingleNode(node);
            if (validateNode && x == null)
                throw new Exception(String.Format("{0} not found", node));
            else if (x != null)
                return x.InnerText;
            return "";
        }
        /// <summary>
        /// Text for which ContainsData is false gives null; a missing optional element yields ""
        /// here. Otherwise the text must parse as Int32: "30" gives 30, while "abc" under Tmo
        /// throws "Error converting abc to integer. Item Tmo".
        /// </summary>
        private static Int32? ReadNodeInt(System.Xml.XmlNode doc, String node, Boolean validateNode = true)
        {
            var txt = ReadNodeString(doc, node, validateNode);
            if (txt.ContainsData())
            {
                int val = 0;
                bool result = int.TryParse(txt, out val);
                if (result)
                    return val;
                else
                    throw new Exception(String.Format("Error converting {0} to integer. Item {1}", txt, node));
            }
            else
                return null;
        }
        /// <summary>
        /// True only when the element exists and carries en="1". A missing element or attribute
        /// raises a NullReferenceException inside the try, and the catch turns it into false; any
        /// other value, such as en="0", is also false.
        /// </summary>
        private static Boolean ReadButtonEnabled(System.Xml.XmlNode doc, String node)
        {
            try
            {
                var xml = doc.SelectSingleNode(node);
                var a = xml.Attributes.GetNamedItem("en");
                if (a.Value == "1")
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

    }

    public class PaymentExpressServiceClientStatusResultRes
    {
        public String AC { get; set; }
        public Int32? AP { get; set; }
        public String CN { get; set; }
        public Int32? Complete { get; set; }
        public String CT { get; set; }
        public String DS { get; set; }
        public String DS_TZ { get; set; }
        public String DT { get; set; }
        public String DT_TZ { get; set; }
        public String PIX { get; set; }
        public String RID { get; set; }
        public String RRN { get; set; }
        public String RC { get; set; }
        public String RT { get; set; }
        public String RTT { get; set; }
        public String ST { get; set; }
        public String TR { get; set; }
        public String DBID { get; set; }

        public String MID { get; set; }

        /// <summary>
        /// Returns "" when MID was never set, so callers always get a non-null string.
        /// </summary>
        public String GetMID()
        {
            if (MID != null)
                return MID;
            return "";
        }
    }
}
