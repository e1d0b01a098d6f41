/*
 * Converts a bound script string into the matching MCTarget through
 * MCTarget.FindMCTargetFromScript. Non-string values return DependencyProperty.UnsetValue, so the
 * binding falls back to its fallback or default value. ConvertBack always returns null, which
 * limits the converter to one-way use. The static Instance lets bindings share one converter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.AlarmSupport.AlarmsEditorResourceDictionary;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// Converter for showing the right target.
    /// </summary>
    /// <remarks>Script -&gt; TargetType.</remarks>
    public class ScriptToTargetTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var script = value as string;

            if (script != null)
                return MCTarget.FindMCTargetFromScript(script);

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        public static readonly ScriptToTargetTypeConverter Instance = new ScriptToTargetTypeConverter();
    }
}
