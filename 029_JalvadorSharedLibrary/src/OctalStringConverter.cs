/*
 * Converts integer values to base-8 text and parses base-8 text back into an integer type. The
 * instance converter uses no prefix and no grouping. The static ConvertValueToString can add a
 * prefix and group digits in threes through TextNibblizer, and ConvertStringToValue accepts an
 * optional "8#" prefix.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
	// ReSharper disable once UnusedMember.Global
	public class OctalStringConverter : Singleton<OctalStringConverter>, IValueConverter
	{
		#region Constructors

		#endregion

		#region IValueConverter

		/// <summary>
		/// This path always produces plain digits with no prefix or grouping.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ConvertValueToString(value);
		}

		/// <summary>
		/// A value already of the target type is returned unchanged. Blank or non-string input
		/// gives UnsetValue.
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
			return ConvertStringToValue(sValue, targetType);
		}
		#endregion

		#region Static Members
		/// <summary>
		/// Digits are not padded to the type width, so byte 8 gives "10". Signed negatives print as
		/// two's complement: (short)-1 gives "177777". With grouping, 4095 gives "7 777".
		/// </summary>
		public static string ConvertValueToString(object value, bool printInNibbles = false, string octalPrefix="")
		{
			if (value == null)
			{
				return null;
			}

			var vType = value.GetType();
			if (vType == typeof(byte))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((byte)value, 8), printInNibbles );
			}
			if (vType == typeof(sbyte))
			{
				// Casting through byte keeps the 8-bit pattern, so -1 gives "377".
				return octalPrefix + OptionalNibblize(Convert.ToString((byte)(sbyte)value, 8), printInNibbles);
			}
			if (vType == typeof(ushort))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((ushort)value, 8), printInNibbles);
			}
			if (vType == typeof(short))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((short)value, 8), printInNibbles);
			}
			if (vType == typeof(uint))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((uint)value, 8), printInNibbles);
			}
			if (vType == typeof(int))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((int)value, 8), printInNibbles);
			}
			if (vType == typeof(ulong))
			{
				// Reinterpreting as long keeps all 64 bits, so ulong.MaxValue prints as
				// "1777777777777777777777".
				return octalPrefix + OptionalNibblize(Convert.ToString((long)(ulong)value, 8), printInNibbles);
			}
			if (vType == typeof(long))
			{
				return octalPrefix + OptionalNibblize(Convert.ToString((long)value, 8), printInNibbles);
			}

			// Let the .ToString do it's magic
			return octalPrefix + OptionalNibblize(value.ToString(), printInNibbles);
		}

		/// <summary>
		/// A count of zero means no padding; the groups are three digits long, counted from the
		/// right.
		/// </summary>
		private static string OptionalNibblize( string hexNumber, bool printInNibbles )
		{
			return printInNibbles ? TextNibblizer.PrintInNibbles(hexNumber, 0, 3) : hexNumber;
		}

		/// <summary>
		/// Only trimming and the "8#" prefix are handled, and inner spaces are kept, so grouped
		/// text fails. Digits 8 or 9, overflow and empty text all end in UnsetValue.
		/// </summary>
		public static object ConvertStringToValue(string sValue, Type targetType)
		{
			sValue = sValue.Trim();

			if (sValue.StartsWith("8#", StringComparison.InvariantCultureIgnoreCase))
			{
				sValue = sValue.Substring(2);
			}

			// See PLC Technical Reference Manual pages 2-7 to 2-11
			try
			{
				if (targetType == typeof(byte))
				{
					return Convert.ToByte(sValue, 8);
				}
				if (targetType == typeof(sbyte))
				{
					// With base 8, a full-width pattern is read as two's complement, so "377"
					// gives -1.
					return Convert.ToSByte(sValue, 8);
				}
				if (targetType == typeof(short))
				{
					return Convert.ToInt16(sValue, 8);
				}
				if (targetType == typeof(ushort))
				{
					return Convert.ToUInt16(sValue, 8);
				}
				if (targetType == typeof(int))
				{
					return Convert.ToInt32(sValue, 8);
				}
				if (targetType == typeof(uint))
				{
					return Convert.ToUInt32(sValue, 8);
				}
				if (targetType == typeof(long))
				{
					return Convert.ToInt64(sValue, 8);
				}
				if (targetType == typeof(ulong))
				{
					return Convert.ToUInt64(sValue, 8);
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
