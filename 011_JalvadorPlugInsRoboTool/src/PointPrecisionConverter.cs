using System;
using System.Windows;
using System.Windows.Data;
using Jalvador.BaseLib;
using static Jalvador.PlugIns.RoboTool.RoboData;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Converter that displays a number according to the control's precision setting
    /// </summary>
    public class PointPrecisionConverter : Singleton<PointPrecisionConverter>, IMultiValueConverter
    {
        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">Simulated binding values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter used to specify the column - 0=X, 1=Y, 2=Z, 3=Phi, 4=Theta 5=Omega.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Converted value.</returns>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects the coordinate in values[0], the target in values[1] and the axis type in
            // values[2].
            if (values == null || values.Length < 3)
            {
                return DependencyProperty.UnsetValue;
            }

            // Only float or double coordinates are formatted; any other type gives no value.
            if (!(values[0] is float) && !(values[0] is double))
            {
                return DependencyProperty.UnsetValue;
            }

            int index = 0;
            // The column may arrive as an int or as a numeric string such as "3" from XAML.
            if (parameter is int)
            {
                index = (int)parameter;
            }
            else
            {
                string str = parameter as string;
                if (str == null || !int.TryParse(str, out index))
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            // Only the six columns 0-5 are supported; any other index gives no value.
            if (index < 0 || index > 5)
            {
                return DependencyProperty.UnsetValue;
            }

            RobotTarget target = values[1] as RobotTarget;
            if (target == null)
            {
                return DependencyProperty.UnsetValue;
            }

            bool degrees = true;
            if (target.IsJoint)
            {
                AxisType axisType;
                object obj = values[2];
                if (obj is AxisType)
                {
                    axisType = (AxisType)obj;
                    // For a joint target the column index is ignored; the axis is angular unless
                    // its type is Linear.
                    degrees = ( axisType != AxisType.Linear );
                }
                else
                {
                    // Without an AxisType in values[2], a joint value is shown as angular.
                    degrees = true;
                }
                // degrees unless the axis is linear
            }
            else
            {
                // For a non-joint target, columns 0-2 (X, Y, Z) are linear and columns 3-5 (Phi,
                // Theta, Omega) are angular.
                degrees = ( index >= 3 );  // last 3 of 'axes'
            }
            return Jalvador.SharedLibrary.CoordinateFormatConverter.ConvertToString(values[0], degrees);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="value">Don't care.</param>
        /// <param name="targetTypes">Don't care.</param>
        /// <param name="parameter">Don't care.</param>
        /// <param name="culture">Don't care.</param>
        /// <returns>Always null.</returns>
        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
