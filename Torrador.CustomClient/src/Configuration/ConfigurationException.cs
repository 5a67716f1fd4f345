/*
 * Declares an internal exception for configuration errors that carries only a message and adds
 * nothing to Exception.
 */
using System;
using System.Configuration;
using System.Security;
using System.Xml.Serialization;
using Torrador.CustomClient.Drivers;
using Torrador.CustomClient.UI;
using System.Xml.XPath;
using Torrador.CustomClient.Drivers.MonerisCloud;

namespace Torrador.CustomClient.Configuration
{
    class ConfigurationException : Exception
    {
        public ConfigurationException(string message)
            : base(message)
        {
        }
    }
}
