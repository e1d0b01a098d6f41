using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using static Jalvador.PlugIns.RoboTool.RoboData;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Converter that displays an index together with the run of invalid targets that starts there as "[Index..LastIndex]"
    /// </summary>
    public class ZeroRangeConverter : Singleton<ZeroRangeConverter>, IMultiValueConverter
    {
        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">Simulated binding values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Converted value.</returns>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects the index in values[0] and the target array in values[1].
            if (values == null || values.Length < 2)
            {
                return DependencyProperty.UnsetValue;
            }

            RobotTarget[] targets = values[1] as RobotTarget[];
            if (targets == null)
            {
                return DependencyProperty.UnsetValue;
            }

            int index = values[0] is int ? (int)values[0] : -1;

            // if the index is invalid or beyond the end of the list then return unset value
            if (index < 0 || targets == null || index >= targets.Length)
            {
                return DependencyProperty.UnsetValue;
            }

            // now find the 'next' valid target
            int index2 = index;
            // Reaching the end of the array also ends the run, so trailing invalid targets show up
            // to the last index.
            while (index2 < targets.Length && targets[index2].IsValid == false)
            {
                ++index2;
            }
            // The loop stops at the first valid target or at the end, so stepping back gives the
            // last invalid one. Example: index 2, targets 2-4 invalid, 5 valid: loop ends at 5,
            // index2 is 4, shown as "[2..4]".
            --index2;    // the last invalid target before the next valid one

            // single value
            if (index2 <= index)
            {
                return index.ToString();
            }
            else
            {
                return string.Format("[{0}..{1}]", index, index2);
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value">Don't care.</param>
        /// <param name="targetTypes">Don't care.</param>
        /// <param name="parameter">Don't care.</param>
        /// <param name="culture">Don't care.</param>
        /// <returns>Always null.</returns>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
