using System;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Truncates a specified tail, typically used to truncate an extension from a full filename, or a path from the full-name.
    /// </summary>
    public class StringTruncateConverter : IValueConverter
    {
        /// <summary>
        /// Write-only; null disables truncation and the input is returned unchanged.
        /// </summary>
        string _tail;

        public string Tail
        {
            set { _tail = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var any = value as string;
            if (any != null && _tail != null)
            {
                // Case is ignored, so Tail ".xml" strips ".XML" too; "a.xml" becomes "a".
                if (any.EndsWith(_tail, StringComparison.OrdinalIgnoreCase))
                    return any.Substring(0, any.Length - _tail.Length);
            }

            // Non-strings and strings without the tail pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
