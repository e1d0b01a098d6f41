/*
 * Turns a data grid row header into true when its row's data context is not a
 * MCConfigEditorPage_General.ParameterEntry. Any other input gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class IsNewParameterEntryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataGridRowHeader rowHeader = value as DataGridRowHeader;
            return (rowHeader != null && !(rowHeader.DataContext is MCConfigEditorPage_General.ParameterEntry));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
