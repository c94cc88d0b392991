/*
 * Settings objects for three kinds of connection: a serial port, a TCP address plus port, and a
 * bare port number. They share an abstract base that is XML-serializable with all three subclasses
 * registered, is cloneable and exposes a UniqueIdentifier key. Each subclass defines value
 * equality over all its settings, with a hash built from the same fields, so separately created
 * objects with equal settings compare equal. Display names and descriptions come from localized
 * resources, and the serial enums are shown through their Description text.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Xml.Serialization;

namespace InputOutputHelper
{
	/// <summary>
	/// XmlInclude lets an XmlSerializer created for the base type write and read each listed
	/// subclass.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(ComDataParameters))]
	[XmlInclude(typeof(InternetProtocolParameters))]
	[XmlInclude(typeof(EndPointServerParameters))]
	public abstract class DigitalConnectionParameters : ICloneable
	{
		/// <summary>
		/// Hidden from property browsing; each subclass decides what key identifies it.
		/// </summary>
		[Browsable(false)]
		public abstract string UniqueIdentifier { get; }

		public abstract object Clone();

		/// <summary>
		/// Returns an empty string rather than the type name.
		/// </summary>
		public override string ToString()
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Parameters of COM port.
	/// </summary>
	[Serializable]
	public class ComDataParameters : DigitalConnectionParameters
	{
		public static readonly string DefaultPortName = string.Empty;

		public const int DefaultBaudRate = 115200;
		public const DataBitsDescribed DefaultDataBits = DataBitsDescribed.Eight;
		public const ParityDescribed DefaultParity = ParityDescribed.Odd;
		public const StopBitsDescribed DefaultStopBits = StopBitsDescribed.One;
		public const HandshakeDescribed DefaultHandshake = HandshakeDescribed.None;

		/// <summary>
		/// Starts from the default constants; PortName stays empty until it is set.
		/// </summary>
		public ComDataParameters()
		{
			PortName = DefaultPortName;
			BaudRate = DefaultBaudRate;
			DataBits = DefaultDataBits;
			Parity = DefaultParity;
			StopBits = DefaultStopBits;
			Handshake = DefaultHandshake;
		}


		/// <summary>
		/// Name of COM port.
		/// </summary>
		[LocalizedDisplayName("comPortName")]
		[LocalizedDescription("comPortNameDesc")]
		public string PortName { get; set; }

		/// <summary>
		/// COM port baudrate.
		/// </summary>
		[LocalizedDisplayName("comBaudRate")]
		[LocalizedDescription("comBaudRateDesc")]
		public int BaudRate { get; set; }

		/// <summary>
		/// Count of data bits used in framing of data.
		/// </summary>
		[LocalizedDisplayName("comDataBits")]
		[LocalizedDescription("comDataBitsDesc")]
		[TypeConverter(typeof(DescriptionEnumConverter))]
		public DataBitsDescribed DataBits { get; set; }

		/// <summary>
		/// Parity checking protocol for framing of data.
		/// </summary>
		[LocalizedDisplayName("comParity")]
		[LocalizedDescription("comParityDesc")]
		[TypeConverter(typeof(DescriptionEnumConverter))]
		public ParityDescribed Parity { get; set; }

		/// <summary>
		/// Count of stop bits used in framing of data.
		/// </summary>
		[LocalizedDisplayName("comStopBits")]
		[LocalizedDescription("comStopBitsDesc")]
		[TypeConverter(typeof(DescriptionEnumConverter))]
		public StopBitsDescribed StopBits { get; set; }

		/// <summary>
		/// Protocol for serial port transmission of data.
		/// </summary>
		[LocalizedDisplayName("handshake")]
		[LocalizedDescription("handshakeDesc")]
		[TypeConverter(typeof(DescriptionEnumConverter))]
		public HandshakeDescribed Handshake { get; set; }

		[Browsable(false)]
		public override string UniqueIdentifier => PortName;

		public override object Clone()
		{
			return new ComDataParameters
			{
				PortName = PortName,
				BaudRate = BaudRate,
				DataBits = DataBits,
				Parity = Parity,
				StopBits = StopBits,
				Handshake = Handshake
			};
		}

		/// <summary>
		/// Compares every setting; PortName uses ordinal string equality and may be null on both
		/// sides.
		/// </summary>
		private bool Equals(ComDataParameters other)
		{
			return string.Equals(PortName, other.PortName) && BaudRate == other.BaudRate &&
			       DataBits == other.DataBits && Parity == other.Parity && StopBits == other.StopBits &&
			       Handshake == other.Handshake;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// Requires the exact runtime type, so an instance of a derived type never compares
			// equal.
			if (obj.GetType() != GetType())
				return false;

			return Equals((ComDataParameters)obj);
		}

		/// <summary>
		/// Combines the same fields Equals uses by multiplying by 397 and XOR-ing; unchecked lets
		/// the multiplication wrap on overflow instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (PortName != null ? PortName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ BaudRate;
				hashCode = (hashCode * 397) ^ (int)DataBits;
				hashCode = (hashCode * 397) ^ (int)Parity;
				hashCode = (hashCode * 397) ^ (int)StopBits;
				hashCode = (hashCode * 397) ^ (int)Handshake;
				return hashCode;
			}
		}
	}

	[Serializable]
	public class InternetProtocolParameters : DigitalConnectionParameters
	{
		public static readonly string DefaultServerAddress = IPAddress.Loopback.ToString();
		public const int DefaultPortName = 5854;

		private string _serverAddress;

		public InternetProtocolParameters()
		{
			ServerAddress = DefaultServerAddress;
			PortNumber = DefaultPortName;
		}

		[LocalizedDisplayName("tcpServerAddress")]
		[LocalizedDescription("tcpServerAddressDesc")]
		public string ServerAddress
		{
			get { return _serverAddress; }
			// Only text that IPAddress.TryParse accepts is stored, so host names, empty text and
			// null throw FormatException and the old value stays.
			set
			{
				if (IPAddress.TryParse(value, out _))
					_serverAddress = value;
				else
					throw new FormatException("Bad format of server address.");
			}
		}

		[LocalizedDisplayName("tcpPortNumber")]
		[LocalizedDescription("tcpPortNumberDesc")]
		public int PortNumber { get; set; }

		[Browsable(false)]
		public override string UniqueIdentifier
		{
			get
			{
				if (string.IsNullOrEmpty(ServerAddress))
					return string.Empty;

				return ServerAddress + ":" + PortNumber;
			}
		}

		public override object Clone()
		{
			return new InternetProtocolParameters { ServerAddress = ServerAddress, PortNumber = PortNumber };
		}

		private bool Equals(InternetProtocolParameters other)
		{
			return string.Equals(ServerAddress, other.ServerAddress) && PortNumber == other.PortNumber;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((InternetProtocolParameters)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Same 397 combination over address and port, matching Equals.
				return ((ServerAddress != null ? ServerAddress.GetHashCode() : 0) * 397) ^ PortNumber;
			}
		}
	}

	/// <summary>
	/// Holds only a port number, defaulting to the TCP default port.
	/// </summary>
	[Serializable]
	public class EndPointServerParameters : DigitalConnectionParameters
	{
		public EndPointServerParameters()
		{
			PortNumber = InternetProtocolParameters.DefaultPortName;
		}

		[Browsable(false)]
		public override string UniqueIdentifier
		{
			// The port number alone is the key, e.g. "5854".
			get { return PortNumber.ToString(); }
		}

		[LocalizedDisplayName("tcpPortNumber")]
		[LocalizedDescription("tcpPortNumberDesc")]
		public int PortNumber { get; set; }

		public override object Clone()
		{
			return new EndPointServerParameters { PortNumber = PortNumber };
		}

		private bool Equals(EndPointServerParameters other)
		{
			return PortNumber == other.PortNumber;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((EndPointServerParameters)obj);
		}

		public override int GetHashCode()
		{
			// The port number itself serves as the hash, consistent with Equals.
			return PortNumber;
		}
	}
}
