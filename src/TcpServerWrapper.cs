/*
 * TCP connection that listens on the configured local address and port and serves one client at a
 * time. The background loop accepts a client, makes its stream the shared Stream and reads
 * messages until that client disconnects, then accepts the next. A newly accepted client replaces
 * and closes the previous one. CloseIfAny sets a flag and stops the listener, which ends the loop.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace InputOutputHelper
{
	/// <summary>
	/// Wrapper of TCP/IP endpoint for listening and reading of ascii messages. Acts as server.
	/// </summary>
	public class TcpServerWrapper : TcpWrapper
	{
		private TcpClient _activeClient;
		private TcpListener _server;

		/// <summary>
		/// Set by CloseIfAny so the loop exits once its blocked accept or read fails.
		/// </summary>
		private bool _closeRequested;

		protected override string LoopingThreadName => "TCP Server";

		protected override void OnOpen()
		{
			_closeRequested = false;

			IPAddress localAddr = IPAddress.Parse(ConnectionParameters.ServerAddress);
			_server = new TcpListener(localAddr, ConnectionParameters.PortNumber);
			_server.Start();
		}

		[DebuggerHidden]
		protected override void Listen()
		{
			// Captures the listener this loop was started for; if a later Open creates a new
			// listener, the old loop stops at its next check.
			TcpListener server = _server;
			while (!_closeRequested && server == _server)
			{
				try
				{
					TcpClient client = server.AcceptTcpClient();

					if (!Equals(_activeClient, client))
					{
						if (_activeClient != null)
							_activeClient.Close();

						_activeClient = client;
						Stream = client.GetStream();
					}

					ReceiveMessages();
				}
				catch (Exception ex)
				{
					// Errors from accept or read, including those caused by closing, are logged,
					// and the loop rechecks its exit conditions.
					Log.Warn("TCP server listening loop throws an exception. " + ex.Message);
				}
			}

			Log.Info("TCP server listening loop finished.");
		}

		public override void CloseIfAny()
		{
			// Set before the stream and listener are closed, so the loop sees it when its blocked
			// call fails.
			_closeRequested = true;

			base.CloseIfAny();

			if (_activeClient != null)
			{
				_activeClient.Close();
				_activeClient = null;
			}

			if (_server != null)
			{
				_server.Stop();
				_server = null;
			}
		}
	}
}
