/*
 * Holds a fixed table of pinpad response codes with human-readable text and looks a code up in it.
 * GetCodes builds a new list on every call, and GetDescription scans that list, so neither keeps
 * any state between calls.
 */
using System;
using System.Collections.Generic;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressResponseCode
    {
        public String Code { get; set; }
        public String Description { get; set; }

        public PaymentExpressResponseCode(String sCode, String sDescription)
        {
            Code = sCode;
            Description = sDescription;
        }

        /// <summary>
        /// Entries stay in insertion order, which matters because the lookup stops at the first
        /// match: "PD" is added twice, and GetDescription only ever returns the shorter text added
        /// first.
        /// </summary>
        public static List<PaymentExpressResponseCode> GetCodes()
        {
            List<PaymentExpressResponseCode> lst = new List<PaymentExpressResponseCode>();
            lst.Add(new PaymentExpressResponseCode("P7", "Invalid Transaction Type."));
            lst.Add(new PaymentExpressResponseCode("P8", "HIT User Key not matched."));
            lst.Add(new PaymentExpressResponseCode("P9", "Station Prefix configured for Station, but not matched with input."));
            lst.Add(new PaymentExpressResponseCode("PB", "Please check internet connectivity to the pinpad. Try a do a manual logon"));
            lst.Add(new PaymentExpressResponseCode("PC", "Existing Request In progress."));
            lst.Add(new PaymentExpressResponseCode("PD", "SCR HIT Transmit Error"));
            lst.Add(new PaymentExpressResponseCode("PG", "Please check internet connectivity to the pinpad. Try a do a manual logon."));
            lst.Add(new PaymentExpressResponseCode("PH", "HITUserID not matched"));
            lst.Add(new PaymentExpressResponseCode("PD", "SCRHIT Transmit Error - Server or network issue. Perform a logon and the terminal may re-establish communication if possible."));
            lst.Add(new PaymentExpressResponseCode("PE", "SCRHIT Transmit Error 2 - Server or network issue. Perform a logon and the terminal may re-establish communication if possible"));
            lst.Add(new PaymentExpressResponseCode("PF", "SCRHIT Transmit Error 3 -Server or network issue. Perform a logon and the terminal may re-establish communication if possible."));

            return lst;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so "pd" does not match "PD". A null or
        /// unlisted code matches nothing and falls through to "Unknown" rather than throwing.
        /// </summary>
        public static String GetDescription(String code)
        {
            var lst = PaymentExpressResponseCode.GetCodes();
            foreach (var i in lst)
            {
                if (i.Code == code)
                {
                    return i.Description;
                }
            }
            return "Unknown";
        }
    }
}
