using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;

// ReSharper disable once CheckNamespace
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// a String.IsNullOrEmpty converter basically
	/// </summary>
	public class NullOrEmptyConverter : IValueConverter
	{
		#region Static Instances

		/// <summary>
		/// Ready-made instances for XAML covering the common Visibility and bool mappings of null
		/// or empty against non-null values.
		/// </summary>
		public static NullOrEmptyConverter NullToCollapsed = new NullOrEmptyConverter {NonNullValue = Visibility.Visible, NullValue = Visibility.Collapsed};
		public static NullOrEmptyConverter NullToHidden = new NullOrEmptyConverter {NonNullValue = Visibility.Visible, NullValue = Visibility.Hidden};
		public static NullOrEmptyConverter NonNullToHidden = new NullOrEmptyConverter { NonNullValue = Visibility.Hidden, NullValue = Visibility.Visible };
		public static NullOrEmptyConverter NullToVisible= new NullOrEmptyConverter {NonNullValue = Visibility.Collapsed, NullValue = Visibility.Visible};

		public static NullOrEmptyConverter NullToTrue= new NullOrEmptyConverter {NonNullValue = BoxedBool.False, NullValue = BoxedBool.True};
		public static NullOrEmptyConverter NullToFalse= new NullOrEmptyConverter {NonNullValue = BoxedBool.True, NullValue = BoxedBool.False};

		/// <summary>
		/// Passes non-empty values through unchanged and turns null or empty into null.
		/// </summary>
		public static NullOrEmptyConverter EmptyToNull = new NullOrEmptyConverter() { NonNullTransparent = true, NullValue = null };

		#endregion Used in the XAML instead of instantiation


		#region Data members

		/// <summary>
		/// <para>
		/// Set this to true if all you want to check is whether the incoming object
		/// is null or not, no matter what its value is.
		/// </para>
		/// </summary>
		public bool CheckOnlyForNull { get; set; }

		/// <summary>
		/// <para>
		/// The value which will be passed to the target when the converted object evaluates to true.
		/// </para>
		/// </summary>
		public object NullValue { get; set; }

		/// <summary>
		/// <para>
		/// The value which will be passed to the target when the converted object evaluates to false.
		/// </para>
		/// </summary>
		public object NonNullValue { get; set; }

		/// <summary>
		/// When true, pass on the value on NON_NULL values.
		/// Creates some flexibility.
		/// </summary>
		public bool NonNullTransparent { get; set; }
		#endregion


		#region Interface Implementations

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value is null regardless of what our data is
			if (value == null)
			{
				return NullValue ;
			}

			// only check null-ness of the value object?
			if (CheckOnlyForNull)
			{
				return NonNullTransparent ? value : NonNullValue ;
			}

			// Strings are checked for their length
			// IEnumerables are checked if they enumerate anything
			if (value is string)
			{
				return String.IsNullOrEmpty((string) value) ? NullValue : NonNullTransparent ? value : NonNullValue;
			}

			// Only the first element is requested, so a lazy sequence is not enumerated in full;
			// the enumerator is not disposed.
			if(value is IEnumerable)
			{
				var ie = ((IEnumerable) value);

				IEnumerator enu = ie.GetEnumerator() ;
				if (enu == null || !enu.MoveNext())
				{
					return NullValue ;
				}
			}

			return NonNullTransparent ? value : NonNullValue ;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}
		#endregion

		#endregion
	}
}
