/*
 * Multi-binding converter that turns a line-usage entry and an integer usage index into display
 * text through LineData.GetUsageString. Any input other than exactly a LineData followed by an int
 * yields DependencyProperty.UnsetValue, which makes the binding use its fallback. Conversion is
 * one-way, since ConvertBack returns null, and the static Instance lets bindings share a single
 * converter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.PlugIns.RoboTool
{
    public class LineUsageToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null && values.Length == 2)
            {
                IOLineUsage.LineData li = values[0] as IOLineUsage.LineData;
                if (li != null && values[1] is int)
                {
                    int usageIndex = (int)values[1];
                    return li.GetUsageString(usageIndex);
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public static LineUsageToStringConverter Instance = new LineUsageToStringConverter();
    }
}
