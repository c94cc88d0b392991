/*
 * Tests the settings classes entirely in memory. Each settings kind must survive an XML round trip
 * through a serializer built for the base type, and must compare and hash by value after cloning
 * and changing. The tests also check setter validation and that every browsable property has
 * localized property-grid texts. They cover the type converters, the casts from the described
 * enums to the System.IO.Ports enums, and the output formatter with default and custom parameters.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;

using Xunit;

namespace InputOutputHelper.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsOfEachKindRoundTripThroughXmlAsTheBaseType()
		{
			// One instance of each concrete kind, so the base-type serializer must restore every
			// subtype.
			DigitalConnectionParameters[] settings =
			{
				new ComDataParameters { PortName = "COM3", BaudRate = 9600, DataBits = DataBitsDescribed.Seven, Parity = ParityDescribed.Even, StopBits = StopBitsDescribed.OnePointFive, Handshake = HandshakeDescribed.XOnXOff },
				new InternetProtocolParameters { ServerAddress = "192.168.1.20", PortNumber = 4001 },
				new EndPointServerParameters { PortNumber = 4002 }
			};
			var serializer = new XmlSerializer(typeof(DigitalConnectionParameters));

			foreach (DigitalConnectionParameters original in settings)
			{
				var writer = new StringWriter();
				serializer.Serialize(writer, original);
				var read = (DigitalConnectionParameters)serializer.Deserialize(new StringReader(writer.ToString()));

				// IsType checks the exact type, so getting back the base type or a sibling type
				// would fail.
				Assert.IsType(original.GetType(), read);
				// The deserialized object is a separate instance, so Equal and GetHashCode must
				// compare values, not references.
				Assert.Equal(original, read);
				Assert.Equal(original.GetHashCode(), read.GetHashCode());
				Assert.Equal(original.UniqueIdentifier, read.UniqueIdentifier);
			}
			// IP settings are identified as "address:port".
			Assert.Equal("192.168.1.20:4001", settings[1].UniqueIdentifier);
		}

		[Fact]
		public void ChangedCloneIsNotEqual()
		{
			// Each clone has one property changed, so NotEqual shows that the clone is independent
			// and that one field breaks equality; the last assert shows an unchanged clone stays
			// equal.
			var com = (ComDataParameters)new ComDataParameters { PortName = "COM1" }.Clone();
			com.Handshake = HandshakeDescribed.RequestToSend;
			var ip = (InternetProtocolParameters)new InternetProtocolParameters().Clone();
			ip.PortNumber = 1;
			var endPoint = (EndPointServerParameters)new EndPointServerParameters().Clone();
			endPoint.PortNumber = 1;
			var format = (OutputFormatParameters)new OutputFormatParameters().Clone();
			format.DecimalPointNotComma = false;

			Assert.NotEqual(new ComDataParameters { PortName = "COM1" }, com);
			Assert.NotEqual(new InternetProtocolParameters(), ip);
			Assert.NotEqual(new EndPointServerParameters(), endPoint);
			Assert.NotEqual(new OutputFormatParameters(), format);
			Assert.Equal(new OutputFormatParameters(), new OutputFormatParameters().Clone());
		}

		[Fact]
		public void BadValuesAreRefused()
		{
			// Setters validate: an unparsable address throws FormatException on assignment, and
			// 100 decimal places is out of range.
			Assert.Throws<FormatException>(() => new InternetProtocolParameters { ServerAddress = "not an address" });
			Assert.Throws<ArgumentOutOfRangeException>(() => new OutputFormatParameters { DecimalPlaces = 100 });
		}

		[Fact]
		public void PropertyGridShowsLocalizedNamesAndDescriptions()
		{
			// Collects every value of the invariant resource set, using parent fallback, so the
			// asserts prove that each text comes from resources but not which key it uses.
			var resources = new ResourceManager("InputOutputHelper.Properties.Strings", typeof(ComDataParameters).Assembly)
				.GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>().Select(entry => entry.Value).ToList();

			foreach (Type type in new[] { typeof(ComDataParameters), typeof(InternetProtocolParameters), typeof(EndPointServerParameters), typeof(OutputFormatParameters) })
			{
				foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type))
				{
					// Properties hidden from the property grid are skipped.
					if (!property.IsBrowsable)
						continue;

					Assert.Contains(property.DisplayName, resources);
					Assert.Contains(property.Description, resources);
				}
			}
		}

		[Fact]
		public void ConvertersShowAndParseTheirTexts()
		{
			PropertyDescriptorCollection com = TypeDescriptor.GetProperties(typeof(ComDataParameters));
			// The StopBits converter maps the description "1.5" both ways, while the Handshake
			// converter also accepts the member name "RequestToSend" instead of its description
			// "RTS/CTS".
			Assert.Equal("1.5", com["StopBits"].Converter.ConvertToString(StopBitsDescribed.OnePointFive));
			Assert.Equal(StopBitsDescribed.OnePointFive, com["StopBits"].Converter.ConvertFromString("1.5"));
			Assert.Equal(HandshakeDescribed.RequestToSend, com["Handshake"].Converter.ConvertFromString("RequestToSend"));

			TypeConverter decimalPoint = TypeDescriptor.GetProperties(typeof(OutputFormatParameters))["DecimalPointNotComma"].Converter;
			// The two texts for the bool are not fixed here; the test only requires that they
			// differ and that each parses back.
			string dot = decimalPoint.ConvertToString(true);
			string comma = decimalPoint.ConvertToString(false);
			Assert.NotEqual(dot, comma);
			Assert.Equal(true, decimalPoint.ConvertFromString(dot));
			Assert.Equal(false, decimalPoint.ConvertFromString(comma));
		}

		[Fact]
		public void DescribedEnumsCastToTheirSerialPortCounterparts()
		{
			// Matching names after the cast prove that the numeric values line up with the
			// System.IO.Ports enums.
			foreach (ParityDescribed value in Enum.GetValues<ParityDescribed>())
				Assert.Equal(value.ToString(), ((Parity)value).ToString());
			foreach (StopBitsDescribed value in Enum.GetValues<StopBitsDescribed>())
				Assert.Equal(value.ToString(), ((StopBits)value).ToString());
			foreach (HandshakeDescribed value in Enum.GetValues<HandshakeDescribed>())
				Assert.Equal(value.ToString(), ((Handshake)value).ToString());
			Assert.Equal(7, (int)DataBitsDescribed.Seven);
		}

		[Fact]
		public void FormatterWritesDefaultParameters()
		{
			var formatter = new OutputDataFormatter(new OutputFormatParameters());

			// Defaults as shown: four decimals, a dot, "|" between values and "\r\n" after a
			// message; a single value gets a trailing "|", 1.23456 rounds to "1.2346", and null
			// becomes empty text.
			Assert.Equal("1.5000|", formatter.Format(1.5, true));
			Assert.Equal("1.2346|-2.0000||3.0000\r\n", formatter.Format(new double?[] { 1.23456, -2, null, 3 }, true));
		}

		[Fact]
		public void FormatterWritesCommaEscapedDelimitersAndNotComputedValue()
		{
			var pars = new OutputFormatParameters { MessageDelimiter = "\\n", ValueDelimiter = "\\t", NotComputedValue = "N/A", DecimalPlaces = 1, DecimalPointNotComma = false };
			var formatter = new OutputDataFormatter(pars);

			// The escaped "\\n" and "\\t" become a real newline and tab; 0.26 with one decimal and
			// a comma gives "0,3", and false leaves out the message delimiter.
			Assert.Equal("0,3\tN/A\t2,0", formatter.Format(new double?[] { 0.26, null, 2 }, false));
			Assert.Equal("N/A\n", formatter.Format(new double?[] { null }, true));
		}
	}
}
