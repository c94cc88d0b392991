using System.ComponentModel;

namespace InputOutputHelper
{
	/// <summary>
	/// Count of data bits of COM port, shown by its description.
	/// </summary>
	public enum DataBitsDescribed
	{
		[Description("5")] Five = 5,
		[Description("6")] Six = 6,
		[Description("7")] Seven = 7,
		[Description("8")] Eight = 8
	}

	/// <summary>
	/// Parity of COM port with the values of System.IO.Ports.Parity, shown by its description.
	/// </summary>
	public enum ParityDescribed
	{
		[Description("None")] None = 0,
		[Description("Odd")] Odd = 1,
		[Description("Even")] Even = 2,
		[Description("Mark")] Mark = 3,
		[Description("Space")] Space = 4
	}

	/// <summary>
	/// Stop bits of COM port with the values of System.IO.Ports.StopBits, shown by its description.
	/// </summary>
	public enum StopBitsDescribed
	{
		[Description("1")] One = 1,
		[Description("2")] Two = 2,
		[Description("1.5")] OnePointFive = 3
	}

	/// <summary>
	/// Handshake of COM port with the values of System.IO.Ports.Handshake, shown by its description.
	/// </summary>
	public enum HandshakeDescribed
	{
		[Description("None")] None = 0,
		[Description("XON/XOFF")] XOnXOff = 1,
		[Description("RTS/CTS")] RequestToSend = 2,
		[Description("RTS/CTS + XON/XOFF")] RequestToSendXOnXOff = 3
	}
}
