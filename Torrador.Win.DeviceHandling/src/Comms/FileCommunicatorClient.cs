/*
 * Two preset FileCommunicator variants. The client keeps file timestamps untouched, enables
 * periodic link tests after base construction and polls every 500 ms by default. The server
 * refreshes timestamps, leaves link tests off and polls every 5,000 ms by default.
 */
namespace Torrador.Win.DeviceHandling.Comms
{
	public class FileCommunicatorClient : FileCommunicator
	{
		public FileCommunicatorClient(string clientname, string inputfilename, string outputfilename, int filesystemrefreshinterval)
			: base(clientname, inputfilename, outputfilename, filesystemrefreshinterval, false)
		{
			this.ConnectionTestEnabled = true;
		}
		
		public FileCommunicatorClient(string clientname, string inputfilename, string outputfilename)
			: base(clientname, inputfilename, outputfilename, 500, false)
		{
			this.ConnectionTestEnabled = true;
		}

		
	}

	public class FileCommunicatorServer : FileCommunicator
	{
		/// <summary>
		/// Used as the poll interval in milliseconds.
		/// </summary>
		private const int DEFAULT_TIMEOUT = 5000;

		public FileCommunicatorServer(string clientname, string inputfilename, string outputfilename, int filesystemrefreshinterval)
			: base(clientname, inputfilename, outputfilename, filesystemrefreshinterval, true)
		{ }

		public FileCommunicatorServer(string clientname, string inputfilename, string outputfilename)
			: base(clientname, inputfilename, outputfilename, DEFAULT_TIMEOUT, true)
		{ }
	}
}
