/*
 * Compares a bound value, usually an enum, with the binding parameter and returns MatchResult or
 * UnmatchResult; the static presets give bool and Visibility pairs. ConvertBack is the reverse:
 * when the target reports the match result, it parses the parameter into the target enum type.
 * Otherwise it returns DoNothing, so the source is left unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public class EnumValueCompareConverter : Singleton<EnumValueCompareConverter>, IValueConverter
	{
		#region Instance

		public static EnumValueCompareConverter ConvertToTrue = new EnumValueCompareConverter();
		public static EnumValueCompareConverter ConvertToFalse = new EnumValueCompareConverter{MatchResult = BoxedBool.False, UnmatchResult = BoxedBool.True};
		public static EnumValueCompareConverter ConvertToVisibleCollapsed = new EnumValueCompareConverter { MatchResult = Visibility.Visible, UnmatchResult = Visibility.Collapsed };
		public static EnumValueCompareConverter ConvertToCollapsedVisible = new EnumValueCompareConverter { MatchResult = Visibility.Collapsed, UnmatchResult = Visibility.Visible };

		#endregion Instance

		public object MatchResult { get; set; }
		public object UnmatchResult { get; set; }

		#region Constructors

		public EnumValueCompareConverter()
		{
			MatchResult = BoxedBool.True;
			UnmatchResult = BoxedBool.False;
		}

		#endregion

		#region Private Instance Members

		/// <summary>
		/// Both null counts as equal and only one null as unequal. The same types use Equals.
		/// Different types, such as an enum against a string parameter, are compared by their
		/// names.
		/// </summary>
		private bool MatchValues( object v1, object v2 )
		{
			if( v1 == null || v2 == null )
			{
				return v1 == v2;
			}

			var t1 = v1.GetType();
			var t2 = v2.GetType();
			if( t1 == t2 )
			{
				return v1.Equals( v2 );
			}

			// Case of [Enum.Boolean] & [string (True/False)]
			var v1String = t1.IsEnum ? Enum.GetName( t1, v1 ) : v1.ToString();
			var v2String = t2.IsEnum ? Enum.GetName( t2, v2 ) : v2.ToString();
			// For example, Color.Red against the parameter "Red" gives "Red" on both sides and
			// matches. The comparison is ordinal, so case must agree, and an undefined enum value
			// has no name and never matches a non-empty string.
			return string.CompareOrdinal( v1String, v2String ) == 0;
		}

		#endregion

		#region IValueConverter

		object IValueConverter.Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			if( value == null )
			{
				return Binding.DoNothing;
			}

			var type = value as Type;
			if( type == null )
			{
				type = value.GetType();
			}
			if( type == null )
			{
				return Binding.DoNothing;
			}
			if( parameter == null || value == null )
			{
				// With a non-null value, a null parameter always yields DoNothing.
				return parameter != value ? Binding.DoNothing : MatchResult;
			}
			return !MatchValues( value, parameter ) ? UnmatchResult : MatchResult;
		}

		object IValueConverter.ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			if( parameter == null || value == null )
			{
				return parameter != value ? Binding.DoNothing : MatchResult;
			}
			// The parameter is parsed case-insensitively into targetType, so targetType must be an
			// enum type that has a member with that name.
			return MatchValues( value, MatchResult ) ? Enum.Parse( targetType, parameter.ToString(), true ) : Binding.DoNothing;
		}

		#endregion
	}
}
