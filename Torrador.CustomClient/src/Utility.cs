using System;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Torrador.CustomClient.Configuration;

namespace Torrador.CustomClient
{
    /// <summary>
    /// Shared helpers. The devices file, Gantner devices file, log file and culture are kept per
    /// user in the registry; a file not set there defaults to a file beside the executable.
    /// </summary>
    public static class Utility
    {
        private const string REGISTRY_KEY = @"Software\Torrador\CustomClient";
        private const string REGISTRY_DEVICESFILE = "DevicesFile";
        private const string REGISTRY_GANTNERDEVICESFILE = "GantnerDevicesFile";
        private const string REGISTRY_LOGFILE = "LogFile";
        private const string REGISTRY_CULTURE = "Culture";

        private const string DEFAULT_DEVICESFILE = "Devices.xml";
        private const string DEFAULT_GANTNERDEVICESFILE = "gantner_devices.xml";
        private const string DEFAULT_LOGFILE = "CustomClient.log";

        private static readonly object _logLock = new object();

        #region Registry
        private static string GetRegistryValue(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        private static void SetRegistryValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
            {
                key.SetValue(name, value);
            }
        }

        private static string BesideExecutable(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
        #endregion

        #region Devices file
        public static bool DoesDevicesFileFullNameExistInRegistry()
        {
            return ContainsData(GetRegistryValue(REGISTRY_DEVICESFILE));
        }

        public static bool IsDevicesFileFullNameValidInRegistry()
        {
            return File.Exists(GetRegistryValue(REGISTRY_DEVICESFILE));
        }

        /// <summary>
        /// The file named in the registry, or Devices.xml beside the executable.
        /// </summary>
        public static string GetConfiguredDevicesFileFullName()
        {
            string file = GetRegistryValue(REGISTRY_DEVICESFILE);
            return ContainsData(file) ? file : BesideExecutable(DEFAULT_DEVICESFILE);
        }

        public static string GetDevicesFileName()
        {
            return GetConfiguredDevicesFileFullName();
        }

        public static void SetDevicesFileInRegistry(string file)
        {
            SetRegistryValue(REGISTRY_DEVICESFILE, file);
        }
        #endregion

        #region Gantner devices file
        public static bool DoesGantnerDevicesFileFullNameExistInRegistry()
        {
            return ContainsData(GetRegistryValue(REGISTRY_GANTNERDEVICESFILE));
        }

        public static bool IsGantnerDevicesFileFullNameValidInRegistry()
        {
            return File.Exists(GetRegistryValue(REGISTRY_GANTNERDEVICESFILE));
        }

        /// <summary>
        /// The file named in the registry, or gantner_devices.xml beside the executable.
        /// </summary>
        public static string GetGantnerConfiguredDevicesFileFullName()
        {
            string file = GetRegistryValue(REGISTRY_GANTNERDEVICESFILE);
            return ContainsData(file) ? file : BesideExecutable(DEFAULT_GANTNERDEVICESFILE);
        }

        public static void SetGantnerDevicesFileInRegistry(string file)
        {
            SetRegistryValue(REGISTRY_GANTNERDEVICESFILE, file);
        }
        #endregion

        #region Log file
        public static bool DoesLogFileFullNameExistInRegistry()
        {
            return ContainsData(GetLogFileFullNameFromRegistry());
        }

        /// <summary>
        /// The log file need not exist yet; its folder must.
        /// </summary>
        public static bool IsLogFileFullNameValidInRegistry()
        {
            string file = GetLogFileFullNameFromRegistry();
            return ContainsData(file) && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(file)));
        }

        /// <summary>
        /// The stored path, or an empty string when none is stored.
        /// </summary>
        public static string GetLogFileFullNameFromRegistry()
        {
            return GetRegistryValue(REGISTRY_LOGFILE) ?? string.Empty;
        }

        public static void SetLogFileInRegistry(string file)
        {
            SetRegistryValue(REGISTRY_LOGFILE, file);
        }

        /// <summary>
        /// Appends to the log file named in the registry, or to CustomClient.log beside the
        /// executable.
        /// </summary>
        public static void AddToLogFile(string message)
        {
            string file = GetLogFileFullNameFromRegistry();
            AddToLogFile(ContainsData(file) ? file : BesideExecutable(DEFAULT_LOGFILE), message);
        }

        /// <summary>
        /// Appends one line to the given file. A driver with no log file set logs nothing.
        /// </summary>
        public static void AddToLogFile(string logFile, string message)
        {
            if (!ContainsData(logFile))
                return;

            lock (_logLock)
            {
                File.AppendAllText(logFile, message + Environment.NewLine);
            }
        }
        #endregion

        #region Culture
        /// <summary>
        /// The stored culture name, or the current culture's name when none is stored.
        /// </summary>
        public static string GetClientCulture()
        {
            string culture = GetRegistryValue(REGISTRY_CULTURE);
            return ContainsData(culture) ? culture : Thread.CurrentThread.CurrentCulture.Name;
        }

        public static void SaveClientCultureInRegistry(string cultureName)
        {
            SetRegistryValue(REGISTRY_CULTURE, cultureName);
        }
        #endregion

        /// <summary>
        /// Reads the XML through the devices loader with validation; returns its error message, or
        /// an empty string when the XML is a valid devices file.
        /// </summary>
        public static string ValidateXML(string xml)
        {
            try
            {
                ConfigurationController.GetConfiguredDevices(xml, true);
                return string.Empty;
            }
            catch (ConfigurationException ex)
            {
                return ex.Message;
            }
        }

        public static T Deserialize<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }

        /// <summary>
        /// Each character becomes two upper-case hex digits of its code, so "A1" gives "4131".
        /// </summary>
        public static string ConvertToHex(string ascii)
        {
            StringBuilder hex = new StringBuilder(ascii.Length * 2);
            foreach (char c in ascii)
            {
                hex.Append(((int)c).ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Turns each pair of hex digits into a byte, leaving padBefore zero bytes before and
        /// padAfter zero bytes after the data for the caller to fill.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex, int padBefore, int padAfter)
        {
            byte[] bytes = new byte[padBefore + hex.Length / 2 + padAfter];
            for (int i = 0; i < hex.Length / 2; i++)
            {
                bytes[padBefore + i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static bool DoesPrinterExist(string printer)
        {
            foreach (string installed in PrinterSettings.InstalledPrinters)
            {
                if (string.Equals(installed, printer, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        #region String extensions
        /// <summary>
        /// True when the text holds anything other than white space.
        /// </summary>
        public static bool ContainsData(this string value)
        {
            return !string.IsNullOrEmpty(value) && value.Trim().Length > 0;
        }

        public static string AddSlashForward(this string url)
        {
            return url.EndsWith("/") ? url : url + "/";
        }
        #endregion
    }
}
