/*
 * Converts between a CoE object reference and its text form for an editable binding. The text form
 * is an index, optionally followed by a colon and a subindex. Both parts are parsed through
 * HexStringConverter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    internal class EtherCAT_CoE_IndexConverter : Singleton<EtherCAT_CoE_IndexConverter>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            if (!(value is Object_t o)) return DependencyProperty.UnsetValue;
            return o.ToString();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Blank text returns Binding.DoNothing, which keeps the current source value.
            // Unparsable text returns UnsetValue, which marks the edit as a failed conversion.
            if (!(value is string s) || string.IsNullOrWhiteSpace(s)) return Binding.DoNothing;
            var o = ConvertStringToIndex(s);
            if (o == null) return DependencyProperty.UnsetValue;
            return o;
        }

        [SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement", Justification = "Clarity")]
        public static Object_t ConvertStringToIndex(string sValue)
        {
            // sValue must not be null, because Split is called on it directly. Only the first two
            // colon-separated parts are read, and any further parts are ignored.
            var ss = sValue.Split(':');
            var oIndex = HexStringConverter.ConvertStringToValue(ss[0], typeof(uint), false);
            if (!(oIndex is uint index)) return null;

            // Text with no colon gets subindex 0. For example, text with an index and no colon
            // becomes an Object_t with subindex 0.
            var oSubIndex = ss.Length > 1
                ? HexStringConverter.ConvertStringToValue(ss[1], typeof(uint), true)
                : 0u;
            // If either part does not parse to a uint, the method returns null, and ConvertBack
            // reports that as a failed conversion.
            if (!(oSubIndex is uint subIndex)) return null;

            return new Object_t(index, subIndex);
        }
    }
}
