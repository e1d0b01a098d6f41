/*
 * Builds the item list for a WPF binding. The list starts with a placeholder entry for creating a
 * new category, followed by the categories of the registered component libraries. By default only
 * user-defined libraries are included; the parameter "+standard" adds the standard ones.
 * ConvertBack leaves the source untouched.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.PlugIns.HMIDesigner.ComponentLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class CustomComponentLibraryConverter : IValueConverter
    {
        public static CustomComponentLibraryConverter Instance = new CustomComponentLibraryConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mode = parameter as string;
            // The match ignores case; a null or any other parameter keeps the list to user-defined
            // libraries only.
            bool includeStandard = mode != null && mode.Equals("+standard", StringComparison.OrdinalIgnoreCase);

            var result = new CompositeCollection();
            result.Add(new PlaceholderItem<string>(Localizable.StrNewCategory___));

            foreach (HMIComponentLibrary library in HMIComponentLibrary.ComponentLibraries)
            {
                if (includeStandard || library.IsUserDefined)
                {
                    // CollectionContainer wraps the library's own Categories collection rather
                    // than copying its items.
                    result.Add(new CollectionContainer { Collection = library.Categories });
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
