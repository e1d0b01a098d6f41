/*
 * Maps a Joint.JointType to a theme resource key: Rotary gives RotaryKey and Linear gives
 * LinearKey. Null, a value that is not a JointType, or any other enum value yields
 * DependencyProperty.UnsetValue, so the binding uses its fallback. The mapping is one-way;
 * ConvertBack always returns UnsetValue.
 */
using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D
{
    public class RobotJointTypeToImageConverter : 
        Singleton<RobotJointTypeToImageConverter>,
        System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The keys are read once, when the type initializes, and Convert returns the key objects
        /// themselves.
        /// </summary>
        public static readonly ResourceKey LinearKey = Themes.IconSet.JointTypeLinear24;
        public static readonly ResourceKey RotaryKey = Themes.IconSet.JointTypeRotary24;

        /// <summary>
        /// Gets the icon based on the Joint parameter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is Joint.JointType))
                return DependencyProperty.UnsetValue;

            Joint.JointType jt = (Joint.JointType)value;
            switch (jt)
            {
                case Joint.JointType.Rotary:
                    return RotaryKey;
                case Joint.JointType.Linear:
                    return LinearKey;
                default:
                    return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
