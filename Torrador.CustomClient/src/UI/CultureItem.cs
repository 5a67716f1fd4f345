using System.Globalization;

namespace Torrador.CustomClient.UI
{
    /// <summary>
    /// One entry of the culture list; DisplayName is what the list shows.
    /// </summary>
    public class CultureItem
    {
        public CultureInfo CultureInfo { get; set; }
        public string DisplayName { get; set; }
    }
}
