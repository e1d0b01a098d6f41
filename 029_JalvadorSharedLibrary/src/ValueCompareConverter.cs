/*
 * Maps whether a bound value equals the converter parameter to configurable results.
 * ValueCompareConverter maps to any object and can convert back, while
 * ValueCompareToVisibilityConverter maps to a Visibility and works one-way. Both compare with
 * value.Equals(parameter), so a boxed int never matches a string parameter given in XAML. A null
 * value matches only a null parameter. A null value with a non-null parameter gives UnsetValue
 * rather than the no-match result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class ValueCompareConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// These are shared instances; setting their map properties changes every binding that uses
        /// them.
        /// </summary>
        public static readonly ValueCompareConverter Equal = new ValueCompareConverter() { MapMatchTo = BaseLib.BoxedBool.True, MapNoMatchTo = BaseLib.BoxedBool.False };
        public static readonly ValueCompareConverter NotEqual = new ValueCompareConverter() { MapMatchTo = BaseLib.BoxedBool.False, MapNoMatchTo = BaseLib.BoxedBool.True };

        public object MapMatchTo
        {
            get;
            set;
        }

        public object MapNoMatchTo
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                if (parameter == null)
                {
                    return GetResult(true);
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            // Uses the value's own Equals, so the comparison follows the rules of the value's
            // type.
            return GetResult(value.Equals(parameter));
        }

        private object GetResult(bool boolResult)
        {
            if (!boolResult)
            {
                return MapNoMatchTo;
            }

            return MapMatchTo;
        }

        /// <summary>
        /// Lets a two-way control write the parameter back when it shows the match result;
        /// otherwise DoNothing leaves the source untouched. Example: with Equal and parameter "B",
        /// true returns "B" and false returns DoNothing. A null value writes the parameter only
        /// when MapMatchTo is null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                if (MapMatchTo == null)
                {
                    return parameter;
                }
                else
                {
                    return Binding.DoNothing;
                }
            }

            if (!value.Equals(MapMatchTo))
            {
                return Binding.DoNothing;
            }

            return parameter;
        }
    }

    /// <summary>
    /// This class converts the given value into visibility,
    /// the converter compares the given value with given Parameter, if both are same then ValueCompareToVisibilityConverter.MapTrueTo is returned
    /// else ValueCompareToVisibilityConverter.MapFalseTo is returned.
    /// </summary>
    public class ValueCompareToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The constructor defaults give Visible for a match and Collapsed otherwise, the same
        /// mapping as TrueToVisible.
        /// </summary>
        public static readonly ValueCompareToVisibilityConverter Instance = new ValueCompareToVisibilityConverter();

        public static ValueCompareToVisibilityConverter TrueToVisible = new ValueCompareToVisibilityConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Collapsed };
        public static ValueCompareToVisibilityConverter TrueToCollapsed = new ValueCompareToVisibilityConverter() { MapTrueTo = Visibility.Collapsed, MapFalseTo = Visibility.Visible };
        public static ValueCompareToVisibilityConverter TrueToHidden = new ValueCompareToVisibilityConverter() { MapTrueTo = Visibility.Hidden, MapFalseTo = Visibility.Visible };
        public static ValueCompareToVisibilityConverter ToVisibleHidden = new ValueCompareToVisibilityConverter() { MapTrueTo = Visibility.Visible, MapFalseTo = Visibility.Hidden };

        public ValueCompareToVisibilityConverter()
        {
            MapTrueTo = Visibility.Visible;
            MapFalseTo = Visibility.Collapsed;
        }

        public Visibility MapTrueTo
        {
            get;
            set;
        }

        public Visibility MapFalseTo
        {
            get;
            set;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                if (parameter == null)
                {
                    return GetResult(true);
                }
                else
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            return GetResult(value.Equals(parameter));
        }

        private Visibility GetResult(bool boolResult)
        {
            if (!boolResult)
            {
                return MapFalseTo;
            }

            return MapTrueTo;
        }

        /// <summary>
        /// One-way: writing back leaves the source unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
