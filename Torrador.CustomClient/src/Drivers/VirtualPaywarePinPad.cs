/*
 * Declares the receipt-ready callback, which passes the sender and its receipt event arguments.
 */
using System.Xml.XPath;
using Torrador.CustomClient.UI;
using System.Net.Sockets;

namespace Torrador.CustomClient.Drivers
{
    #region Events Handlers

    public delegate void PaymentExpressReceiptReadyHandler(object sender, PaymentExpressReceiptReadyEventArgs e);

    #endregion
}
