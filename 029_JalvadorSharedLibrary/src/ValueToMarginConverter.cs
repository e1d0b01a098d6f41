/*
 * Turns a number into a Thickness built from the fixed Left, Top, Right and Bottom values, with
 * either Left or Right shifted by the converter parameter times the number. Conversion is one-way,
 * and two shared instances come preset, one for each side.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Jalvador.SharedLibrary
    {
    public class ValueToMarginConverter : IValueConverter
        {
        public enum Impact
            {
            Left,
            Right
            }

        public double Top
            {
            get;
            set;
            }

        public double Bottom
            {
            get;
            set;
            }

        public double Left
            {
            get;
            set;
            }

        public double Right
            {
            get;
            set;
            }

        public Impact ValueImpact
            {
            get;
            set;
            }

        /// <summary>
        /// Example: with Left 5, ValueImpact Left, a value of 10 and parameter "2", the result is
        /// Thickness(25, Top, Right, Bottom).
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            double v;

            // Only a double or a string parsed with invariant culture is accepted; any other type,
            // an int included, or an unparsable string yields UnsetValue.
            if (value is double)
                {
                v = (double)value;
                }
            else if (value is string)
                {
                if (!Double.TryParse(value as string, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out v))
                    {
                    return DependencyProperty.UnsetValue;
                    }
                }
            else
                {
                return DependencyProperty.UnsetValue;
                }

            double f = 0.0;
            if (parameter is double)
                {
                f = (double)parameter;
                }
            else if (parameter is string)
                {
                // A failed parse sets f to 0, as does a missing or other-typed parameter, so the
                // margin then equals the fixed sides.
                Double.TryParse(parameter as string, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out f);
                }

            if (ValueImpact == Impact.Left)
                {
                return new Thickness(Left + f * v, Top, Right, Bottom);
                }
            else
                {
                return new Thickness(Left, Top, Right + f * v, Bottom);
                }
            }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return DependencyProperty.UnsetValue;
            }

        /// <summary>
        /// Shared instances with all four sides 0, so only the scaled value lands in the chosen
        /// side.
        /// </summary>
        public static readonly ValueToMarginConverter ImpactLeft = (new ValueToMarginConverter() { ValueImpact = Impact.Left });
        public static readonly ValueToMarginConverter ImpactRight = (new ValueToMarginConverter() { ValueImpact = Impact.Right });
        }
    }
