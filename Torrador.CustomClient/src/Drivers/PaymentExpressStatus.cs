/*
 * Defines the pinpad transaction status ids and their display descriptions; the payment driver
 * treats id 6 as the completed state.
 */
using System;
using System.Collections.Generic;


namespace Torrador.CustomClient.Drivers
{
    [Serializable]
    public class PaymentExpressStatus
    {
        public int Id { get; set; }
        public string Description { get; set; }

        public PaymentExpressStatus(int dId, string dDescription)
        {
            this.Id = dId;
            this.Description = dDescription;
        }

        /// <summary>
        /// Builds a new list on each call. Ids 2 and 3 share the same description, so a description
        /// does not identify a single id.
        /// </summary>
        public static List<PaymentExpressStatus> GetStatuses()
        {
            return new List<PaymentExpressStatus>() 
            { 
                new PaymentExpressStatus(1, "Initiating"),
                new PaymentExpressStatus(2, "Transaction Started"),
                new PaymentExpressStatus(3, "Transaction Started"),
                new PaymentExpressStatus(4, "Processing"),
                new PaymentExpressStatus(5, "Authenticating"),
                new PaymentExpressStatus(6, "Transaction Completed"),
            };
        }
    }
}
