/*
 * Formats computed numbers into delimited lines of text. OutputFormatParameters holds the
 * user-editable settings and stores delimiters in escaped form, such as backslash sequences for
 * line breaks. OutputDataFormatter snapshots the number settings into a culture when it is built.
 * It then joins values with the unescaped value delimiter, writes missing values as the
 * not-computed text and can end the line with the unescaped message delimiter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace InputOutputHelper
{
    /// <summary>
    /// Shows DecimalPointNotComma as the localized dot or comma text.
    /// </summary>
    internal class DotCommaBooleanConverter : CustomBooleanConverter
    {
        public DotCommaBooleanConverter() : base(Properties.Strings.dotStr, Properties.Strings.commaStr)
        {
        }
    }

    [Serializable]
	public class OutputFormatParameters : ICloneable
	{
		public OutputFormatParameters()
		{
			// Stored escaped as four characters, backslash r backslash n;
			// MessageDelimiterUnescaped turns it into a carriage return and a line feed.
			MessageDelimiter = "\\r\\n";
			ValueDelimiter = "|";
			NotComputedValue = "";
			DecimalPlaces = 4;
			DecimalPointNotComma = true;
		}

		private int _decimalPlaces;

		[LocalizedDisplayName("messageDelimiter")]
		[LocalizedDescription("messageDelimiterDesc")]
		public string MessageDelimiter { get; set; }

		/// <summary>
		/// Regex.Unescape runs on each read, so an invalid escape in the stored text throws during
		/// formatting, not when the property is set.
		/// </summary>
		internal string MessageDelimiterUnescaped => Regex.Unescape(MessageDelimiter);

		[LocalizedDisplayName("valueDelimiter")]
		[LocalizedDescription("valueDelimiterDesc")]
		public string ValueDelimiter { get; set; }

		internal string ValueDelimiterUnescaped => Regex.Unescape(ValueDelimiter);

		[LocalizedDisplayName("notComputedValue")]
		[LocalizedDescription("notComputedValueDesc")]
		public string NotComputedValue { get; set; }

		internal string NotComputedValueUnescaped => Regex.Unescape(NotComputedValue);

		[LocalizedDisplayName("decimalPlaces")]
		[LocalizedDescription("decimalPlacesDesc")]
		public int DecimalPlaces
		{
			get { return _decimalPlaces; }
			set
			{
				// Limited to 0 through 99; a value outside throws and leaves the old value.
				if (value < 0 || value > 99)
					throw new ArgumentOutOfRangeException(nameof(value));

				_decimalPlaces = value;
			}
		}

		[LocalizedDisplayName("decimalPoint")]
		[LocalizedDescription("decimalPointDesc")]
		[TypeConverter(typeof(DotCommaBooleanConverter))]
		public bool DecimalPointNotComma { get; set; }

		public object Clone()
		{
			return new OutputFormatParameters
			{
				MessageDelimiter = MessageDelimiter,
				ValueDelimiter = ValueDelimiter,
				NotComputedValue = NotComputedValue,
				DecimalPlaces = DecimalPlaces,
				DecimalPointNotComma = DecimalPointNotComma
			};
		}

		private bool Equals(OutputFormatParameters other)
		{
			return string.Equals(MessageDelimiter, other.MessageDelimiter) && string.Equals(ValueDelimiter, other.ValueDelimiter) && string.Equals(NotComputedValue, other.NotComputedValue) && DecimalPlaces == other.DecimalPlaces && DecimalPointNotComma == other.DecimalPointNotComma;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((OutputFormatParameters)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = DecimalPlaces;
				hashCode = (hashCode * 397) ^ (MessageDelimiter != null ? MessageDelimiter.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ValueDelimiter != null ? ValueDelimiter.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (NotComputedValue != null ? NotComputedValue.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (DecimalPointNotComma.GetHashCode());
				return hashCode;
			}
		}

		public override string ToString()
		{
			return string.Empty;
		}
	}

	public sealed class OutputDataFormatter
	{
		private readonly OutputFormatParameters _pars;
		private readonly CultureInfo _valueFormat;


		public OutputDataFormatter(OutputFormatParameters pars)
		{
			_pars = pars;

			// Clones the current culture so that the changes below stay local. Digits and
			// separator are read only here, so later edits to pars reach only the delimiters and
			// the not-computed text.
			_valueFormat = (CultureInfo)CultureInfo.CurrentCulture.Clone();

			_valueFormat.NumberFormat.NumberDecimalDigits = _pars.DecimalPlaces;
			_valueFormat.NumberFormat.NumberDecimalSeparator = _pars.DecimalPointNotComma ? "." : ",";
		}

		public string Format(double? val, bool appendValueDelimiter)
		{
			var delim = appendValueDelimiter ? _pars.ValueDelimiterUnescaped : "";

			if (val != null)
			{
				// "F" uses NumberDecimalDigits, e.g. 3.14159 with 4 places and a comma separator
				// gives "3,1416".
				return val.Value.ToString("F", _valueFormat) + delim;
			}

			return _pars.NotComputedValueUnescaped + delim;
		}

		public string Format(double?[] vals, bool appendMessageDelimiter)
		{
			string str = "";

			// Every value but the last gets the value delimiter, e.g. {1, null, 2} with "|", empty
			// not-computed text and 4 places gives "1.0000||2.0000"; an empty array yields only
			// the optional message delimiter.
			for (int i = 0; i < vals.Length; ++i)
			{
				str += Format(vals[i], i < (vals.Length - 1));
			}

			return str + (appendMessageDelimiter ? _pars.MessageDelimiterUnescaped : "");
		}
	}
}
