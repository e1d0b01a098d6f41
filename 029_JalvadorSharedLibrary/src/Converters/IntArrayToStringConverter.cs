namespace Jalvador.SharedLibrary.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Provides conversion from <c>IEnumerable[Integer]</c> to a separator
    /// delimited string of integer values.
    /// </summary>
    public class IntArrayToStringConverter : Jalvador.BaseLib.Singleton<IntArrayToStringConverter>, IValueConverter
    {
        /// <summary>
        /// The default element separator for array conversion.
        /// </summary>
        public static readonly char[] DefaultElementSeparator = new char[] { ',' };

        /// <summary>
        /// The element separator for array conversion.
        /// </summary>
        private char[] _separatorChar = IntArrayToStringConverter.DefaultElementSeparator;

        /// <summary>
        /// Take a collection of integer values and means to separate them
        /// for string conversion.
        /// </summary>
        /// <param name="array">A collection of values.</param>
        /// <param name="separatorChar">The element separator.</param>
        /// <returns>A <c>string</c> of separator delimited values.</returns>
        public static string ArrayToString(IEnumerable<int> array,
            char separatorChar)
        {
            if (array == null)
                return null;

            // The enumerator is walked by hand so that empty and single-value inputs can return
            // early without allocating a builder; the sequence is enumerated only once.
            IEnumerator<int> values = array.GetEnumerator();
            int value;

            // Empty input yields null, not an empty string, so Convert reports UnsetValue for it.
            if (!values.MoveNext()) // Empty set
                return null;

            value = values.Current;

            if (!values.MoveNext()) // Single value
                return value.ToString();

            // Only the initial capacity; the builder grows as needed. For { 1, 2, 3 } and ',' the
            // result is "1,2,3".
            StringBuilder builder = new StringBuilder(8);

            builder.Append(value.ToString());

            do
            {
                builder.Append(separatorChar);
                builder.Append(values.Current);
            }
            while (values.MoveNext());

            return builder.ToString();
        }

        /// <summary>
        /// Take a <c>string</c> of separator delimited values to convert to
        /// an array.
        /// </summary>
        /// <param name="val">A string of delimited values.</param>
        /// <param name="separatorChar">The element separator.</param>
        /// <returns>An array of integer values.</returns>
        public static int[] StringToArray(string val, char[] separatorChar)
        {
            if (val == null || val.Length == 0)
                return null;

            // Whitespace or null separators drop empty entries, so "1  2" split on ' ' gives { 1,
            // 2 }. Any other separator keeps them, so "1,,2" yields an empty item that fails to
            // parse.
            StringSplitOptions options = separatorChar == null ||
                separatorChar.Length == 1 && Char.IsWhiteSpace(separatorChar[0]) ?
                StringSplitOptions.RemoveEmptyEntries :
                StringSplitOptions.None;
            string[] items = val.Split(separatorChar, options);

            if (items.Length == 0)
                return null;

            int[] values = new int[items.Length];

            for (int i = 0; i < items.Length; i++)
            {
                // One unparsable item rejects the whole string rather than returning a partial
                // array.
                if (!Int32.TryParse(items[i], out values[i]))
                    return null;
            }

            return values;
        }

        /// <summary>
        /// Convert values to a separator delimited string of integers.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Only the first separator character is used for output, while ConvertBack splits on
            // all of them.
            string result = ArrayToString(value as IEnumerable<int>,
                _separatorChar == null || _separatorChar.Length == 0 ?
                    IntArrayToStringConverter.DefaultElementSeparator[0] :
                    _separatorChar[0]);

            // UnsetValue tells the binding that no value was produced for null, empty or
            // non-integer input.
            return !String.IsNullOrEmpty(result) ? result :
                DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert from a string of separator delimited integers to
        /// an array of integer values.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // A null separator array makes Split break on whitespace, which matches the
            // RemoveEmptyEntries choice above.
            int[] values = IntArrayToStringConverter.StringToArray(value as
                string, _separatorChar);

            return values != null && values.Length != 0 ? values :
                DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Separator characters as a single string of separator characters.
        /// </summary>
        public string Separators
        {
            get
            {
                return new string(_separatorChar);
            }

            set
            {
                // An empty string stores null, so the getter then returns an empty string and
                // Convert falls back to the comma.
                _separatorChar = String.IsNullOrEmpty(value) ? null :
                    value.ToCharArray();
            }
        }
    }
}
