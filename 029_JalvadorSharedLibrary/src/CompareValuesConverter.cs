using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Compares two values and maps the result of the comparison to a configurable value
    /// </summary>
    public class CompareValuesConverter : IMultiValueConverter, IValueConverter
    {
        /// <summary>
        /// Equal To BooleanConverter. Value[0] = A, Value[1] = B Result = A==B
        /// </summary>
        public static IMultiValueConverter EqualToBooleanConverter =
            new CompareValuesConverter(Operation.Equal);
        /// <summary>
        /// Not Equal To BooleanConverter. Value[0] = A, Value[1] = B Result = A!=B
        /// </summary>
        public static IMultiValueConverter NotEqualToBooleanConverter =
            new CompareValuesConverter(Operation.Equal)
            {
                MapTrueTo = BoxedBool.False,
                MapFalseTo = BoxedBool.True,
            };
        /// <summary>
        /// Greater Than BooleanConverter. Value[0] = A, Value[1] = B Result = A > B
        /// </summary>
        public static IMultiValueConverter GreaterThanToBooleanConverter =
            new CompareValuesConverter(Operation.GreaterThan);
        /// <summary>
        /// Greater or Equal To BooleanConverter. Value[0] = A, Value[1] = B Result = A >= B
        /// </summary>
        public static IMultiValueConverter GreaterOrEqualToBooleanConverter =
            new CompareValuesConverter(Operation.GreaterThanOrEqual);
        /// <summary>
        /// Less Than BooleanConverter. Value[0] = A, Value[1] = B Result = A &lt; B
        /// </summary>
        public static IMultiValueConverter LessThanToBooleanConverter =
            new CompareValuesConverter(Operation.LessThan);
        /// <summary>
        /// Less Than Or Equal to BooleanConverter. Value[0] = A, Value[1] = B Result = A &lt;= B
        /// </summary>
        public static IMultiValueConverter LessOrEqualToBooleanConverter =
            new CompareValuesConverter(Operation.LessThanOrEqual);

        /// <summary>
        /// Equal To VisibleCollapsedConverter. Value[0] = A, Value[1] = B Result = A==B
        /// </summary>
        public static IMultiValueConverter EqualToVisibleCollapsedConverter =
            new CompareValuesConverter(Operation.Equal)
            {
                MapTrueTo = Visibility.Visible,
                MapFalseTo = Visibility.Collapsed,
            };
        /// <summary>
        /// Greater Than VisibleCollapsedConverter. Value[0] = A, Value[1] = B Result = A > B
        /// </summary>
        public static IMultiValueConverter GreaterThanToVisibleCollapsedConverter =
            new CompareValuesConverter(Operation.GreaterThan)
            {
                MapTrueTo = Visibility.Visible,
                MapFalseTo = Visibility.Collapsed,
            };
        /// <summary>
        /// Greater or Equal To VisibleCollapsedConverter. Value[0] = A, Value[1] = B Result = A >= B
        /// </summary>
        public static IMultiValueConverter GreaterOrEqualToVisibleCollapsedConverter =
            new CompareValuesConverter(Operation.GreaterThanOrEqual)
            {
                MapTrueTo = Visibility.Visible,
                MapFalseTo = Visibility.Collapsed,
            };
        /// <summary>
        /// Less Than VisibleCollapsedConverter. Value[0] = A, Value[1] = B Result = A &lt; B
        /// </summary>
        public static IMultiValueConverter LessThanToVisibleCollapsedConverter =
            new CompareValuesConverter(Operation.LessThan)
            {
                MapTrueTo = Visibility.Visible,
                MapFalseTo = Visibility.Collapsed,
            };
        /// <summary>
        /// Less Than Or Equal to VisibleCollapsedConverter. Value[0] = A, Value[1] = B Result = A &lt;= B
        /// </summary>
        public static IMultiValueConverter LessOrEqualToVisibleCollapsedConverter =
            new CompareValuesConverter(Operation.LessThanOrEqual)
            {
                MapTrueTo = Visibility.Visible,
                MapFalseTo = Visibility.Collapsed,
            };
        /// <summary>
        /// Reverse of EqualToVisibleCollapsedConverter: collapsed when the values are equal and
        /// visible otherwise.
        /// </summary>
        public static IMultiValueConverter EqualToCollapsedVisibleConverter =
            new CompareValuesConverter(Operation.Equal)
            {
                MapTrueTo = Visibility.Collapsed,
                MapFalseTo = Visibility.Visible,
            };

        /// <summary>
        /// Bit flags. The compare result is tested against single bits, so the OrEqual members must
        /// stay unions of LessThan or GreaterThan with Equal. Not-equal is built from Equal with
        /// swapped mapped values rather than from a separate member.
        /// </summary>
        public enum Operation
        {
            LessThan = 0x01,
            Equal = 0x02,
            GreaterThan = 0x04,
            LessThanOrEqual = LessThan | Equal,
            GreaterThanOrEqual = GreaterThan | Equal,
        }

        public Operation Comparison
        {
            get;
            set;
        }

        /// <summary>
        /// Returns if the comparison is true
        /// </summary>
        public object MapTrueTo { get; set; }

        /// <summary>
        /// Returns if the comparison is false
        /// </summary>
        public object MapFalseTo { get; set; }

        /// <summary>
        /// Leaves MapTrueTo and MapFalseTo null until they are set, for example from XAML.
        /// </summary>
        public CompareValuesConverter()
        {
            Comparison = Operation.Equal; 
        }

        /// <summary>
        /// Default mapping returns boxed booleans.
        /// </summary>
        public CompareValuesConverter(Operation comparison)
        {
            Comparison = comparison;
            MapTrueTo = BoxedBool.True;
            MapFalseTo = BoxedBool.False;
        }

        /// <summary>
        /// With a single bound value, B falls back to the converter parameter. A missing or
        /// non-comparable operand leaves the target unset.
        /// </summary>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            IComparable A = null;
            IComparable B = null;
            if (values.Length > 0)
            {
                A = values[0] as IComparable;
            }
            if (values.Length > 1)
            {
                B = values[1] as IComparable;
            }
            else
            {
                B = parameter as IComparable;
            }
            if ((A == null) || (B == null))
            {
                return DependencyProperty.UnsetValue;
            }
            return DoComparison(A, B);
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        /// <summary>
        /// Single-binding form. A is the bound value and B is the converter parameter.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IComparable A = value as IComparable;
            IComparable B = parameter as IComparable;
            return DoComparison(A, B);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        private Object DoComparison(IComparable A, IComparable B)
        {
            if ((A == null) || (B == null))
            {
                return DependencyProperty.UnsetValue;
            }
            // CompareTo needs compatible runtime types for A and B. For example, an int compared
            // with a string parameter is not the same type.
            Int32 result = A.CompareTo(B);
            if (result < 0)
            {
                // For A < B with GreaterThanOrEqual (Greater|Equal), the LessThan bit is clear, so
                // the false value is returned.
                return MapBoolTo((Comparison & Operation.LessThan) == Operation.LessThan);
            }
            else if (result > 0)
            {
                return MapBoolTo((Comparison & Operation.GreaterThan) == Operation.GreaterThan);
            }

            // Equal result, because CompareTo returned zero.
            return MapBoolTo((Comparison & Operation.Equal) == Operation.Equal);
        }

        private Object MapBoolTo(bool condition)
        {
            return condition ? MapTrueTo : MapFalseTo;
        }
    }
}
