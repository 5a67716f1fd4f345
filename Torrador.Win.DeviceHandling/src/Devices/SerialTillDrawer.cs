/*
 * Holds a serial till drawer's port name and the code that opens it. PopCodeAscii converts the
 * stored code through the base Device helper, for a derived type's OpenDrawer to send.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
	public class SerialTillDrawer : Device, ISupportsTillDrawerOpening 
	{
        private const String DEFAULT_POPCODE = "PPPPPPPPPPPPPPPPPP\r\n";

		#region Fields
		
		private string				m_PortName			= string.Empty;
		/// <summary>
		/// The default code stays in place until PopCode is set, so PopCodeAscii always has input.
		/// </summary>
		private string				m_PopCode			= DEFAULT_POPCODE;

		#endregion

		#region Ctor

		public SerialTillDrawer()
		{
			DeviceName   = "TillDrawer";
			DeviceDriver = "SerialTillDrawer";
		}

		#endregion

		#region Public Properties

		public override string ToFriendlyName()
		{
			return Strings.FRIENDLYNAME_TILLDRAWER_SERIAL;
		}

		public string PortName
		{
			get
			{
				return m_PortName;
			}
			set
			{
				m_PortName = value;
			}
		}

		public string PopCode
		{
			get
			{
				return m_PopCode;
			}
			set
			{
				m_PopCode = value;
			}
		}

		public string PopCodeAscii
		{
			get
			{
				return StringFromAsciiList(PopCode);
			}
		}

	

		#endregion

		#region Public Methods

		/// <summary>
		/// Does nothing at this level. A derived type can override it to send the converted code.
		/// </summary>
		public virtual void OpenDrawer()
		{
		}

		#endregion
	}
}
