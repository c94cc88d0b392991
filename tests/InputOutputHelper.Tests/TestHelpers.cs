using System.Collections.Concurrent;

using Xunit;

namespace InputOutputHelper.Tests
{
	/// <summary>
	/// Logger that a test hands to a connection; it keeps what the connection logged.
	/// </summary>
	internal sealed class RecordingLogger : ILoggableIO
	{
		public readonly BlockingCollection<string> Inputs = new BlockingCollection<string>();
		public readonly BlockingCollection<string> Outputs = new BlockingCollection<string>();

		public void LogInput(string message) => Inputs.Add(message);

		public void LogOutput(string message) => Outputs.Add(message);
	}

	internal static class Wait
	{
		public const int TimeoutMs = 10000;

		public static T Next<T>(BlockingCollection<T> items)
		{
			Assert.True(items.TryTake(out T item, TimeoutMs), "Nothing arrived in time.");
			return item;
		}
	}
}
