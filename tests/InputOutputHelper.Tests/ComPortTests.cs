/*
 * Tests the serial wrappers over a pair of pseudo-terminals that a socat process links in a fresh
 * temporary folder for each test instance. The ASCII wrapper always opens end A and the binary
 * wrapper end B, so what one writes the other receives. Event handlers push received messages and
 * bytes into blocking collections, and Wait.Next takes them with a timeout. This keeps the
 * assertions in order although the events arrive on other threads.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using Xunit;

namespace InputOutputHelper.Tests
{
	/// <summary>
	/// Each test gets a fresh pair of pseudo-terminals linked by socat, like a null-modem cable: one wrapper opens each end.
	/// </summary>
	public class ComPortTests : IDisposable
	{
		private readonly string _folder = Directory.CreateTempSubdirectory("socat").FullName;
		private readonly Process _socat;
		private readonly ComDataParameters _endA;
		private readonly ComDataParameters _endB;

		public ComPortTests()
		{
			_endA = new ComDataParameters { PortName = Path.Combine(_folder, "ttyA"), BaudRate = 9600, Parity = ParityDescribed.None };
			_endB = new ComDataParameters { PortName = Path.Combine(_folder, "ttyB"), BaudRate = 9600, Parity = ParityDescribed.None };
			_socat = Process.Start("socat", $"pty,raw,echo=0,link={_endA.PortName} pty,raw,echo=0,link={_endB.PortName}");
			// socat creates the links asynchronously, so the constructor waits for both before any
			// test opens them.
			Assert.True(SpinWait.SpinUntil(() => File.Exists(_endA.PortName) && File.Exists(_endB.PortName), Wait.TimeoutMs), "socat made no links.");
		}

		public void Dispose()
		{
			// WaitForExit makes sure the process has ended before the folder holding its links is
			// deleted.
			_socat.Kill();
			_socat.WaitForExit();
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// The handler is attached before Open so that no early message is raised without a
		/// listener.
		/// </summary>
		private ComPortAsciiWrapper OpenAscii(bool readCharsOnly, BlockingCollection<string> received, params string[] delimiters)
		{
			var ascii = new ComPortAsciiWrapper(readCharsOnly);
			ascii.MessageReceived += (sender, e) => received.Add(e.Message);
			ascii.Open(_endA, delimiters);
			return ascii;
		}

		private ComPortBinaryWrapper OpenBinary(BlockingCollection<byte> received)
		{
			var binary = new ComPortBinaryWrapper();
			binary.ByteReceived += (sender, e) => received.Add(e.Message);
			binary.Open(_endB);
			return binary;
		}

		[Fact]
		public void AsciiAndBinaryWrappersExchangeMessagesAcrossTheCable()
		{
			var asciiReceived = new BlockingCollection<string>();
			var binaryReceived = new BlockingCollection<byte>();
			var logger = new RecordingLogger();
			using (ComPortAsciiWrapper ascii = OpenAscii(false, asciiReceived, "\r\n", ";"))
			using (ComPortBinaryWrapper binary = OpenBinary(binaryReceived))
			{
				ascii.SetLogger(logger);

				// "one\r\ntw" raises "one" at once while "tw" waits for more; the second send
				// writes only 10 of 17 bytes, "o;;three\r\n", so "two" ends at the first ";", the
				// empty piece between ";;" raises nothing, and "ignored" is never sent.
				binary.SendMessage("one\r\ntw");
				Assert.Equal("one", Wait.Next(asciiReceived));
				byte[] rest = Encoding.ASCII.GetBytes("o;;three\r\nignored");
				binary.SendMessage(rest, rest.Length - "ignored".Length);
				Assert.Equal("two", Wait.Next(asciiReceived));
				Assert.Equal("three", Wait.Next(asciiReceived));
				// The logger receives the raw input with its delimiters; only the concatenation is
				// checked, not how reads were chunked.
				Assert.Equal("one\r\ntwo;;three\r\n", string.Concat(logger.Inputs));

				// No delimiter is appended on send: "hi" arrives as two bytes and is logged
				// exactly as given.
				ascii.SendMessage("hi");
				Assert.Equal((byte)'h', Wait.Next(binaryReceived));
				Assert.Equal((byte)'i', Wait.Next(binaryReceived));
				Assert.Equal("hi", Wait.Next(logger.Outputs));
			}
		}

		[Fact]
		public void ReadCharsOnlyRaisesEachCharacterAndNullDelimitersRaiseEachChunk()
		{
			var received = new BlockingCollection<string>();
			using (ComPortBinaryWrapper binary = OpenBinary(new BlockingCollection<byte>()))
			{
				// The first wrapper is disposed before the second opens, since both use end A.
				using (OpenAscii(true, received))
				{
					// With readCharsOnly set and no delimiters, each character is raised as its
					// own message.
					binary.SendMessage("ab");
					Assert.Equal("a", Wait.Next(received));
					Assert.Equal("b", Wait.Next(received));
				}

				// A null delimiter array makes a received chunk one message with its CRLF kept.
				using (OpenAscii(false, received, null))
				{
					binary.SendMessage("x\r\ny");
					Assert.Equal("x\r\ny", Wait.Next(received));
				}
			}
		}

		[Fact]
		public void GetResponseForMessageReturnsPrefixedAnswerOrNullAfterTimeout()
		{
			var asciiReceived = new BlockingCollection<string>();
			var device = new ComPortBinaryWrapper();
			// The fake device answers each "\n" with a busy line followed by the real answer.
			device.ByteReceived += (sender, e) =>
			{
				if (e.Message == '\n')
					device.SendMessage("BUSY\r\nOK:ping\r\n");
			};
			device.Open(_endB);
			using (device)
			using (ComPortAsciiWrapper ascii = OpenAscii(false, asciiReceived, "\r\n"))
			{
				// The call returns the first message that starts with "OK" and skips "BUSY", yet
				// both still raise MessageReceived, as the next two asserts show.
				Assert.Equal("OK:ping", ascii.GetResponseForMessage("ping\r\n", "OK", Wait.TimeoutMs));
				Assert.Equal("BUSY", Wait.Next(asciiReceived));
				Assert.Equal("OK:ping", Wait.Next(asciiReceived));

				// No message starts with "NONE", so the call returns null after 300 ms.
				Assert.Null(ascii.GetResponseForMessage("ping\r\n", "NONE", 300));
			}
		}

		[Fact]
		public void ReopenKeepsTheSettingsAndDisposeCloses()
		{
			var asciiReceived = new BlockingCollection<string>();
			ComPortAsciiWrapper ascii = OpenAscii(false, asciiReceived, "\r\n");
			using (ComPortBinaryWrapper binary = OpenBinary(new BlockingCollection<byte>()))
			{
				// Reopen keeps end A and the CRLF delimiter, which the split "after reopen"
				// message proves.
				ascii.Reopen();
				Assert.True(ascii.IsOpen);

				binary.SendMessage("after reopen\r\n");
				Assert.Equal("after reopen", Wait.Next(asciiReceived));

				// Disposed explicitly rather than by using, so that IsOpen can be checked
				// afterwards.
				ascii.Dispose();
				Assert.False(ascii.IsOpen);
			}
		}

		[Fact]
		public void WrongSettingsNullBufferAndRtsOnClosedPortAreRefused()
		{
			var ascii = new ComPortAsciiWrapper(false);
			// IP settings given to a serial wrapper raise ArgumentException, and RTS calls on a
			// never-opened port throw InvalidOperationException while RtsEnabled stays false.
			Assert.Throws<ArgumentException>(() => ascii.Open(new InternetProtocolParameters(), "\r\n"));
			Assert.Throws<InvalidOperationException>(() => ascii.ActivateRts());
			Assert.Throws<InvalidOperationException>(() => ascii.DeactivateRts());
			Assert.False(ascii.RtsEnabled);

			// A null buffer is refused even when the count is zero.
			Assert.Throws<ArgumentNullException>(() => new ComPortBinaryWrapper().SendMessage(null, 0));
		}
	}
}
