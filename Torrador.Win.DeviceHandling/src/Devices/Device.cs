/*
 * Base class for devices. It holds an integer id, an optional parent id, name and driver strings
 * and a DeviceCollection reference, and offers overridable text that describes the device. It also
 * turns comma-separated lists of byte values into text using ASCII, UTF-16 or the default
 * encoding.
 */
using System;
using System.Windows.Forms;

namespace Torrador.Win.DeviceHandling.Devices
{
	public class Device
	{
		private int m_DeviceId;
		private int m_ParentDeviceId; // applies if this is a child of another device
		private DeviceCollection m_DeviceCollection;

		////
		//// Constructors
		////
		public Device() 
		{
			m_DeviceId = 0;
			// A device built without ids gets zero for both the device id and the parent id.
			m_ParentDeviceId = 0;
		}

		public Device(int deviceId) 
		{
			m_DeviceId = deviceId;
			m_ParentDeviceId = 0;
		}

		public Device(int deviceId, int parentDeviceId) 
		{
			m_DeviceId = deviceId;
			m_ParentDeviceId = parentDeviceId;
		}

		////
		//// Properties
		////
		private string _deviceName = "";
		public virtual string DeviceName {
			get {
				return _deviceName;
			}
			set {
				_deviceName = value;
			}
		}

		private string _deviceDriver = "";
		public virtual string DeviceDriver {
			get {
				return _deviceDriver;
			}
			set {
				_deviceDriver = value;
			}
		}

		public virtual int DeviceId {
			get {
				return m_DeviceId;
			}
			set {
				m_DeviceId = value;
			}
		}

		public virtual int ParentDeviceId	{
			get {
				return m_ParentDeviceId;
			}
			set	{
				m_ParentDeviceId = value;
			}
		}

		public virtual DeviceCollection DeviceCollection {
			get {
				return m_DeviceCollection;
			}
			set 
			{
				m_DeviceCollection = value;
			}
		}

		////
		//// Methods
		////
		public virtual string ToFriendlyName()
		{
			// With no override this returns the runtime class name of the instance, not "Device".
			return this.GetType().Name;
		}

		/// <summary>
		/// The base details and description are empty strings, not null, so callers can concatenate
		/// them without a null check.
		/// </summary>
		public virtual string GetDeviceDetails()
		{
			return string.Empty.ToString();
		}

		public virtual string GetDeviceDescription()
		{
			return string.Empty.ToString();
		}

		////******************************************************************************************************************

		public string StringFromAsciiList(string asciiList)
		{
			// An empty input returns "" before Split. Otherwise each comma-separated item is
			// parsed as one decimal byte: "72,105" gives bytes 72 and 105, which decode to "Hi". A
			// non-numeric item, or a value outside 0–255, makes Convert.ToByte throw.
			if (asciiList == "")
			{
				return "";
			}
			string[] items = asciiList.Split(Convert.ToChar(","));
			byte[] byteArray = new byte[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				byteArray[i] = Convert.ToByte(items[i]);
			}
			return System.Text.Encoding.ASCII.GetString(byteArray);
		}

		public string StringFromUnicodeList(string unicodeList)
		{
			if (unicodeList == "")
			{
				return "";
			}
			string[] items = unicodeList.Split(Convert.ToChar(","));
			byte[] byteArray = new byte[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				byteArray[i] = Convert.ToByte(items[i]);
			}
			// Encoding.Unicode is UTF-16 little-endian, so each character takes two list items:
			// "72,0,105,0" gives "Hi".
			return System.Text.Encoding.Unicode.GetString(byteArray);
		}

		public string StringFromANSIList(string ANSIList)
		{
			if (ANSIList == "")
			{
				return "";
			}
			string[] items = ANSIList.Split(Convert.ToChar(","));
			byte[] byteArray = new byte[items.Length];
			for (int i = 0; i < items.Length; i++)
			{
				byteArray[i] = Convert.ToByte(items[i]);
			}
			// The code page behind Encoding.Default depends on the runtime and the machine, so the
			// same list can decode differently on another system.
			return System.Text.Encoding.Default.GetString(byteArray);
		}
	}    
}
