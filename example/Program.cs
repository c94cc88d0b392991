/*
 * Reads connection settings from the XML file named by the first argument and picks a wrapper: a
 * serial one for COM settings, otherwise a TCP server if the second argument is "server", else a
 * TCP client. It then relays console lines until standard input ends. A line like "?OK ping" is
 * sent as a request whose answer must start with "OK", and other lines are sent as they are. Every
 * outgoing line gets the CRLF delimiter appended, and incoming data is split on that same
 * delimiter.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace InputOutputHelper.Example
{
	/// <summary>
	/// Line terminal over a connection setting stored as XML: sends each line of standard input and prints what arrives.
	/// </summary>
	internal static class Program
	{
		private const string Delimiter = "\r\n";

		private static int Main(string[] args)
		{
			// Exit code 2 marks a usage error and 1 marks unreadable settings.
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: dotnet run --project example -- SETTINGS.xml [server]");
				return 2;
			}

			DigitalConnectionParameters pars;
			try
			{
				// The serializer is built for the base type, yet it yields the concrete settings
				// kind, which the type test below depends on.
				using (var stream = File.OpenRead(args[0]))
					pars = (DigitalConnectionParameters)new XmlSerializer(typeof(DigitalConnectionParameters)).Deserialize(stream);
			}
			catch (Exception ex)
			{
				// XmlSerializer wraps parse errors in an InvalidOperationException, so the inner
				// message is shown when there is one.
				Console.Error.WriteLine("Cannot read settings " + args[0] + ": " + (ex.InnerException ?? ex).Message);
				return 1;
			}

			Console.WriteLine("Connection: " + pars.UniqueIdentifier);

			IAsciiPointToPointConnection connection;
			if (pars is ComDataParameters)
				connection = new ComPortAsciiWrapper(false);
			else if (args.Length > 1 && args[1] == "server")
				connection = new TcpServerWrapper();
			else
				connection = new TcpClientWrapper();

			using (connection)
			{
				// The logger and the handler are attached before Open, so they are in place before
				// any data can arrive.
				connection.SetLogger(new ConsoleLogger());
				connection.MessageReceived += (sender, e) => Console.WriteLine("message: " + e.Message);
				connection.Open(pars, Delimiter);

				string line;
				while ((line = Console.ReadLine()) != null)
				{
					int space = line.IndexOf(' ');
					// Example: in "?OK ping" the space is at index 3, so the prefix is
					// Substring(1, 2) = "OK" and "ping\r\n" is sent; "? x" gives an empty prefix.
					if (line.StartsWith("?") && space > 0)
					{
						string answer = connection.GetResponseForMessage(line.Substring(space + 1) + Delimiter, line.Substring(1, space - 1));
						// A null result is printed as "no answer".
						Console.WriteLine(answer == null ? "no answer" : "answer: " + answer);
					}
					else
					{
						connection.SendMessage(line + Delimiter);
					}
				}
			}

			return 0;
		}

		private class ConsoleLogger : ILoggableIO
		{
			public void LogInput(string message) => Console.WriteLine("in:  " + Escape(message));

			public void LogOutput(string message) => Console.WriteLine("out: " + Escape(message));

			private static string Escape(string message) => message.Replace("\r", "\\r").Replace("\n", "\\n");
		}
	}
}
