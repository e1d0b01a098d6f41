/*
 * Builds a rotation for an element from a landscape flag, so a child such as a text block can be
 * turned a quarter turn when its design is in landscape.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Converts two values to a RotateTransform.
    /// values[0]: IsLandscape (from DesignItem.IsLandscape)
    /// values[1]: element to adjust (e.g. TextBlock).
    /// </summary>
    internal class OrientationToTransformConverter : IMultiValueConverter
    {
        /// <summary>
        /// A shared instance, so XAML can reference the converter statically instead of declaring
        /// it as a resource.
        /// </summary>
        public static OrientationToTransformConverter Instance = new OrientationToTransformConverter();

        #region IMultiValueConverter Members

        public object Convert (object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            object o = values[0];
            // If the first value is not a bool, or the second is not a FrameworkElement, the
            // result is the identity transform and the element is left as it is.
            if (o is bool)
            {
                bool isLandscape = (bool)o;
                var fe = values[1] as FrameworkElement;
                if (fe != null)
                {
                    // The rotation is centred on the element's current rendered size. For example,
                    // a 80x20 block in landscape turns 90 degrees around the point 40,10.
                    return new RotateTransform
                    {
                        Angle = isLandscape ? 90 : 0,
                        CenterX = fe.ActualWidth / 2,
                        CenterY = fe.ActualHeight / 2
                    };
                }
            }
            return Transform.Identity;
        }

        public object[] ConvertBack (object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IMultiValueConverter Members
    }

}
