/*
 * Converts between a PiecewiseCurve.SegmentType and an integer code for WPF bindings, in both
 * directions. Convert parses the value's text as a SegmentType, and ConvertBack maps each code
 * back to its type. The two switch statements must stay in step: each of the seven types has its
 * own code, so Cosine gives 2 and 2 gives Cosine.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.PlugIns.CamGenTool.Properties;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.PlugIns.CamGenTool
{
    public class PolynomialDegreeConverter : Singleton<PolynomialDegreeConverter>, IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source leaves the target untouched. Text that does not parse as a SegmentType
            // also ends in Binding.DoNothing.
            if (value == null)
            {
                return Binding.DoNothing;
            }
            if (Enum.TryParse<PiecewiseCurve.SegmentType>(value.ToString(), out PiecewiseCurve.SegmentType pvalue))
            {
                switch (pvalue)
                {
                    case PiecewiseCurve.SegmentType.Bezier:
                        return -1;
                    case PiecewiseCurve.SegmentType.PequinCubic:
                        return 5;
                    case PiecewiseCurve.SegmentType.QuinticSpline:
                        return 7;
                    case PiecewiseCurve.SegmentType.SepticSpline:
                        return 9;
                    case PiecewiseCurve.SegmentType.Piecewise:
                        return 1;
                    case PiecewiseCurve.SegmentType.Cosine:
                        return 2;
                    case PiecewiseCurve.SegmentType.Cubic:
                        return 0;
                }
            }
            return Binding.DoNothing;
        }

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null target value is treated as code 5, so it comes back as PequinCubic. Any other
            // value must be a boxed int, and unlisted codes such as 3 yield Binding.DoNothing.
            switch (value == null ? 5 : (int)value)
            {
                case -1:
                    return PiecewiseCurve.SegmentType.Bezier;
                case 0:
                    return PiecewiseCurve.SegmentType.Cubic;
                case 1:
                    return PiecewiseCurve.SegmentType.Piecewise;
                case 2:
                    return PiecewiseCurve.SegmentType.Cosine;
                case 5:
                    return PiecewiseCurve.SegmentType.PequinCubic;
                case 7:
                    return PiecewiseCurve.SegmentType.QuinticSpline;
                case 9:
                    return PiecewiseCurve.SegmentType.SepticSpline;
            }
            return Binding.DoNothing;
        }
	}
}
