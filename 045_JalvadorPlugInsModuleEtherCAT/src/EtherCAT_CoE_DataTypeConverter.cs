/*
 * Converts between CoE DataType values and what the binding shows. Known codes are shown as enum
 * members and unknown codes as plain integers. Edited text is parsed back only when the target is
 * DataType or a nullable DataType.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.CO;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCAT_CoE_DataTypeConverter : Singleton<EtherCAT_CoE_DataTypeConverter>, IValueConverter
    {
        private static Type s_typeofDataType = typeof(DataType);
        private static Type s_typeofNullableDataType = typeof(DataType?);

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            int i;
            // A DataType is handled as its integer code, so both accepted input types go through
            // the same check below.
            if (value is DataType dt)
            {
                i = (int)dt;
            }
            else if (value is int j)
            {
                i = j;
            }
            else return DependencyProperty.UnsetValue;

            // An undefined code is returned as a raw int instead of an enum. A code with no named
            // member is then shown as its number, not as a blank.
            if (Enum.IsDefined(s_typeofDataType, i)) return (DataType)i;
            return i;
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement", Justification = "Clarity")]
        [SuppressMessage("ReSharper", "ConvertToLocalFunction", Justification = "Clarity")]
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != s_typeofDataType && targetType != s_typeofNullableDataType)
                return DependencyProperty.UnsetValue;

            // Blank or non-string input is an error for a non-nullable target, which gets
            // UnsetValue. For a nullable target it clears the value by returning null.
            if (!(value is string s) || string.IsNullOrWhiteSpace(s))
            {
                if (targetType == s_typeofDataType) return DependencyProperty.UnsetValue;
                return null;
            }

            // Enum.TryParse with this overload matches member names case-sensitively and also
            // accepts numeric text.
            if (Enum.TryParse<DataType>(s, out var dt))
            {
                return targetType == s_typeofDataType ? (DataType?)dt : (DataType?)dt;
            }

            if (int.TryParse(s, out var j))
            {
                return (DataType)j;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
