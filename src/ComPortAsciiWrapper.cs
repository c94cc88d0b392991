/*
 * Serial-port text connection that turns incoming characters into messages and supports a blocking
 * request/response exchange. Data from the port's receive event flows through OnDataReceived,
 * which either emits each character or gathers text in a buffer and cuts it at the delimiters
 * given to Open. Every emitted piece is first offered to CheckResponse and then raised as
 * MessageReceived. GetResponseForMessage sets an expected prefix, sends, and waits on an event
 * that CheckResponse signals when a piece starts with that prefix. Two locks keep whole exchanges
 * apart and guard the prefix/response handoff between the caller and the receiving thread.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using log4net;

namespace InputOutputHelper
{
	/// <summary>
	/// Thread safe wrapper of COM port for sending and receiving of ascii messages.
	/// </summary>
	public class ComPortAsciiWrapper : ComPortWrapper, IAsciiPointToPointConnection
	{
		/// <summary>
		/// Chosen once at construction; when true, delimiters and the buffer are bypassed and each
		/// character is its own message.
		/// </summary>
		private readonly bool _readCharsOnly;

		private readonly object _barrierLock = new object();
		private readonly object _responseLock = new object();
		/// <summary>
		/// Holds the unterminated tail of received text between receive events; cleared on each
		/// Open.
		/// </summary>
		private string _msgBuffer = string.Empty;

		private ManualResetEvent _responseReceived = new ManualResetEvent(false);
		private string _deviceResponse;
		private string _expectedAnswerPrefix;
		/// <summary>
		/// Null means each chunk read from the port is treated as one complete message.
		/// </summary>
		private string[] _receivedMessageDelimiters;

		/// <summary>
		/// Creates an instance of wrapper for sending and receiving of ascii messages.
		/// </summary>
		/// <param name="readCharsOnly">When enabled, incoming data are split to characters.</param>
		public ComPortAsciiWrapper(bool readCharsOnly)
		{
			_readCharsOnly = readCharsOnly;
		}

		public void Open(DigitalConnectionParameters connectionParams, params string[] receivedMessageDelimiter)
		{
			if (!(connectionParams is ComDataParameters))
				throw new ArgumentException("connectionParams parameter is bad type.");

			_receivedMessageDelimiters = receivedMessageDelimiter;
			_msgBuffer = string.Empty;

			base.Open((ComDataParameters)connectionParams);
		}

		public void SendMessage(string message)
		{
			if (Port == null)
				return;

			Port.Write(message);

			Logger?.LogOutput(message);
		}

		public override void Dispose()
		{
			base.Dispose();

			if (_responseReceived != null)
			{
				_responseReceived.Dispose();
				_responseReceived = null;
			}
		}

		private string ReadString()
		{
			if (Port == null)
				return string.Empty;

			var str = Port.ReadExisting();

			Logger?.LogInput(str);

			return str;
		}

		protected override void OnDataReceived()
		{
			if (_readCharsOnly)
			{
				foreach (char c in ReadString())
				{
					CheckResponse(c.ToString());
					RaiseMessageReceived(c.ToString());
				}
			}
			else
			{
				_msgBuffer += ReadString();

				if (_receivedMessageDelimiters == null)
				{
					CheckResponse(_msgBuffer);
					RaiseMessageReceived(_msgBuffer);
					_msgBuffer = string.Empty;
				}
				else
				{
					// Splitting only when a delimiter is present keeps partial text buffered.
					// Example with delimiter "\n": buffer "A\nB\nC" splits to ["A","B","C"], so A
					// and B are emitted and "C" waits for the next event. Whitespace-only pieces,
					// such as those between two adjacent delimiters, are dropped.
					if (_receivedMessageDelimiters.Any(item => _msgBuffer.Contains(item)))
					{
						var msgs = _msgBuffer.Split(_receivedMessageDelimiters, StringSplitOptions.None);

						for (int i = 0; i < msgs.Length - 1; ++i)
						{
							if (!string.IsNullOrWhiteSpace(msgs[i]))
							{
								CheckResponse(msgs[i]);
								RaiseMessageReceived(msgs[i]);
							}
						}

						_msgBuffer = msgs[msgs.Length - 1];
					}
				}
			}
		}

		private void CheckResponse(string response)
		{
			lock (_responseLock)
			{
				// With no request outstanding the prefix is null and nothing is captured; with
				// one, only a piece starting with it wakes the waiter, and a later match
				// overwrites an earlier one.
				if (string.IsNullOrEmpty(_expectedAnswerPrefix) || !response.StartsWith(_expectedAnswerPrefix))
					return;

				_deviceResponse = response;
				_responseReceived.Set();
			}
		}

		/// <summary>
		/// Blocks the caller up to readTimeoutMs and returns the matched piece, or null on timeout;
		/// the barrier lock makes concurrent callers take turns so only one prefix is outstanding.
		/// </summary>
		public string GetResponseForMessage(string message, string expectedAnswerPrefix, int readTimeoutMs = DefaultTimeoutMs)
		{
			lock (_barrierLock)
			{
				string response = null;
				// Reset before publishing the prefix so a signal left from an earlier exchange
				// cannot end this wait early.
				_responseReceived.Reset();

				_expectedAnswerPrefix = expectedAnswerPrefix;
				SendMessage(message);

				if (_responseReceived.WaitOne(readTimeoutMs))
					response = _deviceResponse;

				// Clearing under the response lock stops the receive thread from matching later
				// unsolicited pieces against this finished request.
				lock (_responseLock)
				{
					_expectedAnswerPrefix = null;
				}

				return response;
			}
		}

		public event EventHandler<MsgReceivedEventArgs<string>> MessageReceived;

		private void RaiseMessageReceived(string message)
		{
			MessageReceived?.Invoke(this, new MsgReceivedEventArgs<string>(message));
		}
	}
}
