/*
 * Turns integer values into base-2 text for WPF bindings and parses that text back into the
 * binding's integer type. Convert and ConvertBack read an optional boolean parameter that switches
 * on grouping into 4-digit blocks, then call the static ConvertValueToString and
 * ConvertStringToValue, which other code can also call directly. Grouping is done by
 * TextNibblizer, and the parser strips the spaces it adds, so grouped output can be read back.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Text.RegularExpressions;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	// ReSharper disable once UnusedMember.Global
	public class BinaryStringConverter : Singleton<BinaryStringConverter>, IValueConverter
	{
		#region Constructors

		#endregion

		#region IValueConverter

		/// <summary>
		/// A parameter whose text parses as a boolean selects grouping. A null parameter, or any
		/// other text, gives ungrouped digits.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool printInNibbles;
			if (parameter != null && Boolean.TryParse(parameter.ToString(), out printInNibbles))
			{
				return ConvertValueToString(value, printInNibbles);
			}
			return ConvertValueToString(value, false);
		}

		/// <summary>
		/// A value already of the target type is returned unchanged. Blank or non-string input
		/// gives UnsetValue instead of a number.
		/// </summary>
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			if (value.GetType() == targetType)
			{
				return value;
			}
			var sValue = value as string;
			if (string.IsNullOrWhiteSpace(sValue))
			{
				return DependencyProperty.UnsetValue;
			}
			bool printInNibbles;
			if (parameter != null && Boolean.TryParse(parameter.ToString(), out printInNibbles))
			{
				return ConvertStringToValue(sValue, targetType, printInNibbles);
			}
			return ConvertStringToValue(sValue, targetType, false);
		}
		#endregion

		#region Static Members
		/// <summary>
		/// When grouping is on, each integer type is padded to its full width. The last argument to
		/// OptionalNibblize counts 4-digit groups, so a byte becomes 8 digits (5 gives "0000 0101")
		/// and a ushort becomes 16. Signed types print as two's complement bits, so (short)-1 gives
		/// sixteen 1s.
		/// </summary>
		public static string ConvertValueToString(object value, bool printInNibbles = false, string binaryPrefix = "")
		{
			if (value == null)
			{
				return null;
			}

			var vType = value.GetType();
			if (vType == typeof(byte))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((byte)value, 2), printInNibbles, 2);
			}
			if (vType == typeof(sbyte))
			{
				// Casting through byte keeps the 8-bit pattern, so -1 prints as "11111111" and not
				// as a 32-bit string.
				return binaryPrefix + OptionalNibblize(Convert.ToString((byte)(sbyte)value, 2), printInNibbles, 2);
			}
			if (vType == typeof(ushort))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((ushort)value, 2), printInNibbles, 4);
			}
			if (vType == typeof(short))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((short)value, 2), printInNibbles, 4);
			}
			if (vType == typeof(uint))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((uint)value, 2), printInNibbles, 8);
			}
			if (vType == typeof(int))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((int)value, 2), printInNibbles, 8);
			}
			if (vType == typeof(ulong))
			{
				// Reinterpreting the ulong as long keeps all 64 bits, which the long overload then
				// prints.
				return binaryPrefix + OptionalNibblize(Convert.ToString((long)(ulong)value, 2), printInNibbles, 16);
			}
			if (vType == typeof(long))
			{
				return binaryPrefix + OptionalNibblize(Convert.ToString((long)value, 2), printInNibbles, 16);
			}

			// Let the .ToString do it's magic
			return binaryPrefix + OptionalNibblize(value.ToString(), printInNibbles, 0);
		}

		private static string OptionalNibblize( string hexNumber, bool printInNibbles, int nibblesCount)
		{
			return printInNibbles ? TextNibblizer.PrintInNibbles(hexNumber, nibblesCount, 4) : hexNumber;
		}

		/// <summary>
		/// The steps run in order: the ends are trimmed, an optional "2#" prefix is removed, and
		/// inner spaces are removed only when grouping is on. Text with inner spaces and grouping
		/// off therefore fails. Bad digits, overflow and empty text throw exceptions that are
		/// swallowed, and unmatched types fall through, so all of these give UnsetValue.
		/// </summary>
		public static object ConvertStringToValue(string sValue, Type targetType, bool printInNibbles = false)
		{
			sValue = sValue.Trim();

			if (sValue.StartsWith("2#", StringComparison.InvariantCultureIgnoreCase))
			{
				sValue = sValue.Substring(2);
			}

			if( printInNibbles)
			{
				// First remove all spaces
				var whitespaceRegex = new Regex(@"\s+");
				sValue = whitespaceRegex.Replace(sValue, "");
			}

			// See PLC Technical Reference Manual pages 2-7 to 2-11
			try
			{
				if (targetType == typeof(byte))
				{
					return Convert.ToByte(sValue, 2);
				}
				if (targetType == typeof(sbyte))
				{
					// With base 2, a full-width pattern is read as two's complement, so "11111111"
					// gives -1 rather than overflowing.
					return Convert.ToSByte(sValue, 2);
				}
				if (targetType == typeof(short))
				{
					return Convert.ToInt16(sValue, 2);
				}
				if (targetType == typeof(ushort))
				{
					return Convert.ToUInt16(sValue, 2);
				}
				if (targetType == typeof(int))
				{
					return Convert.ToInt32(sValue, 2);
				}
				if (targetType == typeof(uint))
				{
					return Convert.ToUInt32(sValue, 2);
				}
				if (targetType == typeof(long))
				{
					return Convert.ToInt64(sValue, 2);
				}
				if (targetType == typeof(ulong))
				{
					return Convert.ToUInt64(sValue, 2);
				}
			}
			catch( Exception )
			{
			}
			return DependencyProperty.UnsetValue;
		}
		#endregion
	}
}
