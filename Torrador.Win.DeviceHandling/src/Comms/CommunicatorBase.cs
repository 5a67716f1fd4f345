namespace Torrador.Win.DeviceHandling.Comms
{
	///<summary>
	///Base class for communicator hierarchy. Encapsulates behaviour that is common to all communicators.
	/// Defines common interface.
	/// Manages communicator status (max of duplex communicator).
	/// Common status data for applications to query.
	/// Common operations (example SendMessage).
	/// Common events raised (example MessageReceived).
	/// Handles Diagnostic messages (Link test).
	/// Links into a polling mechanism.
	/// Links into an error reporting mechanism.
	/// Holds a message queue for outbound messages.
	/// Has an Inbound CommunicatorHandler.
	///</summary>
	public abstract class CommunicatorBase
	{
		#region Events

		/// <summary>
		/// Sent when a complete message is received from the link.
		/// </summary>
		public abstract event MessageReceivedHandler				OnMessageReceived;

		/// <summary>
		/// Sent when a complete message is sent to the link.
		/// </summary>
		public abstract event MessageSentHandler					OnMessageSent;

		/// <summary>
		/// Sent when the connection's status changes, i.e. it successfully connects or no longer responds.
		/// </summary>
		public abstract event ConnectionStatusChangedHandler		OnConnectionStatusChanged;

		/// <summary>
		/// Sent when a link test returns data.
		/// </summary>
		public abstract event LinkTestedHandler						OnLinkTested;

		/// <summary>
		/// Sent when a link error occurs.
		/// </summary>
		public abstract event ErrorOccurredDelegate					OnErrorOccurred;

		#endregion

		#region Properties

		/// <summary>
		/// Implementations keep the status and may replace it as a whole object, so callers should
		/// re-read it rather than keep a reference.
		/// </summary>
		public abstract CommunicatorStatus CommunicatorStatus
		{
			get;
			set;
		}

		#endregion

		#region Public Methods

		public abstract void SendMessage(Message message);

		/// <summary>
		/// The caller sets how many characters the link test sends. The result comes back through
		/// OnLinkTested.
		/// </summary>
		public abstract void RequestTest(int characterCount);
		
		/// <summary>
		/// InitLink opens the link and TerminateLink closes it. Connection changes are reported
		/// through OnConnectionStatusChanged.
		/// </summary>
		public abstract void InitLink();
		
		public abstract void TerminateLink();

		#endregion
	}
}
