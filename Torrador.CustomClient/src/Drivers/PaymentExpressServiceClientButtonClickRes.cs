/*
 * Turns the gateway's XML reply to a button press into an object holding its transaction type,
 * reference, success text and response code. GetFromString parses the text and reads each element
 * under the Scr root through ReadNodeString, which decides whether a missing element is an error
 * or an empty value.
 */
using System;
using System.Linq;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressServiceClientButtonClickRes
    {
        public String TxnType { get; set; }
        public String TxnRef { get; set; }
        public String Success { get; set; }
        public String RC { get; set; }

        public static PaymentExpressServiceClientButtonClickRes GetFromString(String data)
        {
            var doc = new System.Xml.XmlDocument();
            // Any XML load failure is rethrown as a plain Exception whose message starts with
            // "Error parse response from pinpad.", so callers see one exception type for
            // unreadable replies.
            try { doc.LoadXml(data); }
            catch (Exception ex) { throw new Exception("Error parse response from pinpad. " + ex.Message); }
            var root = doc.SelectSingleNode("Scr");
            // A well-formed reply whose root element is not Scr gives null instead of an
            // exception.
            if (root == null)
                return null;

            var pp = new PaymentExpressServiceClientButtonClickRes();
            // TxnType and TxnRef are required and throw, for example, "TxnType not found" when
            // absent; Success and RC become "" when missing.
            pp.TxnType = ReadNodeString(root, "TxnType");
            pp.TxnRef = ReadNodeString(root, "TxnRef");
            pp.Success = ReadNodeString(root, "Success", false);
            pp.RC = ReadNodeString(root, "RC", false);
            return pp;
        }

        /// <summary>
        /// Returns the element's InnerText, "" for a missing optional element, or throws "{node}
        /// not found" for a missing required one.
        /// </summary>
        private static String ReadNodeString(System.Xml.XmlNode doc, String node, Boolean validateNode = true)
        {
            var x = doc.SelectSingleNode(node);
            if (validateNode && x == null)
                throw new Exception(String.Format("{0} not found", node));
            else if (x != null)
                return x.InnerText;
            return "";
        }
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
}
