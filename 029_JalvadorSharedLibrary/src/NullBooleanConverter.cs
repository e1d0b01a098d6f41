using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converter that maps a nullable boolean value into one of three states
    /// False, True, Null.
    /// </summary>
    /// <remarks>
    /// For example, it can be used with visiblity so that if the value is True (or False for 
    /// visibililty that is being inverted) then the visibility is set to visible. If False (or True
    /// for inverted), then the visibility is set to Collapsed; if the value is null then any visibility
    /// can be set like Visible or Hidden
    /// </remarks>
    public class NullBooleanConverter : IValueConverter
    {
        /// <summary>
        /// False and null are both collapsed, so only an explicit true is visible.
        /// </summary>
        public static NullBooleanConverter Bool2VisibleNullCollapsedConverter = new NullBooleanConverter()
        {
            MapTrueTo = Visibility.Visible,
            MapFalseTo = Visibility.Collapsed,
            MapNullTo = Visibility.Collapsed,
        };
        /// <summary>
        /// Like the converter above, but hidden keeps the layout space.
        /// </summary>
        public static NullBooleanConverter Bool2VisibleNullHiddenConverter = new NullBooleanConverter()
        {
            MapTrueTo = Visibility.Visible,
            MapFalseTo = Visibility.Hidden,
            MapNullTo = Visibility.Hidden,
        };
        /// <summary>
        /// Inverted: only an explicit true collapses, while false and null show.
        /// </summary>
        public static NullBooleanConverter Bool2CollapsedNullVisibleConverter = new NullBooleanConverter()
        {
            MapTrueTo = Visibility.Collapsed,
            MapFalseTo = Visibility.Visible,
            MapNullTo = Visibility.Visible,
        };
        public static NullBooleanConverter Bool2HiddenNullVisibleConverter = new NullBooleanConverter()
        {
            MapTrueTo = Visibility.Hidden,
            MapFalseTo = Visibility.Visible,
            MapNullTo = Visibility.Visible,
        };

        /// <summary>
        /// Value to add to the converter if the nullable boolean value is true
        /// </summary>
        public object MapTrueTo { get; set; }
        /// <summary>
        /// Value to add to the converter if the nullable boolean value is false
        /// </summary>
        public object MapFalseTo { get; set; }
        /// <summary>
        /// Value to add to the converter if the nullable boolean value is null
        /// </summary>
        public object MapNullTo { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return MapNullTo;
            }
            // Non-null values that are not bool leave the target unset rather than falling into
            // the false mapping.
            if (value is bool)
            {
                bool b = (bool)value;
                if (!b)
                {
                    return MapFalseTo;
                }
                else
                {
                    return MapTrueTo;
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only. Writing back leaves the source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
