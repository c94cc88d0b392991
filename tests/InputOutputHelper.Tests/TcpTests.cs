/*
 * Tests the TCP client and server wrappers on loopback. Each test instance picks a free port and
 * opens a server with a CRLF delimiter in the constructor, and the server's messages go into a
 * blocking collection. Dispose closes the server and checks that it reports closed. Clients open
 * against the same settings, and Wait.Next bounds every wait.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Xunit;

namespace InputOutputHelper.Tests
{
	public class TcpTests : IDisposable
	{
		private readonly InternetProtocolParameters _pars = new InternetProtocolParameters { ServerAddress = "127.0.0.1", PortNumber = FreePort() };
		private readonly TcpServerWrapper _server = new TcpServerWrapper();
		private readonly BlockingCollection<string> _serverReceived = new BlockingCollection<string>();

		public TcpTests()
		{
			_server.MessageReceived += (sender, e) => _serverReceived.Add(e.Message);
			_server.Open(_pars, "\r\n");
		}

		public void Dispose()
		{
			_server.Dispose();
			Assert.False(_server.IsOpen);
		}

		private static int FreePort()
		{
			// Port 0 lets the system pick a free port, and the listener is stopped so that the
			// server can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		private TcpClientWrapper OpenClient(BlockingCollection<string> received)
		{
			var client = new TcpClientWrapper();
			client.MessageReceived += (sender, e) => received.Add(e.Message);
			client.Open(_pars, "\r\n");
			return client;
		}

		[Fact]
		public void ClientAndServerExchangeMessagesSplitByDelimiters()
		{
			var clientReceived = new BlockingCollection<string>();
			var clientLogger = new RecordingLogger();
			var serverLogger = new RecordingLogger();
			_server.SetLogger(serverLogger);
			using (TcpClientWrapper client = OpenClient(clientReceived))
			{
				client.SetLogger(clientLogger);

				client.SendMessage("one\r\ntw");
				Assert.Equal("one", Wait.Next(_serverReceived));
				// The pending "tw" joins "o" to form "two", and the empty piece between the two
				// delimiters raises nothing.
				client.SendMessage("o\r\n\r\nthree\r\n");
				Assert.Equal("two", Wait.Next(_serverReceived));
				Assert.Equal("three", Wait.Next(_serverReceived));

				_server.SendMessage("back\r\n");
				Assert.Equal("back", Wait.Next(clientReceived));

				// Client output is logged as sent, while received messages are logged without the
				// delimiter; server output keeps its "\r\n".
				Assert.Equal("one\r\ntw", Wait.Next(clientLogger.Outputs));
				Assert.Equal("back", Wait.Next(clientLogger.Inputs));
				Assert.Equal("one", Wait.Next(serverLogger.Inputs));
				Assert.Equal("back\r\n", Wait.Next(serverLogger.Outputs));

				// Disposed explicitly to check IsOpen; the using disposes it again, which must not
				// throw.
				client.Dispose();
				Assert.False(client.IsOpen);
			}
		}

		[Fact]
		public void GetResponseForMessageReturnsPrefixedAnswerOrNullAfterTimeout()
		{
			// A second handler is added, so the constructor's handler still records every message.
			_server.MessageReceived += (sender, e) => _server.SendMessage("BUSY\r\nOK:" + e.Message + "\r\n");
			var clientReceived = new BlockingCollection<string>();
			using (TcpClientWrapper client = OpenClient(clientReceived))
			{
				Assert.Equal("OK:ping", client.GetResponseForMessage("ping\r\n", "OK", Wait.TimeoutMs));
				Assert.Equal("BUSY", Wait.Next(clientReceived));
				Assert.Equal("OK:ping", Wait.Next(clientReceived));

				// Nothing starts with "NONE", so the call returns null after 300 ms.
				Assert.Null(client.GetResponseForMessage("ping\r\n", "NONE", 300));
			}
		}

		[Fact]
		public void ServerTakesTheNextClientAfterTheFirstLeaves()
		{
			using (TcpClientWrapper first = OpenClient(new BlockingCollection<string>()))
			{
				first.SendMessage("first\r\n");
				Assert.Equal("first", Wait.Next(_serverReceived));
			}

			var secondReceived = new BlockingCollection<string>();
			using (TcpClientWrapper second = OpenClient(secondReceived))
			{
				second.SendMessage("second\r\n");
				Assert.Equal("second", Wait.Next(_serverReceived));
				_server.SendMessage("reply\r\n");
				Assert.Equal("reply", Wait.Next(secondReceived));
			}
		}

		[Fact]
		public void ClientReportsClosedWhenTheServerCloses()
		{
			using (TcpClientWrapper client = OpenClient(new BlockingCollection<string>()))
			{
				client.SendMessage("hello\r\n");
				Assert.Equal("hello", Wait.Next(_serverReceived));

				// The client notices that the server has closed and reports IsOpen false within
				// the timeout.
				_server.Dispose();
				Assert.True(SpinWait.SpinUntil(() => !client.IsOpen, Wait.TimeoutMs), "The client still reports open.");
			}
		}

		[Fact]
		public void OpenRefusesComSettingsAndAnAbsentServer()
		{
			var client = new TcpClientWrapper();
			// COM settings are refused with ArgumentException; with the server gone, connecting
			// throws SocketException and the client stays closed.
			Assert.Throws<ArgumentException>(() => client.Open(new ComDataParameters(), "\r\n"));

			_server.Dispose();
			Assert.ThrowsAny<SocketException>(() => client.Open(_pars, "\r\n"));
			Assert.False(client.IsOpen);
		}
	}
}
