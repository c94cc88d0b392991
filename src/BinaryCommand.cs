/*
 * Immutable description of one binary request: the bytes to send, how many of them, the target
 * endpoint and a predicate that judges a reply.
 */
using System;
using System.Net;

namespace InputOutputHelper
{
	public class BinaryCommand
	{
		public byte[] Message { get; private set; }

		public int Count { get; private set; }

		public IPEndPoint IPEndPoint { get; private set; }

		public Func<byte[], bool> IsExpectedResponse { get; private set; }

		public BinaryCommand(byte[] message, int count, IPEndPoint endPoint, Func<byte[], bool> isExpectedResponse)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			// Count is checked against the array so that Message[0..Count) stays in bounds; zero
			// is allowed, while endPoint and the predicate are stored unchecked and may be null.
			if (count < 0 || count > message.Length)
				throw new ArgumentOutOfRangeException(nameof(count));

			Message = message;
			Count = count;
			IPEndPoint = endPoint;
			IsExpectedResponse = isExpectedResponse;
		}
	}
}
