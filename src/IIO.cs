/*
 * Contracts for connections. Every connection reports IsOpen, accepts an optional logger and is
 * disposable; point-to-point ones send text to their single peer, while multipoint ones send to a
 * chosen endpoint. The ascii variant adds delimiter-based opening, a received-message event and a
 * blocking request/response call, and the binary variant adds byte sending and a per-byte event.
 */
using System;
using System.Net;

namespace InputOutputHelper
{
	/// <summary>
	/// Hook that the caller hands in to see the text that a connection writes and reads.
	/// </summary>
	public interface ILoggableIO
	{
		void LogInput(string message);
		void LogOutput(string message);
	}

	public interface IConnection : IDisposable
	{
		bool IsOpen { get; }
		void SetLogger(ILoggableIO logger = null);
	}

	public interface IPointToPointConnection : IConnection
	{
		void SendMessage(string message);
	}

	public interface IPointToMultipointConnection : IConnection
	{
		void SendMessage(IPEndPoint remoteIpEndPoint, string message);
	}

	public interface IAsciiPointToPointConnection : IPointToPointConnection
	{
		event EventHandler<MsgReceivedEventArgs<string>> MessageReceived;

		string GetResponseForMessage(string message, string expectedAnswerPrefix, int tmoutMs = 1000);
		void Open(DigitalConnectionParameters connectionParams, params string[] receivedMessageDelimiter);
	}

	public interface IBinaryPointToPointConnection : IPointToPointConnection
	{
		event EventHandler<MsgReceivedEventArgs<byte>> ByteReceived;

		void SendMessage(byte[] buffer, int count);
	}
}
