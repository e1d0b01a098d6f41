/*
 * WPF value converter that turns a Drive into the text of the CPLD version field held by the
 * drive's Component_Info component. Each missing piece along the way gives the localized
 * not-available string: no drive, no info component, no field, or an empty value. Converting back
 * leaves the source untouched. The class derives from BaseLib.Singleton.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Converter that shows the CPLD version reported by a drive's info component
    /// </summary>
    public class DeviceFPGAInfoConverter : BaseLib.Singleton<DeviceFPGAInfoConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Drive d = value as Drive;

            if (d == null)
            {
                return Localizable.StrNA;
            }

            Component_Info comp_info = d.GetComponent<Component_Info>();

            if (comp_info == null)
            {
                return Localizable.StrNA;
            }

            // The field is looked up by the CPLD version key, and the null check covers a lookup
            // that finds no field.
            IInfoField field = comp_info[RalvaToInfoConstants.CPLD_VER];

            if (field != null)
            {
                if (!string.IsNullOrEmpty(field.Value))
                {
                    return field.Value;
                }

                return Localizable.StrNA;
            }

            return Localizable.StrNA;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source unchanged, so the binding works in
            // one direction only.
            return Binding.DoNothing;
        }
    }
}
