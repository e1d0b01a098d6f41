/*
 * Turns a firmware version value into dotted text for WPF bindings, from either one value or the
 * first of several bound values. The value is formatted as hex, and a dot is placed after the
 * first three characters. Empty input, or hex shorter than four characters, gives an empty string.
 * Converting back does nothing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;

namespace Jalvador.PlugIns.ComboDrive.Views.Converters;

public class FirmwareVersionConverter : Singleton<FirmwareVersionConverter>, IMultiValueConverter, IValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the first bound value is used; a null or empty array gives an empty string.
        var fwVersion = values?.FirstOrDefault()?.ToString();
        if (string.IsNullOrEmpty(fwVersion))
        {
            return string.Empty;
        }

        var fwVerHex = ParameterValueFormatter_ToHex.Instance.FormatValue(fwVersion);
        // Three characters would leave nothing after the dot, so shorter hex gives an empty string
        // instead.
        if (fwVerHex.Length < 4)
        {
            return string.Empty;
        }

        // Hex text "1234" becomes "123.4", and "12345" becomes "123.45".
        return $"{fwVerHex.Substring(0, 3)}.{fwVerHex.Substring(3)}";
    }

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var fwVersion = value?.ToString();
        if (string.IsNullOrEmpty(fwVersion))
        {
            return string.Empty;
        }

        var fwVerHex = ParameterValueFormatter_ToHex.Instance.FormatValue(fwVersion);
        if (fwVerHex.Length < 4)
        {
            return string.Empty;
        }

        return $"{fwVerHex.Substring(0, 3)}.{fwVerHex.Substring(3)}";
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;

    /// <summary>
    /// Returns a single DoNothing entry, however many target types are requested.
    /// </summary>
    public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) => [Binding.DoNothing];
}
