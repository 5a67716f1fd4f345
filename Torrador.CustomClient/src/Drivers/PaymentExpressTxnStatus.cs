/*
 * Lists the pinpad transaction stage numbers 1 to 8 with display text; GetStatuses builds a new
 * list on every call and keeps no state.
 */
using System;
using System.Collections.Generic;

namespace Torrador.CustomClient.Drivers
{
    public class PaymentExpressTxnStatus
    {
        public Int32 Id { get; set; }
        public String Description { get; set; }

        public PaymentExpressTxnStatus(Int32 dId, String dDescription)
        {
            Id = dId;
            Description = dDescription;
        }

        /// <summary>
        /// The pinpad form compares TxnStatusId with 7, the id listed here as "Verifying
        /// Signature", to decide when to print the merchant receipt.
        /// </summary>
        public static List<PaymentExpressTxnStatus> GetStatuses()
        {
            List<PaymentExpressTxnStatus> lst = new List<PaymentExpressTxnStatus>();
            lst.Add(new PaymentExpressTxnStatus(1, "Idle"));
            lst.Add(new PaymentExpressTxnStatus(2, "Present Or Insert Card"));
            lst.Add(new PaymentExpressTxnStatus(3, "Select Account"));
            lst.Add(new PaymentExpressTxnStatus(4, "Select App"));
            lst.Add(new PaymentExpressTxnStatus(5, "Enter Pin"));
            lst.Add(new PaymentExpressTxnStatus(6, "Processing"));
            lst.Add(new PaymentExpressTxnStatus(7, "Verifying Signature"));
            lst.Add(new PaymentExpressTxnStatus(8, "Display Result"));
            return lst;
        }

    }
}
