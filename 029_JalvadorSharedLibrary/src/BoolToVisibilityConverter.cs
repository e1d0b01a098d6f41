/*
 * Maps a boolean binding value to a WPF Visibility, with the result for true and for false set per
 * instance, and offers four shared static instances for the visible/collapsed and visible/hidden
 * pairs in either direction.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// BoolToVisibilityConverter
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
		/// <summary>
		/// MapTrueToVisibility, default = Visibility.Visible
		/// </summary>
        public Visibility MapTrueTo {get;set;}

		/// <summary>
		/// MapFalseToVisibility, default = Visibility.Collapsed
		/// </summary>
        public Visibility MapFalseTo {get;set;}
		
		/// <summary>
        /// Constructor
        /// </summary>
        public BoolToVisibilityConverter()
        {
			// These defaults apply to instances built without an initializer; the static instances
			// below then override them through their object initializers.
			MapTrueTo = Visibility.Visible;
			MapFalseTo = Visibility.Collapsed;
        }

		/// <summary>
		/// Bool2VisibleCollapsedConverter
		/// </summary>
		public static BoolToVisibilityConverter Bool2VisibleCollapsedConverter = new BoolToVisibilityConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed };
		/// <summary>
		/// Bool2VisibleHiddenConverter
		/// </summary>
		public static BoolToVisibilityConverter Bool2VisibleHiddenConverter = new BoolToVisibilityConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden };
		/// <summary>
		/// Bool2CollapsedVisibleConverter
		/// </summary>
		public static BoolToVisibilityConverter Bool2CollapsedVisibleConverter = new BoolToVisibilityConverter() { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible };
		/// <summary>
		/// Bool2HiddenVisibleConverter
		/// </summary>
		public static BoolToVisibilityConverter Bool2HiddenVisibleConverter = new BoolToVisibilityConverter() { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible };

		/// <summary>
		/// Convert
		/// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// Null or any non-bool value yields UnsetValue, so the binding falls back to its
			// fallback or default value instead of getting a Visibility.
			if (!(value is bool)) {
				return DependencyProperty.UnsetValue;
			}
			// For example, Bool2VisibleHiddenConverter given false returns Hidden, which keeps the
			// element's layout space, whereas Collapsed would give it up.
			return ((bool)value) ? MapTrueTo : MapFalseTo;
        }

        /// <summary>
        /// converter function
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion is never performed, so a two-way binding never writes a bool back;
            // the method is virtual so a subclass can supply one.
            return DependencyProperty.UnsetValue;
        }
    }

}
