using System;
using System.Text;
using System.Windows.Data;
using Jalvador.BaseLib;
using System.Windows;
using System.Globalization;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts a time span into a more friendly string (for display) that omits days, hours, and maybe minutes is case they are zero
    /// i.e. "23 h 21 min 34 sec" if the timespan is 23 hours and 21 minutes and 34 seconds, but "21 min 34 sec" if not hours, but
    /// the minutes are non-zero, and "34 sec" just second.
    /// 
    /// Days are not omitted (but spelled out).
    /// </summary>
    public class TimeSpanConverter
        : Singleton<TimeSpanConverter>, IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test alone rejects null; the explicit null check changes nothing.
            if (value == null || !(value is TimeSpan))
            {
                return DependencyProperty.UnsetValue;
            }
            var inputTimeSpan = (TimeSpan)value;
            
            // cannot convert negative time spans
            if (inputTimeSpan.Ticks < 0)
            {
                return DependencyProperty.UnsetValue;
            }
            // convert to a format like 13 days and 23 hours and 32 min and 3 sec
            else if (inputTimeSpan.Days > 0)
            {
                // Whole days have no upper bound here; e.g. 13.23:32:03 passes 3, 32, 23, 13.
                return string.Format( Localizable.Str_3_Days_2_Hours_1_MinutesAnd_0_Seconds, inputTimeSpan.Seconds, inputTimeSpan.Minutes, inputTimeSpan.Hours, inputTimeSpan.Days);
            }
            // convert to hours and minutes format
            else if (inputTimeSpan.Hours > 0)
            {
                return string.Format(Localizable.Str_2_Hours_1_MinutesAnd_0_Seconds, inputTimeSpan.Seconds, inputTimeSpan.Minutes, inputTimeSpan.Hours);
            }
            else if (inputTimeSpan.Minutes > 0)
            {
                return string.Format(Localizable.Str_1_MinutesAnd_0_Seconds, inputTimeSpan.Seconds, inputTimeSpan.Minutes);
            }
            else
            {
                // Milliseconds are dropped, so any span under one second shows as 0 seconds.
                return string.Format(Localizable.Str_0_Seconds, inputTimeSpan.Seconds);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}
