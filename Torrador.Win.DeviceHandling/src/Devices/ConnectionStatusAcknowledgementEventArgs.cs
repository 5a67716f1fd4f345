/*
 * Carries one token id string, which the constructor sets and which stays writable afterwards.
 */
using System;

namespace Torrador.Win.DeviceHandling.Devices
{
	public class ConnectionStatusAcknowledgementEventArgs : EventArgs
	{
		public string TokenId { get; set;}
        
        public ConnectionStatusAcknowledgementEventArgs(string tid)
		{
			this.TokenId = tid;
		}

	}
}
