/*
 * Base for TCP text connections with a background reader. Open checks the parameters, closes any
 * previous connection, lets the subclass connect or start listening, then starts a named thread
 * running the subclass's Listen, which calls ReceiveMessages on the protected Stream. Received
 * bytes are decoded as ASCII, cut at the delimiters given to Open, matched against any pending
 * request and raised as MessageReceived. GetResponseForMessage sends text and blocks until a reply
 * with the expected prefix arrives or the timeout passes.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

using log4net;

namespace InputOutputHelper
{
	/// <summary>
	/// Base class for TCP/IP endpoint multithreaded wrappers.
	/// </summary>
	public abstract class TcpWrapper : IAsciiPointToPointConnection
	{
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private ILoggableIO _logger;
		private Thread _loopingThread;
		private string[] _receivedMessageDelimiters;

		/// <summary>
		/// Set by the subclass, on connect or per accepted client, and cleared by CloseIfAny;
		/// sending does nothing while it is null.
		/// </summary>
		protected NetworkStream Stream;

		private string _msgBuffer = string.Empty;

		private readonly object _barrierLock = new object();
		private readonly object _responseLock = new object();
		private readonly ManualResetEvent _responseReceived = new ManualResetEvent(false);
		private string _deviceResponse;
		private string _expectedAnswerPrefix;

		protected abstract string LoopingThreadName { get; }

		protected abstract void OnOpen();
		protected abstract void Listen();

		protected InternetProtocolParameters ConnectionParameters { get; private set; }

		public bool IsOpen { get; protected set; }

		/// <summary>
		/// IsOpen becomes true only after the thread starts; on any failure CloseIfAny undoes
		/// partial work and the exception propagates.
		/// </summary>
		public void Open(DigitalConnectionParameters connectionParams, params string[] receivedMessageDelimiters)
		{
			if (!(connectionParams is InternetProtocolParameters))
				throw new ArgumentException("connectionParams parameter is bad type.");

			CloseIfAny();

			ConnectionParameters = (InternetProtocolParameters)connectionParams;
			_receivedMessageDelimiters = receivedMessageDelimiters;

			try
			{
				OnOpen();

				_loopingThread = new Thread(Listen) { Name = LoopingThreadName };
				_loopingThread.Start();

				IsOpen = true;
			}
			catch (Exception)
			{
				CloseIfAny();
				throw;
			}
		}

		public void SendMessage(string message)
		{
			if (Stream == null)
				return;

			// Characters outside ASCII are encoded as '?'.
			var bytearr = System.Text.Encoding.ASCII.GetBytes(message);
			Stream.Write(bytearr, 0, bytearr.Length);
			Stream.Flush();

			if (_logger != null)
				_logger.LogOutput(message);
		}

		public void SetLogger(ILoggableIO logger = null)
		{
			_logger = logger;
		}

		/// <summary>
		/// The stream is closed first so a blocking Read in the loop fails and the thread can exit;
		/// the join waits only 100 ms, and the thread reference is dropped either way.
		/// </summary>
		public virtual void CloseIfAny()
		{
			IsOpen = false;

			if (Stream != null)
			{
				Stream.Close();
				Stream.Dispose();
				Stream = null;
			}

			if (_loopingThread != null)
			{
				_loopingThread.Join(100);
				_loopingThread = null;
			}
		}

		protected void ReceiveMessages()
		{
			int bytesRead;
			byte[] data = new byte[1024];
			// Each call starts with an empty buffer, so unterminated text from a previous client
			// is discarded.
			_msgBuffer = string.Empty;
			// Read blocks until data arrives and returns 0 when the peer closes, ending the loop.
			// Example with delimiter "\r\n": chunks "OK 1\r" then "\nOK" yield "OK 1" once the
			// second chunk arrives, and "OK" is kept.
			while ((bytesRead = Stream.Read(data, 0, data.Length)) != 0)
			{
				_msgBuffer += System.Text.Encoding.ASCII.GetString(data, 0, bytesRead);

				if (_receivedMessageDelimiters.Any(item => _msgBuffer.Contains(item)))
				{
					var msgs = _msgBuffer.Split(_receivedMessageDelimiters, StringSplitOptions.None);

					for (int i = 0; i < msgs.Length - 1; ++i)
					{
						if (!string.IsNullOrWhiteSpace(msgs[i]))
						{
							CheckResponse(msgs[i]);
							RaiseMessageReceived(msgs[i]);

							// Input is logged per message, after it is raised, rather than per raw
							// chunk as in the serial wrapper.
							if (_logger != null)
								_logger.LogInput(msgs[i]);
						}
					}

					_msgBuffer = msgs[msgs.Length - 1];
				}
			}
		}

		private void CheckResponse(string response)
		{
			lock (_responseLock)
			{
				// Only pieces starting with the pending prefix are captured; when no request is
				// pending, everything is ignored here.
				if (string.IsNullOrEmpty(_expectedAnswerPrefix) || !response.StartsWith(_expectedAnswerPrefix))
					return;

				_deviceResponse = response;
				_responseReceived.Set();
			}
		}

		public string GetResponseForMessage(string message, string expectedAnswerPrefix, int readTimeoutMs = 1000)
		{
			// One request at a time per connection. The reply is matched only by prefix, so any
			// incoming message with that prefix ends the wait.
			lock (_barrierLock)
			{
				string response = null;
				// Reset before setting the prefix so a stale signal cannot satisfy this wait.
				_responseReceived.Reset();

				_expectedAnswerPrefix = expectedAnswerPrefix;
				SendMessage(message);

				if (_responseReceived.WaitOne(readTimeoutMs))
					response = _deviceResponse;

				lock (_responseLock)
				{
					// Cleared under the response lock so the reader thread stops capturing once
					// the caller has stopped waiting.
					_expectedAnswerPrefix = null;
				}

				return response;
			}
		}

		public event EventHandler<MsgReceivedEventArgs<string>> MessageReceived;
		private void RaiseMessageReceived(string msg)
		{
			MessageReceived?.Invoke(this, new MsgReceivedEventArgs<string>(msg));
		}

		public void Dispose()
		{
			CloseIfAny();
		}
	}
}
