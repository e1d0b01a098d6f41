using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using System.Collections;

namespace Jalvador.SharedLibrary
{
    // Replace nulls, or nulls and empties, with alternative display values
    // e.g. "Click To Set..." for null values
    // By default:
    //   returning NullValue for null inputs
    //   returning EmptyValue for empty strings (""), or enumerables with no items
    //   returning value otherwise
    public class NullOrEmptyReplaceConverter : IValueConverter
    {
        /// <summary>
        /// When true, empty strings and empty collections pass through unchanged.
        /// </summary>
        public bool CheckOnlyForNull { get; set; }
        public object NullValue { get; set; }
        public object EmptyValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return NullValue;

            if (CheckOnlyForNull)
                return value;

            var s = value as string;
            if (s != null)
            {
                if (s == "")
                    return EmptyValue;
                else
                    return value;
            }
            
            // Only the first element is probed, so a lazy sequence is started once here and again
            // by whatever consumes it.
            var enumerable = value as IEnumerable;
            if (enumerable != null)
            {
                var enumerator = enumerable.GetEnumerator();
                if (enumerator == null || !enumerator.MoveNext() )
                    return EmptyValue;
            }

            // Non-empty IConvertible values are coerced to the binding target type; other values
            // pass through unchanged.
            return value is IConvertible ? System.Convert.ChangeType(value, targetType) : value;
        }

        /// <summary>
        /// A null value is returned as null by ChangeType for reference types; value types, nullable
        /// or not, throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // always convert any incoming value to the source type now (a nullable one to its underlying type)
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType) ?? targetType);
        }

        // shared converter on the null/empty strings, replaced them with null (useful when editing textboxes)
        public static NullOrEmptyReplaceConverter NullOrEmptyToNull = new NullOrEmptyReplaceConverter { EmptyValue = null, NullValue = null, CheckOnlyForNull = false };

        // replace empty or null strings with localized "Click to set" message
        public static NullOrEmptyReplaceConverter NullOrEmptyToClickToSet = new NullOrEmptyReplaceConverter { EmptyValue = Localizable.StrClickToSet, NullValue = Localizable.StrClickToSet, CheckOnlyForNull = false };

    }
}
