/*
 * Value converter that maps a compile-check entry type to its icon from the shared IconSet, with
 * one icon each for errors, warnings and messages; the Singleton base supplies a shared instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converts a CompileCheckEntryType into a proper ImageSource
    /// </summary>
    public class CompileCheckEntryTypeToIconConverter : Singleton<CompileCheckEntryTypeToIconConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null gives no icon instead of failing the unboxing cast below.
            if (value == null)
            {
                return null;
            }
            // Unboxing cast; a value boxed from an unrelated type throws InvalidCastException.
            CompileCheckEntryType type = (CompileCheckEntryType)value;
            if (type == CompileCheckEntryType.Error)
            {
                return IconSet.CompileError;
            }
            else if (type == CompileCheckEntryType.Warning)
            {
                return IconSet.Warning_16;
            }
            else if (type == CompileCheckEntryType.Message)
            {
                return IconSet.Info_iconSmall;
            }

            // Any other entry type gets no icon.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
