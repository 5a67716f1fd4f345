/*
 * Exposes entries of the application's appSettings section as typed, read-only static values:
 * strings pass through unchanged, numbers go through Convert.ToInt32, and flags are true only for
 * Y or y. Nothing is stored in this class; each getter looks up its key on every read, so callers
 * see whatever ConfigurationManager returns at that moment.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace Torrador.CustomClient.Configuration
{
    public static class AppConfiguration
    {
        public static string CommunicationMethod
        {
            // Returns null when the key is absent; there is no default value.
            get { return ConfigurationManager.AppSettings["CommunicationMethod"]; }
        }

        public static string FileTransferInputPath
        {
            get { return ConfigurationManager.AppSettings["FileTransferInputPath"]; }
        }

        public static string FileTransferOutputPath
        {
            get { return ConfigurationManager.AppSettings["FileTransferOutputPath"]; }
        }

        public static int FilesystemRefreshInterval
        {
            // A missing key gives null, which Convert.ToInt32 turns into 0; an empty or
            // non-numeric value such as "5s" throws FormatException instead.
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["FilesystemRefreshInterval"]); }
        }

        public static bool ConnectionTestEnabled
        {
            get 
            {
                string config = ConfigurationManager.AppSettings["ConnectionTestEnabled"];

                // Only an exact Y or y counts as true; "Yes", "true", "1", an empty value or a
                // missing key all yield false. The other flag getters use the same rule.
                if (config == "Y" || config == "y")
                    return true;
                else
                    return false;
            }
        }

        public static int ConnectionTestInterval
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["ConnectionTestInterval"]); }
        }

        public static bool FileCleardownEnabled
        {
            get 
            {
                string config = ConfigurationManager.AppSettings["FileCleardownEnabled"];

                if (config == "Y" || config == "y")
                    return true;
                else
                    return false;
            }
        }

        public static int FileCleardownInterval
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["FileCleardownInterval"]); }
        }

        public static bool ShowTooltipStartup
        {
            get 
            {
                string config = ConfigurationManager.AppSettings["ShowTooltipStartup"];

                if (config == "Y" || config == "y")
                    return true;
                else
                    return false;
            }
        }


        public static bool ShowTooltipConnected
        {
            get 
            {
                string config = ConfigurationManager.AppSettings["ShowTooltipConnected"];

                if (config == "Y" || config == "y")
                    return true;
                else
                    return false;
            }
        }

        public static bool ShowTooltipDisconnected
        {
            get 
            {
                string config = ConfigurationManager.AppSettings["ShowTooltipDisconnected"];

                if (config == "Y" || config == "y")
                    return true;
                else
                    return false;
            }
        }

        public static int MaxMessageSize
        {
            get
            {
                string config = ConfigurationManager.AppSettings["MaxMessageSize"];

                // Unlike the other numeric getters, this one maps an empty value, as well as a
                // missing one, to 0 rather than throwing.
                if (string.IsNullOrEmpty(config))
                {
                    return 0;
                }

                return Convert.ToInt32(config);
            }
        }

        public static bool DisableTestingTillDrawer
        {
            get
            {
                string config = ConfigurationManager.AppSettings["DisableTestingTillDrawer"];

                // Same Y/y rule as the other flags, so an absent key returns false.
                if (config == "Y" || config == "y") { return true; }
                
                return false;
            }
        }
    }
}
