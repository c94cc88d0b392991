/*
 * Event payloads: a generic received message, and a variant that also carries the remote endpoint
 * it came from, for connections with several peers.
 */
using System;
using System.Net;

namespace InputOutputHelper
{
	public class MsgReceivedEventArgs<T> : EventArgs
	{
		public MsgReceivedEventArgs(T message)
		{
			Message = message;
		}

		public T Message { get; private set; }
	}

	public class PointToMultipointMsgReceivedEventArgs<T> : MsgReceivedEventArgs<T>
	{
		public PointToMultipointMsgReceivedEventArgs(T message, IPEndPoint remoteEndPoint)
			: base(message)
		{
			RemoteEndPoint = remoteEndPoint;
		}

		public IPEndPoint RemoteEndPoint { get; private set; }
	}
}
