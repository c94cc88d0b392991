/*
 * TCP connection that dials the configured address and port on open, then reads messages on the
 * base class's background thread until the server closes the stream or reading fails.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace InputOutputHelper
{
	/// <summary>
	/// Wrapper of TCP/IP endpoint for listening and reading of ascii messages. Acts as client.
	/// </summary>
	public class TcpClientWrapper : TcpWrapper
	{
		private TcpClient _client;

		protected override string LoopingThreadName => "TCP Client";

		protected override void OnOpen()
		{
			_client = new TcpClient(ConnectionParameters.ServerAddress, ConnectionParameters.PortNumber);
			Stream = _client.GetStream();
		}

		[DebuggerHidden]
		protected override void Listen()
		{
			try
			{
				ReceiveMessages();
				// Reached when Read returns 0 because the peer closed; exceptions, including those
				// raised by a local close, are logged and leave IsOpen as it was.
				IsOpen = false;
			}
			catch (Exception ex)
			{
				Log.Info("TCP client listening loop terminated: " + ex.Message);
			}
		}

		/// <summary>
		/// The base close runs first, releasing the stream and briefly joining the thread, before
		/// the client socket is closed.
		/// </summary>
		public override void CloseIfAny()
		{
			base.CloseIfAny();

			if (_client != null)
			{
				_client.Close();
				_client = null;
			}
		}
	}
}
