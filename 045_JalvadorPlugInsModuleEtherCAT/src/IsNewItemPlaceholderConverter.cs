/*
 * Reports whether a bound item is the DataGrid's new-row placeholder by comparing its ToString
 * text. Templates can use this to treat that row differently.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class IsNewItemPlaceholderConverter : Singleton<IsNewItemPlaceholderConverter>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // The placeholder is recognized by its ToString text, not by reference. The result is
            // a boxed bool, and null input gives null.
            return BoxedBool.Box(value.ToString() == "{DataGrid.NewItemPlaceholder}");
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
