/*
 * Enum type converter that displays each member by its Description attribute text, falling back to
 * the member name, and parses either form back to the enum value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace InputOutputHelper
{
	internal class DescriptionEnumConverter : EnumConverter
	{
		private readonly Type _enumType;

		public DescriptionEnumConverter(Type type) : base(type)
		{
			_enumType = type;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			return destType == typeof(string);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			// Finds the field named after the member; a member without a Description is shown by
			// ToString, which gives its plain name.
			DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(_enumType.GetField(Enum.GetName(_enumType, value)), typeof(DescriptionAttribute));

			return attr == null ? value.ToString() : attr.Description;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
		{
			return srcType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// Descriptions are tried first, in field order, with an exact case-sensitive compare;
			// if none matches, the string is parsed as a member name, and Enum.Parse throws for an
			// unknown one.
			foreach (FieldInfo fi in _enumType.GetFields())
			{
				DescriptionAttribute attr = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

				if ((attr != null) && ((string)value == attr.Description))
					return Enum.Parse(_enumType, fi.Name);
			}

			return Enum.Parse(_enumType, (string)value);
		}
	}
}
