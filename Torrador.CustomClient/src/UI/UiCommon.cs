using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Torrador.CustomClient.UI
{
    #region Events Handlers
    /// <summary>
    /// Test Clicked Handler
    /// </summary>
    public delegate void TestClickedHandler(int deviceId);

    /// <summary>
    /// Request Repair Handler
    /// </summary>
    public delegate void RequestRepairHandler();

    /// <summary>
    /// Request Log Handler
    /// </summary>
    public delegate void RequestLogHandler();

    /// <summary>
    /// Extra Configuration Clicked Handler
    /// </summary>
    public delegate void ExtraConfigurationClickedHandler(int deviceId);
    #endregion
}
