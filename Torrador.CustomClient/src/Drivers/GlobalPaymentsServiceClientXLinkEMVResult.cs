using Torrador.CustomClient.Drivers.GlobalPayments;

namespace Torrador.CustomClient.Drivers
{
    /// <summary>
    /// The result of an XLink EMV request, as the Global Payments gateway client reads it.
    /// </summary>
    public class GlobalPaymentsServiceClientXLinkEMVResult : GlobalPaymentsServiceClientRes
    {
    }
}
