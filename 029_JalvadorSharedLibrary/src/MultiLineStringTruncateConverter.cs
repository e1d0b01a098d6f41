/*
 * Value converter that shows only the first line of multi-line text followed by an ellipsis, or
 * preceded by it for right-to-left cultures, so the text fits on one line.
 */
using System;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class MultiLineStringTruncateConverter : Singleton<MultiLineStringTruncateConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var str = value.ToString();
            // Blank text, even if it is only line breaks, is returned unchanged with no ellipsis.
            if (string.IsNullOrWhiteSpace(str))
            {
                return str;
            }
            // Splits on CR and LF separately: "a\r\nb" gives "a", "" and "b", and only "a" is
            // kept; a trailing "\n" alone still adds a part, so "a\n" shows "a...".
            string[] parts = str.Split('\r', '\n');
            if (parts.Length == 1)
            {
                return parts[0];
            }
            string result = null;
            if (culture != null && culture.TextInfo != null && culture.TextInfo.IsRightToLeft)
            {
                result = string.Format("...{0}", parts[0]);
            }
            else
            {

                result = string.Format("{0}...", parts[0]);
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
