/*
 * Converts a bound value to an icon ResourceKey. Its string form is parsed by
 * CurveFactory.CreateSector, and SectorImageSelector is applied to the resulting sector.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using System.Windows;

namespace Jalvador.PlugIns.CamGenTool
{
    public class ProfileImageConverter : Singleton<ProfileImageConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is passed on as an empty string; when no sector is created, the
            // converter returns null.
            var profile = CurveFactory.CreateSector(value?.ToString() ?? string.Empty, null);
            if (profile == null)
                return null;
            return profile.ApplyOperator<ResourceKey>(new SectorImageSelector());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
