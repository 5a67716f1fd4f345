/*
 * Stores the device list as a small XML file. GetDevices reads each child of the first Devices
 * element into a DeviceEntity, using the element name as the device type. UpdateStore writes the
 * same shape back and replaces the whole file. readDevice and UpdateStore must use the same
 * element names, Id, IpAddress and Port, for a saved list to load again.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Torrador.Win.DeviceHandling.Gantner.Enums;
using Torrador.Win.DeviceHandling.Gantner.Entities;

namespace Torrador.Win.DeviceHandling.Gantner
{
    public class ConfigurationStore
    {
        private const string Node_Devices = "Devices";
        
        public static List<DeviceEntity> GetDevices(string configFile)
        {
            try
            {
                // A missing file throws and the exception is wrapped below. An empty file gives an
                // empty list without any parsing.
                string text = File.ReadAllText(configFile);
                List<DeviceEntity> devices = new List<DeviceEntity>();
                if (string.IsNullOrEmpty(text))
                {
                    return devices;
                }

                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTDs named in the file are not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(text);

                // Only the first Devices element is read, and each of its child nodes becomes one
                // device. If that element is absent, the lookup fails and the exception is wrapped
                // below.
                foreach (XmlNode node in doc.GetElementsByTagName(Node_Devices)[0].ChildNodes)
                {
                    DeviceEntity deviceEnt = readDevice(node);
                    devices.Add(deviceEnt);
                }
                
                return devices;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message holds the file path
                // and the original message. This includes a bad port or an unknown device type
                // from readDevice.
                throw new Exception(string.Format("Error reading GAT configuration from file {0}. Error:{1}", configFile, ex.Message));
            }
        }

        public static void UpdateStore(IEnumerable<DeviceEntity> devices, string configFile)
        {
            // The text is built by concatenation. A GATAccess device with Id D1 and port 8000
            // becomes <GATAccess><Id>D1</Id><IpAddress>…</IpAddress><Port>8000</Port></GATAccess>,
            // and an empty list gives <Devices></Devices>.
            string xml = string.Format("<{0}>", Node_Devices);
            foreach (DeviceEntity device in devices)
            {
                string deviceType = Enum.GetName(typeof(ManagedDeviceType), device.DeviceType);
                xml += string.Format("<{0}>", deviceType);
                xml += string.Format("<Id>{0}</Id>", device.DeviceId);
                xml += string.Format("<IpAddress>{0}</IpAddress>", device.RemoteLocation);
                xml += string.Format("<Port>{0}</Port>", device.Port);
                xml += string.Format("</{0}>", deviceType);
            }
            xml += string.Format("</{0}>", Node_Devices);

            // Overwrites the whole file.
            File.WriteAllText(configFile, xml);
        }

        private static DeviceEntity readDevice(XmlNode node)
        {
            // The element name is the device type, which matches what UpdateStore writes. Id,
            // IpAddress and Port must be present as child elements.
            string deviceTypeString = node.LocalName;
            string deviceId = node.SelectSingleNode("Id").InnerText;
            string ipAddress = node.SelectSingleNode("IpAddress").InnerText;
            string portText = node.SelectSingleNode("Port").InnerText;
            int port = 0;
            // An empty Port gives 0. Non-numeric text such as "80a" throws.
            if (!string.IsNullOrEmpty(portText))
            {
                if (!int.TryParse(portText, out port))
                {
                    throw new Exception(string.Format("GAT Device Error: Invalid Port '{0}'. Must be numeric", portText));
                }
            }
            
            ManagedDeviceType deviceType;
            // Only names defined in ManagedDeviceType are accepted; any other name throws.
            if (Enum.IsDefined(typeof(ManagedDeviceType), deviceTypeString))
            {
                deviceType = (ManagedDeviceType)Enum.Parse(typeof(ManagedDeviceType), deviceTypeString, true);
            }
            else
            {
                throw new Exception(string.Format("GAT Device Error: '{0}' is not a valid GAT Device.", deviceTypeString));
            }
            
            // State starts as an empty string.
            return new DeviceEntity { DeviceId = deviceId, RemoteLocation = ipAddress, State = "", DeviceType = deviceType, Port = port };
        }
    }
}
