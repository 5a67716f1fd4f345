/*
 * Holds one connection's status and traffic counters as plain settable properties that the
 * communicator code fills in and applications read. Two values are computed on read: ServerProgram
 * and TimeConnected only report real data while ConnectionStatus is Connected, so setting that
 * property changes what both of them return.
 */
using System;
using System.Collections;

namespace Torrador.Win.DeviceHandling.Comms
{
	/// <summary>
	/// Communicator status information.
	/// </summary>
	public class CommunicatorStatus
	{
		#region Fields

		private ConnectionStatus	m_ConnectionStatus	= Comms.ConnectionStatus.Disconnected;
		private DateTime			m_LastMessageReceived	= DateTime.MinValue;
		private DateTime			m_LastMessageSent	= DateTime.MinValue;
		private int					m_MessagesSent		= 0;
		private int					m_MessagesReceived	= 0;
		private DateTime			m_ConnectedTime		= DateTime.MinValue;
		private string				m_ClientProgram		= String.Empty;
		private string				m_ServerProgram		= String.Empty;
		private ArrayList			m_ConnectTO			= new ArrayList();
		private int					m_PerformanceIndex = 0 ;

		#endregion

		#region Properties

		public string ClientProgram
		{
			get
			{
				return m_ClientProgram;
			}
			set
			{
				m_ClientProgram = value;
			}
		}

		public string ServerProgram
		{
			get
			{
				string result = String.Empty;

				// The stored server name is kept while disconnected and shows again as soon as
				// ConnectionStatus goes back to Connected.
				if(m_ConnectionStatus != ConnectionStatus.Connected)
				{
					result = String.Empty;
				}
				else
				{
					result = m_ServerProgram;
				}

				return result;
			}
			set
			{
				m_ServerProgram = value;
			}
		}

		public int PerformanceIndex {
			get {
				return m_PerformanceIndex;
			}
			set {
				m_PerformanceIndex=value;
			}
		}

		public ConnectionStatus ConnectionStatus
		{
			get
			{
				return m_ConnectionStatus;
			}
			set
			{
				m_ConnectionStatus = value;
			}
		}

		public DateTime LastMessageReceived
		{
			get
			{
				return m_LastMessageReceived;
			}
			set
			{
				m_LastMessageReceived = value;
			}
		}

		public DateTime LastMessageSent
		{
			get
			{
				return m_LastMessageSent;
			}
			set
			{
				m_LastMessageSent = value;
			}
		}

		public int MessagesSent
		{
			get
			{
				return m_MessagesSent;
			}
			set
			{
				m_MessagesSent = value;
			}
		}
		
		public int MessagesReceived
		{
			get
			{
				return m_MessagesReceived;
			}
			set
			{
				m_MessagesReceived = value;
			}
		}
		
		public DateTime ConnectedTime
		{
			get
			{
				return m_ConnectedTime;
			}
			set
			{
				m_ConnectedTime = value;
			}
		}

		/// <summary>
		/// The getter hands out the same ArrayList instance, so callers that add to it change this
		/// status object directly, while the setter swaps in a whole new list.
		/// </summary>
		public ArrayList ConnectTo
		{
			get
			{
				return m_ConnectTO;
			}
			set
			{
				m_ConnectTO = value;
			}
		}

		public TimeSpan TimeConnected
		{
			get
			{
				TimeSpan ts = new TimeSpan();

				// The span is measured from the current local time, e.g. ConnectedTime 10:00 read
				// at 10:05 gives five minutes. If ConnectedTime was never set it is still
				// DateTime.MinValue, and the span runs from that value.
				if(m_ConnectionStatus == ConnectionStatus.Connected)
					ts = DateTime.Now - m_ConnectedTime;
				else
					ts = TimeSpan.Zero;

				return ts;
			}
		}
		#endregion
	}
}
