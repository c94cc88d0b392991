/*
 * Base type converter that shows a bool as one of two fixed strings and parses it back; subclasses
 * supply the pair through the protected constructor.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace InputOutputHelper
{
	internal class CustomBooleanConverter : BooleanConverter
	{
		private readonly string _falseStr;
		private readonly string _trueStr;


		protected CustomBooleanConverter(string trueStr, string falseStr)
		{
			_trueStr = trueStr;
			_falseStr = falseStr;
		}

		/// <summary>
		/// Only string conversions are offered, in either direction.
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(String);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			return srcType == typeof(String);
		}

		public override object ConvertTo(ITypeDescriptorContext context,
			CultureInfo culture, object value, Type destType)
		{
			if ((bool)value)
				return _trueStr;
			else
				return _falseStr;
		}

		public override object ConvertFrom(ITypeDescriptorContext context,
			CultureInfo culture, object value)
		{
			// Any string other than the exact true text, including the false text or an unknown
			// value, parses as false.
			if ((String)value == _trueStr)
				return true;
			else
				return false;
		}
	}
}
