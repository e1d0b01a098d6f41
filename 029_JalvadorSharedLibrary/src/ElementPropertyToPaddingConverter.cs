/*
 * Builds a Thickness from one double, applying it only to the sides whose flags are set. The flags
 * are dependency properties, so XAML can set or bind them on the converter instance. The
 * conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
	public class ElementPropertyToPaddingConverter : DependencyObject, IValueConverter
	{
		/// <summary>
		/// These are registered as dependency properties of this converter type, so a shared
		/// instance keeps one set of flags for every binding that uses it.
		/// </summary>
		public static DependencyProperty SetLeftProperty = DependencyProperty.Register("SetLeft", typeof(bool), typeof(ElementPropertyToPaddingConverter));
		public static DependencyProperty SetRightProperty = DependencyProperty.Register("SetRight", typeof(bool), typeof(ElementPropertyToPaddingConverter));
		public static DependencyProperty SetTopProperty = DependencyProperty.Register("SetTop", typeof(bool), typeof(ElementPropertyToPaddingConverter));
		public static DependencyProperty SetBottomProperty = DependencyProperty.Register("SetBottom", typeof(bool), typeof(ElementPropertyToPaddingConverter));

		public bool SetLeft
		{
			get { return (bool)GetValue(SetLeftProperty); }
			set { SetValue(SetLeftProperty, value); }
		}

		public bool SetRight
		{
			get { return (bool)GetValue(SetRightProperty); }
			set { SetValue(SetRightProperty, value); }
		}

		public bool SetTop
		{
			get { return (bool)GetValue(SetTopProperty); }
			set { SetValue(SetTopProperty, value); }
		}

		public bool SetBottom
		{
			get { return (bool)GetValue(SetBottomProperty); }
			set { SetValue(SetBottomProperty, value); }
		}

		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// Only a boxed double passes; an int or null gives a zero Thickness. For example,
			// value 5 with SetLeft and SetTop gives Thickness(5, 5, 0, 0).
			var dVal = value as double?;
			if( !dVal.HasValue )
			{
				return new Thickness(0.0);
			}
			var left = SetLeft ? dVal.Value : 0;
			var top = SetTop ? dVal.Value : 0;
			var right = SetRight ? dVal.Value : 0;
			var bottom = SetBottom ? dVal.Value : 0;
			return new Thickness(left, top, right, bottom);
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			return Binding.DoNothing;
		}
	}
}
