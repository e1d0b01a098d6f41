using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Tool to use within converters to return the position index or row number for a Data Row
    /// </summary>
    public class RowToIndexConverter : IValueConverter
    {
        public static RowToIndexConverter Instance = new RowToIndexConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DataGridRow dataRow)
            {
                // GetIndex gives the row's position in the grid's item list, so the number shifts
                // when rows are sorted or inserted.
                return dataRow.GetIndex();
            }
            // Returns -1 for anything that is not a DataGridRow, so a binding on another element
            // shows -1 rather than failing.
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
