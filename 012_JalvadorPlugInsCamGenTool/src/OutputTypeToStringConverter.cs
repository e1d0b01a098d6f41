/*
 * One-way WPF value converter that maps an OutputType to localized display text. Values of other
 * types are ignored, and ConvertBack never changes the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.CamGenTool
{
    public class OutputTypeToStringConverter : Singleton<OutputTypeToStringConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not an OutputType yields null and leaves the target unchanged.
            var outputType = value as OutputType?;
            if (outputType == null)
                return Binding.DoNothing;

            switch (outputType)
            {
                // Points and any undefined OutputType value both show the fixed-points text.
                default:
                case OutputType.Points:
                    return Properties.Localizable.OutputType_FixedPoints;
                case OutputType.Formulae:
                    return Properties.Localizable.OutputType_Formulae;
                case OutputType.FlexLink:
                    return Properties.Localizable.OutputType_FLEXLINK;
                case OutputType.CamLink:
                    return Properties.Localizable.OutputType_CAMLINK;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
