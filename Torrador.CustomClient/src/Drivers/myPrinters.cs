/*
 * Imports winspool.drv SetDefaultPrinter, which sets the default printer by name and returns
 * success.
 */
using System.Runtime.InteropServices;

namespace Torrador.CustomClient.Drivers
{
    public static class myPrinters
    {
        [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);
    }
}
