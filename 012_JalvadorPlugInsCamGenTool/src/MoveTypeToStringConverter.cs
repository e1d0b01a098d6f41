/*
 * One-way WPF value converter that turns a MovementType into its localized display text.
 * ConvertBack always returns Binding.DoNothing, so edits never flow back to the source.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.CamGenTool
{
    public class MoveTypeToStringConverter : Singleton<MoveTypeToStringConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or any non-MovementType value becomes null here, and the binding target
            // is then left unchanged.
            var moveType = value as MovementType?;
            if (moveType == null)
                return Binding.DoNothing;

            switch (moveType)
            {
                // The default label shares the None branch, so an undefined enum value such as
                // (MovementType)99 is shown as None.
                default:
                case MovementType.None:
                    return Properties.Localizable.MoveType_None;
                case MovementType.CAM:
                    return Properties.Localizable.MoveType_CAM;
                case MovementType.CAMBOX:
                    return Properties.Localizable.MoveType_CAMBOX;
                case MovementType.AccelerationProfile:
                    return Properties.Localizable.MoveType_AccelerationProfile;
                case MovementType.VelocityProfile:
                    return Properties.Localizable.MoveType_VelocityProfile;
                case MovementType.PositionProfile:
                    return Properties.Localizable.MoveType_PositionProfile;
            }
        }

        /// <summary>
        /// Returning Binding.DoNothing makes a two-way binding leave its source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
