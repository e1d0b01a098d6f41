/*
 * Extension methods that parse strings into enum values, including nullable enums, and into
 * System.Drawing.Size. The enum parsers accept only exact defined names: TryParse reports failure
 * with false, and Parse throws a FormatException with a localized message. The Size parser uses
 * the Size type converter and turns any exception into false with Size.Empty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Policy;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
// ReSharper disable RedundantStringFormatCall
// ReSharper disable RedundantNameQualifier
// ReSharper disable UnusedMember.Global
namespace Jalvador.SharedLibrary
{
	public static class ConverterExtensions
	{
		#region ValueConverters

		#region TryParse & Parse
		/// <summary>
		/// returnValue starts as default(T), so on failure a nullable T is null and a plain enum is
		/// its zero value.
		/// </summary>
		public static bool TryParse<T>( this string valueToParse, out T returnValue )
		{
			returnValue = default(T);

			var enumType = typeof( T );
			// Nullable -> get underlying type
			if( enumType.IsGenericType && enumType.GetGenericTypeDefinition().Equals( typeof( Nullable<> ) ) )
			{
				var underlyingType = new NullableConverter( typeof( T ) );
				enumType = underlyingType.UnderlyingType;
			}

			// Enum.IsDefined with a string matches member names case-sensitively, so a numeric
			// string such as "1" or a differently cased name is rejected. T must be an enum or
			// nullable enum, or this call throws.
			if( !Enum.IsDefined( enumType, (object)valueToParse ) )
			{
				return false;
			}

			TypeConverter converter = TypeDescriptor.GetConverter( enumType );
			returnValue = (T)converter.ConvertFromString( valueToParse );
			return true;
		}

		public static T Parse<T>( this string valueToParse )
		{
			var enumType = typeof(T);
			// Nullable -> get underlying type
			if( enumType.IsGenericType && enumType.GetGenericTypeDefinition().Equals( typeof( Nullable<> ) ))
			{
				var underlyingType = new NullableConverter(typeof (T));
				enumType = underlyingType.UnderlyingType;
			}

			if( Enum.IsDefined( enumType, (object)valueToParse ) )
			{
				TypeConverter converter = TypeDescriptor.GetConverter( enumType );
				return (T)converter.ConvertFromString( valueToParse );
			}
			else
			{
				throw new FormatException( string.Format(Localizable.StrCannotParse_0_1_, typeof(T).ToString(), valueToParse));
			}
		}

		/// <summary>
		/// Any exception from the converter, such as on malformed text, is caught and reported as
		/// false with Size.Empty.
		/// </summary>
		public static bool TryParse( this string valueToParse, out Size returnValue )
		{
			try
			{
				var sizeConverter = TypeDescriptor.GetConverter( typeof(Size) );
				returnValue = (Size)sizeConverter.ConvertFromString( valueToParse );
				return true;
			}
			catch(Exception )
			{
				returnValue = Size.Empty;
				return false;
			}
		}
		#endregion
	#endregion
	}
}
