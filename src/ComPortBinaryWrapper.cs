/*
 * Serial-port connection for raw bytes: it writes byte arrays or text, and on each receive event
 * reads the bytes currently buffered and raises ByteReceived once per byte, in arrival order.
 * Opening and closing come from the shared serial base class.
 */
using System;
using System.IO.Ports;

namespace InputOutputHelper
{
	/// <summary>
	/// Thread safe wrapper of COM port for sending and receiving of binary data.
	/// </summary>
	public class ComPortBinaryWrapper : ComPortWrapper, IBinaryPointToPointConnection
	{
		public void Open(DigitalConnectionParameters connectionParams)
		{
			base.Open(connectionParams as ComDataParameters);
		}

		public void SendMessage(byte[] buffer, int count)
		{
			if (buffer == null)
				throw new ArgumentNullException(nameof(buffer));

			if (Port == null)
				return;

			// Sends the first count bytes of buffer from offset 0; unlike the text overload, this
			// path does not log.
			Port.Write(buffer, 0, count);
		}

		public void SendMessage(string message)
		{
			if (Port == null)
				return;

			Port.Write(message);

			Logger?.LogOutput(message);
		}

		protected override void OnDataReceived()
		{
			// Sizes the buffer to what the port reports as waiting, so a single read takes that
			// amount.
			byte[] buffer = new byte[Port.BytesToRead];
			Port.Read(buffer, 0, buffer.Length);

			foreach (byte val in buffer)
			{
				RaiseByteReceived(val);
			}
		}

		public event EventHandler<MsgReceivedEventArgs<byte>> ByteReceived;

		private void RaiseByteReceived(byte data)
		{
			ByteReceived?.Invoke(this, new MsgReceivedEventArgs<byte>(data));
		}
	}
}
