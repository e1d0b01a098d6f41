/*
 * Returns true for a DataGrid row header whose row is not bound to a KeywordEntry. Returns false
 * for bound rows and for any other value. Converting back is not supported.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.Globalization;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    public class IsNewKeywordEntryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object Keyword, CultureInfo culture)
        {
            var rowHeader = value as DataGridRowHeader;

            return rowHeader != null && !(rowHeader.DataContext is MCConfigEditorPage_Keywords.KeywordEntry);
        }

        public object ConvertBack(object value, Type targetType, object Keyword, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
