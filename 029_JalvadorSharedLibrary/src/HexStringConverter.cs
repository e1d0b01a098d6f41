/*
 * Converts integer values to fixed-width upper-case hex text with a prefix, and parses hex or
 * decimal text back into an integer type. The instance converter uses its HexPrefix property, "$"
 * by default. The static methods can also group digits in fours through TextNibblizer, or force
 * hex parsing. Parsing recognises several hex markers, so text typed without one is read as
 * decimal.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	// ReSharper disable once UnusedMember.Global
	public class HexStringConverter : Singleton<HexStringConverter>, IValueConverter
	{
		#region Constructors
		public const string DefaultHexPrefix = "$";

		public string HexPrefix { get; set; }

		public HexStringConverter()
		{
			HexPrefix = DefaultHexPrefix;
		}
		#endregion

		#region IValueConverter

		/// <summary>
		/// No grouping is applied here, only the instance prefix.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ConvertValueToString(value, HexPrefix);
		}

		/// <summary>
		/// A value already of the target type is returned unchanged. Blank or non-string input
		/// gives UnsetValue. Text without a recognised hex marker is parsed as decimal, so "10"
		/// gives 10 and "FF" fails.
		/// </summary>
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if( value == null)
			{
				return null;
			}
			if( value.GetType() == targetType )
			{
				return value;
			}
			var sValue = value as string;
			if( string.IsNullOrWhiteSpace( sValue ))
			{
				return DependencyProperty.UnsetValue;
			}
			return ConvertStringToValue(sValue, targetType);
		}
		#endregion

		#region Static Members
		/// <summary>
		/// Widths follow the type size, from two digits for a byte to sixteen for a long. Signed
		/// negatives show as two's complement: (short)-1 gives "$FFFF". With grouping, 0x12345678
		/// as an int gives "$1234 5678". Non-integer values fall back to ToString without the
		/// prefix.
		/// </summary>
		public static string ConvertValueToString(object value, string hexPrefix = DefaultHexPrefix, bool printInNibbles = false)
		{
			if (value == null)
			{
				return null;
			}

			var vType = value.GetType();
			if (vType == typeof(byte))
			{
				return hexPrefix + OptionalNibblize(((byte)value).ToString("X2"), printInNibbles);
			}
			if (vType == typeof(sbyte))
			{
				return hexPrefix + OptionalNibblize(((sbyte)value).ToString("X2"), printInNibbles);
			}
			if (vType == typeof(ushort))
			{
				return hexPrefix + OptionalNibblize(((ushort)value).ToString("X4"), printInNibbles);
			}
			if (vType == typeof(short))
			{
				return hexPrefix + OptionalNibblize(((short)value).ToString("X4"), printInNibbles);
			}
			if (vType == typeof(uint))
			{
				return hexPrefix + OptionalNibblize(((uint)value).ToString("X8"), printInNibbles);
			}
			if (vType == typeof(int))
			{
				return hexPrefix + OptionalNibblize(((int)value).ToString("X8"), printInNibbles);
			}
			if (vType == typeof(ulong))
			{
				return hexPrefix + OptionalNibblize(((ulong)value).ToString("X16"), printInNibbles);
			}
			if( vType == typeof(long))
			{
				return hexPrefix + OptionalNibblize(((long)value).ToString("X16"), printInNibbles);
			}

			// Let the .ToString do it's magic
			return OptionalNibblize(value.ToString(), printInNibbles );
		}

		/// <summary>
		/// A count of zero means no extra padding, only splitting into groups of four characters
		/// from the right.
		/// </summary>
		private static string OptionalNibblize( string hexNumber, bool printInNibbles )
		{
			return printInNibbles ? TextNibblizer.PrintInNibbles(hexNumber, 0, 4) : hexNumber;
		}

		/// <summary>
		/// Markers are checked in a fixed order: "0x", then "16#", then "$", then an "h" suffix.
		/// Each one forces HexNumber and is removed before parsing. NumberStyles.Integer permits a
		/// sign and surrounding spaces, while HexNumber permits neither sign nor prefix.
		/// </summary>
		public static object ConvertStringToValue(string sValue, Type targetType, bool explicitHexFormat = false)
		{
			sValue = sValue.Trim();
			// If the string is not explicitly a hex number, maybe we should try to parse it as one, otherwise parse as Dec.
			var numberStyles = explicitHexFormat ? NumberStyles.HexNumber : NumberStyles.Integer;
			// See PLC Technical Reference Manual pages 2-7 to 2-11
			if (sValue.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
			{
				numberStyles = NumberStyles.HexNumber;
				sValue = sValue.Substring(2);
			}
			else if( sValue.StartsWith("16#", StringComparison.InvariantCultureIgnoreCase) )
			{
				numberStyles = NumberStyles.HexNumber;
				sValue = sValue.Substring(3);
			}
			else if (sValue.StartsWith("$", StringComparison.InvariantCultureIgnoreCase))
			{
				numberStyles = NumberStyles.HexNumber;
				sValue = sValue.Substring(1);
			}
			else if (sValue.EndsWith("h", StringComparison.InvariantCultureIgnoreCase))
			{
				numberStyles = NumberStyles.HexNumber;
				sValue = sValue.Substring(0, sValue.Length - 1);
			}

			// Remove leading zeros
			if (sValue.Length > 1)
			{
				// For example, "$00FF" becomes "00FF" and then "FF", which gives 255 as a byte. A
				// string of only zeros collapses to "0", and a single character is left as it is.
				sValue = sValue.TrimStart('0');
				if (string.IsNullOrEmpty(sValue))
				{
					sValue = "0";
				}
			}

			if (targetType == typeof(byte))
			{
				byte v;
				if (byte.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(sbyte))
			{
				sbyte v;
				// HexNumber reads the digits as two's complement for signed types, so "FF" gives
				// -1.
				if (sbyte.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(short))
			{
				short v;
				if (short.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(ushort))
			{
				ushort v;
				if (ushort.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(int))
			{
				int v;
				if (int.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(uint))
			{
				uint v;
				if (uint.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(long))
			{
				long v;
				if (long.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			if (targetType == typeof(ulong))
			{
				ulong v;
				if (ulong.TryParse(sValue, numberStyles, CultureInfo.InvariantCulture, out v))
					return v;
			}
			// A failed TryParse falls through the later checks, none of which match, so a bad
			// number, an empty string left after a marker, and an unsupported type all end here.
			return DependencyProperty.UnsetValue;
		}
		#endregion
	}
}
