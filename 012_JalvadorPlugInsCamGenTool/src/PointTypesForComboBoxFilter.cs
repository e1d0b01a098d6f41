/*
 * Converts a multi-binding's first value into the point-type options offered for one control
 * point, using only the values array. The point is unwrapped from a proxy or taken directly, then
 * checked against its line-start and line-end flags. The conversion runs one way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using Path = System.IO.Path;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Filter to show what point types to include in the combo box on the properties datagrid based on context.
    /// </summary>
    public class PointTypesForComboBoxFilter : Singleton<PointTypesForComboBoxFilter>, IMultiValueConverter
    {
        /// <summary>
        /// The three options are shared static instances, so each returned list holds the same
        /// objects on every call.
        /// </summary>
        private static Properties_PiecewiseCurve.PointTypeInfo _point = new Properties_PiecewiseCurve.PointTypeInfo(ProfilePointType.Point);
        private static Properties_PiecewiseCurve.PointTypeInfo _lineStart = new Properties_PiecewiseCurve.PointTypeInfo(ProfilePointType.LineStart);
        private static Properties_PiecewiseCurve.PointTypeInfo _lineEnd = new Properties_PiecewiseCurve.PointTypeInfo(ProfilePointType.LineEnd);

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<Properties_PiecewiseCurve.PointTypeInfo> list = new List<Properties_PiecewiseCurve.PointTypeInfo>();
            // An empty values array yields an empty list of options.
            if (values.Length < 1)
                return list;

            BasePiecewiseProfileControlPoint point = null;

            if (values[0] is Properties_PiecewiseCurve.PointProxy)
                point = (values[0] as Properties_PiecewiseCurve.PointProxy).Point;

            // A value that is neither a proxy nor a point leaves point null, so the list stays
            // empty.
            if (values[0] is BasePiecewiseProfileControlPoint)
                point = values[0] as BasePiecewiseProfileControlPoint;

            // The cast to object forces a reference null check, bypassing any overloaded equality
            // operator.
            if ((object)point != null)
            {
                // Point is always offered. For example, a point with CanBeLineStart true and
                // CanBeLineEnd false yields Point and LineStart.
                list.Add(_point);

                if (point.CanBeLineStart)
                    list.Add(_lineStart);

                if (point.CanBeLineEnd)
                    list.Add(_lineEnd);
            }
            return list;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells the binding engine to leave the sources unchanged.
            return new object[] { Binding.DoNothing };
        }
    }
}
