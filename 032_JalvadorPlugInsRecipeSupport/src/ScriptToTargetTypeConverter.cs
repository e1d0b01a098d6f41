using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.PlugIns.RecipeSupport
{
    /// <summary>
    /// Class ScriptToTargetTypeConverter.
    /// Implements the <see cref="System.Windows.Data.IValueConverter" />
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class ScriptToTargetTypeConverter : IValueConverter
    {
        /// <summary>
        /// The instance
        /// </summary>
        public static readonly ScriptToTargetTypeConverter Instance = new ScriptToTargetTypeConverter();

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string script is mapped to the motion-controller target it names; the lookup
            // result is returned as is.
            if (value is string scriptValue)
            {
                return RecipeEditorResourceDictionary.MCTarget.FindMCTargetFromScript(scriptValue);
            }

            // UnsetValue tells the binding to use its fallback value for a non-string source such
            // as null.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns <see langword="null" />, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
    }
}
