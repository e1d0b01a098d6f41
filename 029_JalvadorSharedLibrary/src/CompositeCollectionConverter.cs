using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Joins two sequences into one collection for a menu or list source: the value's items
    /// first, then the parameter's.
    /// </summary>
    public class CompositeCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new CompositeCollection();
            Add(result, value);
            Add(result, parameter);
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static void Add(CompositeCollection result, object source)
        {
            if (source is IEnumerable items && !(source is string))
                result.Add(new CollectionContainer { Collection = items });
            else if (source != null)
                result.Add(source);
        }
    }
}
