/*
 * Exchanges serialized Message XML with another process through a pair of files. Outgoing messages
 * are queued as text and appended to the output file, and the input file is polled for bytes added
 * since the last read. One Windows Forms timer drives each poll: it writes first, then reads, and
 * it stops while it runs so that ticks cannot overlap. Received CONNECT/CONNECTACKNOWLEDGE
 * messages mark the link connected, and TESTLINK/TESTREPLY round trips set the performance index.
 * A second timer retries the connection or sends link tests. A third timer flags the output file
 * for deletion, which happens once nothing is queued.
 */
using System;
using System.Linq;
using System.Text;

using System.IO;
using WForms = System.Windows.Forms;

namespace Torrador.Win.DeviceHandling.Comms
{
	public class FileCommunicator : CommunicatorBase, IDisposable
	{
		private string m_InputFilename = "";
		private string m_OutputFilename = "";
		private WForms.Timer m_Timer;
		/// <summary>
		/// Byte offset in the input file up to which text has been consumed. Starting it at the
		/// file's current length means text written before construction is never delivered.
		/// </summary>
		private long m_LastByteRead;
		private CommunicatorStatus m_CommunicatorStatus = new CommunicatorStatus();
		private const int COMMUNICATOR_VERSION = 1;
		/// <summary>
		/// Re-entrancy guard for TimerElapsed, set for the whole write-then-read pass.
		/// </summary>
		private bool m_WritingData;
		private bool m_RefreshFileSystem;
		/// <summary>
		/// Serialized messages concatenated with no separator. The next write appends them to the
		/// output file as one line.
		/// </summary>
		private string m_WriteCache = "";
		private WForms.Timer m_ConnectionTestTimer;
		private bool m_ConnectionTestEnabled;
		private DateTime m_TestRequestedTime = DateTime.MinValue;
		private const int m_ConnectionTestTimerInterval = 30000; //30 seconds
		private const int PACKET_TEST_SIZE = 1024;
		/// <summary>
		/// Set when the connection-test tick sends TESTLINK and cleared by TestReceived. If it is
		/// still set on the following tick, the link is marked disconnected.
		/// </summary>
		private bool m_WaitingForTestResponse;
		private int m_WaitingForResponsesCount;
		private WForms.Timer m_CleardownTimer;
		private const int m_CleardownTimerInterval = 1850000; //~30mins - with one allowed to miss Response after about 15min we start retrying.
		private bool m_CleardownEnabled = true;
		private bool m_CleardownRequired;

		public override event MessageReceivedHandler OnMessageReceived;
		public override event MessageSentHandler OnMessageSent;
		public override event ConnectionStatusChangedHandler OnConnectionStatusChanged;
		public override event LinkTestedHandler OnLinkTested;
		public override event ErrorOccurredDelegate OnErrorOccurred;


		public FileCommunicator
			(string clientname, string inputfilename, string outputfilename, int filesystemrefreshinterval, bool refreshfilesystem)
		{
			this.m_InputFilename = inputfilename;
			this.m_OutputFilename = outputfilename;
			this.m_RefreshFileSystem = refreshfilesystem;
			this.m_CommunicatorStatus.ClientProgram = clientname;

			string path = m_InputFilename.Substring(0, m_InputFilename.LastIndexOf("\\") + 1);
			string filename = m_InputFilename.Substring(m_InputFilename.LastIndexOf("\\") + 1);

			if (File.Exists(m_InputFilename)) //a previous log file does exist
			{
				FileInfo info = new FileInfo(m_InputFilename);
				// Example: an existing 4,096-byte input file gives an offset of 4,096, so only
				// text appended later is read.
				m_LastByteRead = (int)info.Length;
			}
			else
			{
				m_LastByteRead = 0;
			}

			m_Timer = new WForms.Timer();
			m_Timer.Tick += new EventHandler(m_Timer_Tick);
			// Going through the property enables and starts the poll timer, so polling begins
			// during construction.
			this.FileSystemRefreshInterval = filesystemrefreshinterval;

			m_ConnectionTestTimer = new WForms.Timer();
			m_ConnectionTestTimer.Tick += new EventHandler(m_ConnectionTestTimer_Tick);
			m_ConnectionTestTimer.Interval = m_ConnectionTestTimerInterval;
			// m_ConnectionTestEnabled is still false here, so this leaves the test timer stopped
			// until a caller or subclass sets ConnectionTestEnabled to true.
			this.ConnectionTestEnabled = m_ConnectionTestEnabled;

			// m_CleardownEnabled starts true, so the cleardown timer is always created and started
			// here.
			if (this.m_CleardownEnabled)
			{
				m_CleardownTimer = new WForms.Timer();
				m_CleardownTimer.Tick += new EventHandler(m_CleardownTimer_Tick);
				m_CleardownTimer.Interval = m_CleardownTimerInterval;
				m_CleardownTimer.Start();
			}

			this.UpdateConnectionStatus(ConnectionStatus.Unknown);			
		}

		public void Dispose()
		{
			WriteData(); // what is still queued (TERMINATELINK at exit) is written: the timer no longer runs
			m_ConnectionTestTimer.Stop();
			m_ConnectionTestTimer.Dispose();
			
			m_Timer.Stop();
			m_Timer.Dispose();
		}


		private void m_Timer_Tick(object sender, EventArgs e)
		{
			TimerElapsed();
		}

		/// <summary>
		/// Stopping the timer and restarting it in finally means the next tick comes a full
		/// interval after this pass ends. Writing before reading means replies queued while
		/// reading, such as CONNECTACKNOWLEDGE, reach the file on the following tick.
		/// </summary>
		private void TimerElapsed()
		{
			if (this.m_WritingData)
				return;

			m_WritingData = true;
			m_Timer.Stop();

			try
			{
				WriteData();
				ReadData();
			}
			finally
			{
				m_WritingData = false;
				m_Timer.Start();
			}
		}


		void m_ConnectionTestTimer_Tick(object sender, EventArgs e)
		{
			// While the link is not connected, each tick resends CONNECT. With the default 30,000
			// ms interval, a lost handshake is retried every 30 seconds.
			if (this.m_CommunicatorStatus.ConnectionStatus != ConnectionStatus.Connected)
				AttemptConnect();
			else if (m_ConnectionTestEnabled)
			{
				m_WaitingForResponsesCount++;
				if (m_WaitingForTestResponse) // we have waited for the last test response for 2 ticks
				{
					UpdateConnectionStatus(ConnectionStatus.Disconnected);
				}
				else
				{
					// Example: the tick at T sends TESTLINK. If no TESTREPLY arrives before the
					// tick at T+30 s, the status becomes Disconnected, and the tick at T+60 s
					// sends CONNECT again.
					m_WaitingForTestResponse = true;
					RequestTest(PACKET_TEST_SIZE);
				}
			}
		}

		/// <summary>
		/// File.AppendText creates the output file when it is missing. Any failure to open or write
		/// is swallowed, and the cache is kept for the next tick.
		/// </summary>
		private void WriteData()
		{
			if (m_WriteCache != "")
			{
				try
				{
					StreamWriter file = File.AppendText(m_OutputFilename);
					try
					{
						file.WriteLine(m_WriteCache);
						file.Flush();
						// The cache is cleared only after both WriteLine and Flush succeed. If
						// either throws, the text stays queued and is retried.
						m_WriteCache = "";
					}
					catch { }
					finally
					{
						file.Close();
						file.Dispose();
						file = null;
						GC.Collect();
						GC.WaitForPendingFinalizers();
					}
				}
				catch
				{
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			else
			{
				// Cleardown runs only on a tick where nothing is queued, so messages waiting in
				// the cache are never lost to the deletion.
				if (m_CleardownEnabled && m_CleardownRequired)
					PerformCleardown(); //will also send a message if ConnectionTestEnabled


				// Only the timestamps of both files change. The server subclass turns this on and
				// the client leaves it off. Errors, such as a file that does not exist yet, are
				// ignored.
				if (m_RefreshFileSystem)
				{
					try
					{
						File.SetLastWriteTime(m_OutputFilename, DateTime.Now);
						File.SetLastWriteTime(m_InputFilename, DateTime.Now);
					}
					catch
					{ }
				}
			}
		}

		private void ReadData()
		{
			FileInfo info = new FileInfo(m_InputFilename);
			if (!info.Exists)
			{
				// Resetting the offset makes a recreated input file be read from its first byte.
				m_LastByteRead = 0;
				return;
			}
			else
			{
				long newsize = info.Length;
				info = null;

				// Text whose messages fail to parse or to be handled is reported and still counts
				// as read, so the next tick does not deliver it again.
				try
				{
					// When ReadInputFileChanges returns false (for example, the file could not be
					// opened exclusively), the offset stays put and the same range is read again
					// on the next tick.
					if ((newsize != m_LastByteRead) && ReadInputFileChanges(newsize))
						m_LastByteRead = newsize;
				}
				catch (Exception e)
				{
					m_LastByteRead = newsize;
					if (OnErrorOccurred != null)
						OnErrorOccurred("FILE_RECEIVE", m_InputFilename, e);
				}
			}
		}

		/// <summary>
		/// The flag is cleared only when the delete succeeds, so a failed delete is retried on the
		/// next idle tick. A TESTLINK queued here is written on the next tick, which recreates the
		/// output file.
		/// </summary>
		private void PerformCleardown()
		{
				try
				{
					File.Delete(m_OutputFilename);
					m_CleardownRequired = false;
				}
				catch { }

			if (m_ConnectionTestEnabled)
			{
				RequestTest(PACKET_TEST_SIZE);
			}				
		}

		void m_CleardownTimer_Tick(object sender, EventArgs e)
		{
			// Restarting the timer begins a new full interval. The flag is consumed later by
			// WriteData.
			m_CleardownTimer.Stop();
			m_CleardownRequired = true;
			m_CleardownTimer.Start();
		}


		//#########################################################
		// properties and methods
		//#########################################################

		public override CommunicatorStatus CommunicatorStatus
		{
			get { return m_CommunicatorStatus; }
			set { this.m_CommunicatorStatus = value; }
		}
		/// <summary>
		/// Setting the interval always re-enables and restarts polling. The Forms timer rejects
		/// values below 1.
		/// </summary>
		public int FileSystemRefreshInterval
		{
			get { return m_Timer.Interval; }
			set
			{
				this.m_Timer.Enabled = false;
				this.m_Timer.Stop();
				this.m_Timer.Interval = value;
				this.m_Timer.Enabled = true;
				this.m_Timer.Start();
			}
		}
		public bool RefreshFileSystem
		{
			get { return m_RefreshFileSystem; }
			set { m_RefreshFileSystem = value; }
		}
		public int LocalCommsVersion { get { return COMMUNICATOR_VERSION; } }
		/// <summary>
		/// Turning this on starts the 30-second cycle described in m_ConnectionTestTimer_Tick.
		/// Turning it off stops the timer entirely, which also stops connect retries.
		/// </summary>
		public bool ConnectionTestEnabled
		{
			get { return m_ConnectionTestEnabled; }
			set
			{
				m_ConnectionTestEnabled = value;
				m_ConnectionTestTimer.Stop();
				m_ConnectionTestTimer.Enabled = m_ConnectionTestEnabled;
				if(value) m_ConnectionTestTimer.Start();
			}
		}
		public int ConnectionTestInterval
		{
			get { return m_ConnectionTestTimer.Interval; }
			set { m_ConnectionTestTimer.Interval = value; }
		}

		public bool FileCleardownEnabled
		{
			get { return m_CleardownEnabled; }
			set
			{
				m_CleardownEnabled = value;
				m_CleardownTimer.Stop();
				m_CleardownTimer.Enabled = m_CleardownEnabled;
				if (value) m_CleardownTimer.Start();
			}
		}
		public int FileCleardownInterval
		{
			get { return m_CleardownTimer.Interval; }
			set { m_CleardownTimer.Interval = value; }
		}

		public string InputFilename { get { return m_InputFilename; } }
		public string OutputFilename { get { return m_OutputFilename; } }

		/// <summary>
		/// Returns true when the range from m_LastByteRead to newsize may be counted as read, and
		/// false when it should be read again. newsize was sampled before opening, so bytes
		/// appended meanwhile are left for a later tick.
		/// </summary>
		private bool ReadInputFileChanges(long newsize)
		{
			string message = "";
			try
			{
				// FileShare.None gives this poll exclusive use of the file. If the peer has it
				// open, the open throws and the outer catch returns false.
				System.IO.FileStream fs = System.IO.File.Open(m_InputFilename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None); // Lock needs write access under Mono
				try
				{
					if (m_LastByteRead > newsize) //file been rewritten from the beginnging (rare case)
						m_LastByteRead = 0;

					// Example: offset 100 and newsize 340 lock and read the 240 bytes starting at
					// position 100.
					fs.Lock(m_LastByteRead, newsize - m_LastByteRead);
					fs.Seek(m_LastByteRead, SeekOrigin.Begin);

					// A range above int.MaxValue bytes throws OverflowException here, and the
					// catch turns that into false.
					int count = Convert.ToInt32(newsize - m_LastByteRead); //shouldn't be more than Int32 max value
					byte[] info = new byte[count];
					fs.Read(info, 0, count);
					message = new UTF8Encoding().GetString(info);
					fs.Unlock(m_LastByteRead, newsize - m_LastByteRead);
				}
				catch { return false; }
				finally
				{
					fs.Flush();
					fs.Close();
					fs.Dispose();
					fs = null;
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch
			{
				return false;
			}
			// Empty text and text without "<message" are consumed and dropped. Text that starts
			// and ends with a NUL character returns false, so the offset is not advanced.
			if (message.Length == 0)
				return true;
			else if (message.Substring(0, 1) == "\0" && message.Substring(message.Length - 1) == "\0") //it is null
				return false;
			else if (!message.Contains("<message"))
				return true;

			//message must be a serialised representation of the Message class
			//or a concatenation of multiple serialized Message classes
						
			message = message.Substring(message.IndexOf("<message",StringComparison.CurrentCultureIgnoreCase)); //jsut be wary of any corruption at start
			// Each chunk runs from one "<message" up to the next one. Example: "<message
			// a/>\r\n<message b/>\r\n" yields "<message a/>\r\n" and then "<message b/>\r\n". The
			// trailing line break written by WriteData is accepted after the root element.
			if (message.LastIndexOf("<message") != 0) //message has at least 2 serialized Messages inside
			{
				while (message.Contains("<message"))
				{
					string sub = "";
					if (message.IndexOf("<message", 1) == -1) //last one found
					{
						sub = message;
						message = "";
					}
					else
					{
						sub = message.Substring(0, message.IndexOf("<message", 1));
						message = message.Substring(sub.Length);
					}

					// A chunk that fails to deserialize throws out of this method. Messages
					// already handed on stay handled, and ReadData still marks the whole range as
					// read.
					Message msg = Message.Deserialize(sub);
					ReceiveMessage(msg);
				}
			}
			else
			{
				Message msg = Message.Deserialize(message);
				ReceiveMessage(msg);
			}
			// The counter rises once per poll that delivered messages, not once per message. Three
			// messages read together add 1.
			m_CommunicatorStatus.LastMessageReceived = System.DateTime.Now;
			m_CommunicatorStatus.MessagesReceived++;
			return true;
		}

		/// <summary>
		/// ConnectedTime holds the moment of the latest switch to Connected and is
		/// DateTime.MinValue in any other state. The event fires on every call, even when the
		/// status does not change.
		/// </summary>
		private void UpdateConnectionStatus(ConnectionStatus newstatus)
		{
			if(newstatus == ConnectionStatus.Connected)
				m_CommunicatorStatus.ConnectedTime = System.DateTime.Now;
			else
				m_CommunicatorStatus.ConnectedTime = System.DateTime.MinValue;					
			
			m_CommunicatorStatus.ConnectionStatus = newstatus;

			if (this.OnConnectionStatusChanged != null) this.OnConnectionStatusChanged(newstatus);
		}

		/// <summary>
		/// Link-protocol subjects are handled here first. Every message, including those, is then
		/// passed on to OnMessageReceived.
		/// </summary>
		private void ReceiveMessage(Message message)
		{
			switch (message.Subject)
			{
				case "CONNECT":
					ConnectReceived(message);
					break;
				case "CONNECTACKNOWLEDGE":
					ConnectReceived(message);
					break;
				case "TESTLINK":
					TestRequestReceived(message);
					break;
				case "TESTREPLY":
					TestReceived(message);
					break;
				default: break;
			}

			if (this.OnMessageReceived != null) OnMessageReceived(message);
		}

		//#########################
		//Methods

		public override void SendMessage(Message message)
		{
			// Nothing touches the file here. The text waits in the cache until the next poll tick
			// or Dispose. Counters and OnMessageSent therefore reflect queuing, not a completed
			// write.
			string messagestream = Message.Serialize(message);
			m_WriteCache += messagestream;
			m_CommunicatorStatus.LastMessageSent = System.DateTime.Now;
			m_CommunicatorStatus.MessagesSent++;

			if (OnMessageSent != null) OnMessageSent(message);

		}

		public override void InitLink()
		{
			// Counters are zeroed and the old output file is deleted before CONNECT is queued, so
			// the peer finds only the new handshake in it.
			UpdateConnectionStatus(ConnectionStatus.Disconnected);

			m_CommunicatorStatus.MessagesSent = 0;
			m_CommunicatorStatus.MessagesReceived = 0; 
			try
			{
				File.Delete(this.m_OutputFilename);
			}
			catch { }

			AttemptConnect();
		}

		public void AttemptConnect()
		{
			Message authmsg = new Message(-1, "CONNECT");
			authmsg.MessageParameters.Add(new MessageParameter("COMMSVERSION", COMMUNICATOR_VERSION.ToString()));
			authmsg.MessageParameters.Add(new MessageParameter("PROGRAMNAME", this.CommunicatorStatus.ClientProgram));
			this.SendMessage(authmsg);
		}

		/// <summary>
		/// The status passes through Terminating to Disconnected at once. TERMINATELINK is only
		/// queued, and because the counters are zeroed first, MessagesSent ends at 1.
		/// </summary>
		public override void TerminateLink()
		{
			UpdateConnectionStatus(ConnectionStatus.Terminating);
			m_CommunicatorStatus.MessagesSent = 0;
			m_CommunicatorStatus.MessagesReceived = 0;
			SendMessage(new Message(-1, "TERMINATELINK")); //Ensure message is written to file
			UpdateConnectionStatus(ConnectionStatus.Disconnected);
		}


		//############################
		//Link Message Handling

		private void ConnectReceived(Message message)
		{
			// Both CONNECT and CONNECTACKNOWLEDGE mark the link connected.
			UpdateConnectionStatus(ConnectionStatus.Connected);

			// A message without PROGRAMNAME makes the indexer return null and this line throw.
			// ReadData reports that through OnErrorOccurred.
			CommunicatorStatus.ServerProgram = message.MessageParameters["PROGRAMNAME"].Value;

			// Only a CONNECT is answered. Replying to an acknowledgement as well would make the
			// two sides acknowledge each other without end.
			if (message.Subject == "CONNECT")
			{
				Message authmsg = new Message(-1, "CONNECTACKNOWLEDGE");
				authmsg.MessageParameters.Add(new MessageParameter("COMMSVERSION", COMMUNICATOR_VERSION.ToString()));
				authmsg.MessageParameters.Add(new MessageParameter("PROGRAMNAME", CommunicatorStatus.ClientProgram));
				SendMessage(authmsg);
			}

			if (m_ConnectionTestEnabled)
				RequestTest(PACKET_TEST_SIZE); //Kick start the test process when we find eachother
			
		}

		private void TestRequestReceived(Message message)
		{
			// Example: RESPONSESIZE "1024" produces a reply holding 1,024 '0' characters. Zero or
			// a negative size gives an empty TESTRESPONSE.
			int TestSize = Convert.ToInt32(message.MessageParameters["RESPONSESIZE"].Value);

			string testresponse = "";
			if (TestSize > 0)
			{
				testresponse = new string('0', TestSize); //this contributes to the PerformanceIndex of the connection, might as well send real data.
			}

			Message msg = new Message(-1, "TESTREPLY");
			msg.MessageParameters.Add(new MessageParameter("TESTRESPONSE", testresponse));
			this.SendMessage(msg);
		}

		private void TestReceived(Message message)
		{
			// Clearing the flag here is what keeps the next connection-test tick from marking the
			// link disconnected.
			m_WaitingForTestResponse = false;
			m_WaitingForResponsesCount = 0;
			DateTime TestDate = System.DateTime.Now;
			int packetsize = message.MessageParameters["TESTRESPONSE"].Value.Length;

			// Time is measured from the latest RequestTest on this side. It includes the poll
			// delays of both processes as well as the peer's handling.
			TimeSpan ts = TestDate - m_TestRequestedTime;
			double msecs = ts.TotalMilliseconds;
			// The Performance Index is the time in milliseconds between the test request and its reply

			this.m_CommunicatorStatus.PerformanceIndex = (int)msecs;

			if (this.OnLinkTested != null) OnLinkTested(packetsize, ts);
		}

		public override void RequestTest(int characterCount)
		{
			// Each request overwrites the start time, so when tests overlap, a reply is timed
			// against the most recent request.
			m_TestRequestedTime = System.DateTime.Now;
			Message msg = new Message(-1, "TESTLINK");
			msg.MessageParameters.Add(new MessageParameter("RESPONSESIZE", System.Convert.ToString(characterCount)));
			SendMessage(msg);
		}

	}
}
