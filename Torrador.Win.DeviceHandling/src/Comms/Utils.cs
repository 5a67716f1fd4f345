/*
 * Loads a communicator at run time and formats sizes. BuildMessagingCommunicator finds the
 * messaging DLL in the application base folder, loads it by path, and creates the named type with
 * three constructor arguments cast to CommunicatorBase. FormatKb is an extension on long that
 * turns a byte count into a KB string.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace Torrador.Win.DeviceHandling.Comms
{
    public static class Utils
    {
        public const string MSG_SRV_NAME = "Torrador.Win.DeviceHandling.Comms.dll";
        public const string MSG_TYPE_NAME = "Torrador.Win.DeviceHandling.Comms.MessageServiceCommunicator";

        public static CommunicatorBase BuildMessagingCommunicator(string internalName, string connectTO, Control parentForm)
        {
            string libPath = Path.Combine((string)AppDomain.CurrentDomain.GetData("APPBASE"), MSG_SRV_NAME);
            // A missing file raises FileNotFoundException before the try block, so the catch below
            // never rewraps it.
            if (!File.Exists(libPath))
            {
                throw new FileNotFoundException("Messaging module is not installed." + libPath +". Please contact system administrator", libPath);
            }
            try
            {
                Assembly assem = Assembly.LoadFrom(libPath);
                Type commType = assem.GetType(MSG_TYPE_NAME);
                // We do not need to store it—the AppDomain keeps an internal cache.
                object[] args = new object[] { internalName, connectTO, parentForm };
                // The three arguments must match a constructor of the loaded type. Any failure to
                // load, look up, construct or cast, including a null type from GetType, surfaces
                // as the generic Exception below.
                return (CommunicatorBase)Activator.CreateInstance(commType, args);
            }
            catch (Exception ex)
            {
                string innerErrs = ex.Message;
                if (ex.InnerException != null) innerErrs += ex.InnerException.Message;
                throw new Exception("Error loading messaging module. You might not have enough permission or the module is not installed." + innerErrs);
            }
        }

        public static string FormatKb(this long size)
        { 
            // Divides by 1024 and keeps up to two decimals in the current culture, e.g. 1536 gives
            // "1.5 KB" and 1000 gives "0.98 KB".
            return string.Format("{0:0.##} KB", decimal.Divide((decimal)size, 1024));
        }
    }
}
