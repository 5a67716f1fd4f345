/*
 * Turns connection status, a performance index, an elapsed time and a device into the localized
 * text and icons the UI and system tray show. Connection status maps one-to-one onto a string and
 * an icon, and the tray tooltip and tray icon are built from those same mappings. The performance
 * index is sorted into bands by the constants below, and the string and icon lookups share those
 * bands. Image variants convert the chosen icon to a bitmap.
 */
using System;
using System.Drawing;

using Torrador.Win.DeviceHandling.Comms;
using Torrador.Win.DeviceHandling.Devices;

namespace Torrador.CustomClient.UI
{
	internal static class ResourceHelper
	{
		/// <summary>
		/// Each constant is the inclusive upper bound of a band, and an index takes the first band
		/// it does not exceed, so a larger index gives a lower level number: 1..1000 is LEVEL4 and
		/// anything above 3500 is LEVEL0. Zero is its own untested case.
		/// </summary>
		private const int PERFORMANCE_UNTESTED = 0;
		private const int PERFORMANCE_LEVEL4 = 1000;
		private const int PERFORMANCE_LEVEL3 = 1500;
		private const int PERFORMANCE_LEVEL2 = 2000;
		private const int PERFORMANCE_LEVEL1 = 3500;


		#region Public Methods
		/// <summary>
		/// Unknown and any value not listed fall back to the unknown text.
		/// </summary>
		public static string ConnectionStatusToString(ConnectionStatus status)
		{
			switch (status)
			{
				case ConnectionStatus.Unknown:										return Strings.CONNECTSTATUS_UNKNOWN;
				case ConnectionStatus.AttemptingToConnect:		return Strings.CONNECTSTATUS_ATTEMPTING;
				case ConnectionStatus.Terminating:		return Strings.CONNECTSTATUS_TERMINATING;
				case ConnectionStatus.Disconnected:							return Strings.CONNECTSTATUS_DISCONNECTED;
				case ConnectionStatus.Connected:								return Strings.CONNECTSTATUS_CONNECTED;
				default:																				return Strings.CONNECTSTATUS_UNKNOWN;
			}
		}

		public static Icon ConnectionStatusToIcon(ConnectionStatus status)
		{
			switch (status)
			{
				case ConnectionStatus.Unknown:										return Icons.statusunknown;
				case ConnectionStatus.AttemptingToConnect:		return Icons.statusconnecting;
				case ConnectionStatus.Terminating:		return Icons.statusdisconnecting;
				case ConnectionStatus.Disconnected:							return Icons.statusdisconnected;
				case ConnectionStatus.Connected:								return Icons.statusconnected;
				default:																				return Icons.statusunknown;
			}
		}

		/// <summary>
		/// Each call builds a new bitmap from the icon.
		/// </summary>
		public static System.Drawing.Image ConnectionStatusToImage(ConnectionStatus status)
		{
			return ConnectionStatusToIcon(status).ToBitmap();
		}


		/// <summary>
		/// For example, 1200 is above 1000 and at most 1500, so it gets the LEVEL3 text, and with
		/// includeFigure the result is that text followed by " [1200]". Negative values reach the
		/// last branch and get the unknown text.
		/// </summary>
		public static string PerformanceIndexToString(int performanceIndex, bool includeFigure)
		{
			string item = "";

			if (performanceIndex == PERFORMANCE_UNTESTED)								{ item = Strings.PERFORMANCE_UNTESTED; }
			else if ((performanceIndex > 0) && (performanceIndex <= PERFORMANCE_LEVEL4))				{ item = Strings.PERFORMANCE_LEVEL4; }
			else if ((performanceIndex > PERFORMANCE_LEVEL4) && (performanceIndex <= PERFORMANCE_LEVEL3))	{ item = Strings.PERFORMANCE_LEVEL3; }
			else if ((performanceIndex > PERFORMANCE_LEVEL3) && (performanceIndex <= PERFORMANCE_LEVEL2))	{ item = Strings.PERFORMANCE_LEVEL2; }
			else if ((performanceIndex > PERFORMANCE_LEVEL2) && (performanceIndex <= PERFORMANCE_LEVEL1))	{ item = Strings.PERFORMANCE_LEVEL1; }
			else if (performanceIndex > PERFORMANCE_LEVEL1)																								{ item = Strings.PERFORMANCE_LEVEL0; }
			else																																													{ item = Strings.PERFORMANCE_UNKNOWN; }

			if (includeFigure)
				item += " [" + performanceIndex.ToString() + "]";

			return item;
		}

		/// <summary>
		/// Uses the same bands as PerformanceIndexToString. The final branch covers both values
		/// above 3500 and negative values, so a negative index gets the connectionstate0 icon.
		/// </summary>
		public static Icon PerformanceIndexToIcon(int performanceIndex)
		{	
			if (performanceIndex == PERFORMANCE_UNTESTED)								{ return Icons.connectionstatenone; }
			else if ((performanceIndex > 0) && (performanceIndex <= PERFORMANCE_LEVEL4))				{ return Icons.connectionstate4; }
			else if ((performanceIndex > PERFORMANCE_LEVEL4) && (performanceIndex <= PERFORMANCE_LEVEL3))	{ return Icons.connectionstate3; }
			else if ((performanceIndex > PERFORMANCE_LEVEL3) && (performanceIndex <= PERFORMANCE_LEVEL2))	{ return Icons.connectionstate2; }
			else if ((performanceIndex > PERFORMANCE_LEVEL2) && (performanceIndex <= PERFORMANCE_LEVEL1))	{ return Icons.connectionstate1; }
			else						{ return Icons.connectionstate0; }
		}

		/// <summary>
		/// Each call builds a new bitmap from the icon.
		/// </summary>
		public static System.Drawing.Image PerformanceIndexToImage(int performanceIndex)
		{
			return PerformanceIndexToIcon(performanceIndex).ToBitmap();
		}


		/// <summary>
		/// Builds newline-separated lines: the title, the status with "%1" replaced by the status
		/// text, and a quality line only when connected. When not connected, performanceIndex has
		/// no effect.
		/// </summary>
		public static string GetSystemTrayToolTip(ConnectionStatus status, int performanceIndex)
		{
			string tooltip = string.Empty;
			tooltip += Strings.TOOLTIP_TITLE;
			tooltip += "\n";
			string s = Strings.TOOLTIP_STATUS.Replace("%1", ConnectionStatusToString(status));
			tooltip += s;
			tooltip += "\n";
			if (status == ConnectionStatus.Connected)
			{
				s = Strings.TOOLTIP_QUALITY.Replace("%1", PerformanceIndexToString(performanceIndex, false));
				tooltip += s;
				tooltip += "\n";
			}
			// Every line is followed by "\n", so trimming drops the last one and the tooltip does
			// not end in an empty line.
			tooltip = tooltip.Trim(System.Convert.ToChar("\n"));

			return tooltip;
		}


		/// <summary>
		/// pulse swaps in the alternate connected icon only while connected; for other statuses it
		/// is ignored.
		/// </summary>
		public static Icon GetSystemTrayIcon(ConnectionStatus status, int performanceIndex, bool pulse)
		{
			Icon icon = ConnectionStatusToIcon(status);

			if (status == ConnectionStatus.Connected)
			{
				if (pulse)		{ icon = Icons.statusconnected1; }
			}

			return icon;
		}

		/// <summary>
		/// Same as the three-argument overload with pulse off.
		/// </summary>
		public static Icon GetSystemTrayIcon(ConnectionStatus status, int performanceIndex)
		{
			return GetSystemTrayIcon(status, performanceIndex, false);
		}


		/// <summary>
		/// The hours come from TotalHours cast to int, so they are truncated and can exceed 24,
		/// while Minutes is the 0..59 component. For example, 1 day 2 h 5 m gives TotalHours 26.08,
		/// so "%1" becomes "26" and "%2" becomes "5".
		/// </summary>
		public static string GetTimeSpanInHoursAndMinutes(TimeSpan timespan)
		{
			return Strings.STATUS_TIMECONNECTED.Replace("%1", ((int)timespan.TotalHours).ToString()).Replace("%2", timespan.Minutes.ToString());
		}


		/// <summary>
		/// The device's friendly name is compared with localized names in order, and the first
		/// match decides the icon. Several device kinds share the webcam, barcode and till-drawer
		/// icons.
		/// </summary>
		public static Image GetDeviceIcon(Device device)
		{
			string friendlyName = device.ToFriendlyName();
			if (friendlyName == Strings.FRIENDLYNAME_WIA) { return Icons.WEBCAM; }
			if (friendlyName == Strings.FRIENDLYNAME_VFW) { return Icons.WEBCAM; }
			if (friendlyName == Strings.FRIENDLYNAME_PHOTOSELECTOR) { return Icons.WEBCAM; }
			if (friendlyName == Strings.FRIENDLYNAME_RECEIPTPRINTER) { return Icons.RECEIPTPRINTER; }
			if (friendlyName == Strings.FRIENDLYNAME_FUJITSU) { return Icons.SMARTCARDREADER; }
			if (friendlyName == Strings.FRIENDLYNAME_KEYBOARDWEDGE) { return Icons.BARCODE; }
			if (friendlyName == Strings.FRIENDLYNAME_TILLDRAWER_DAISYCHAINED) { return Icons.TILLDRAWER; }
			if (friendlyName == Strings.FRIENDLYNAME_TILLDRAWER_SERIAL) { return Icons.TILLDRAWER; }
			if (friendlyName == Strings.FRIENDLYNAME_NORTECH) { return Icons.NORTECH; }
            if (friendlyName == Strings.FRIENDLYNAME_OCIUS) { return Icons.PAYMENTDEVICE; }
			if (friendlyName == Strings.FRIENDLYNAME_SERIALPORTBARCODEREADER) { return Icons.BARCODE; }
			if (friendlyName == Strings.FRIENDLYNAME_GANTNER) { return Icons.Gantner; }
			
			// With no match, a blank 32x32 bitmap is returned, so callers never receive null.
			return new Bitmap(32, 32);
		}
		#endregion
	}
}
