using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Takes an object as input and determis if that object implements the passed in interface
    /// </summary>
    public class InterfaceMatchConverter : IValueConverter
    {
        public static readonly InterfaceMatchConverter ToTrue = new InterfaceMatchConverter()
        {
            MapDifferentTo = BoxedBool.False,
            MapMatchTo = BoxedBool.True,
        };
        public static readonly InterfaceMatchConverter ToFalse = new InterfaceMatchConverter()
        {
            MapDifferentTo = BoxedBool.True,
            MapMatchTo = BoxedBool.False,
        };
        public static readonly InterfaceMatchConverter ToVisibleCollapsed = new InterfaceMatchConverter()
        {
            MapDifferentTo = Visibility.Collapsed,
            MapMatchTo = Visibility.Visible,
        };
        public static readonly InterfaceMatchConverter ToCollapsedVisible = new InterfaceMatchConverter()
        {
            MapDifferentTo = Visibility.Visible,
            MapMatchTo = Visibility.Collapsed,
        };

        /// <summary>
        /// The value returned if the type of the supplied value implements the specified interface type
        /// </summary>
        public object MapMatchTo { get; set; }
        /// <summary>
        /// The value returned if the type of the supplied value does NOT implement the spcified interface type.
        /// </summary>
        public object MapDifferentTo { get; set; }

        public InterfaceMatchConverter()
        {
            this.MapMatchTo = BoxedBool.True;
            this.MapDifferentTo = BoxedBool.False;
        }

        /// <summary>
        /// Matches the bound value against the parameter. Null for either leaves the target unset.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) {
                return DependencyProperty.UnsetValue;
            }
            Type objectType = value.GetType();

            string typeName = parameter as string;
            // A string parameter must equal an implemented interface's full name, ordinal and
            // case-sensitive, for example "System.IDisposable". A base class name never matches
            // here.
            if (typeName != null) {
                foreach (Type face in objectType.GetInterfaces()) {
                    if (String.Equals(face.FullName, typeName, StringComparison.Ordinal)) {
                        return MapMatchTo;
                    }
                }
                return MapDifferentTo;
            }

            Type desiredType = parameter as Type;
            // A Type parameter uses IsInstanceOfType, so a class or base class matches as well as
            // an interface.
            if (desiredType != null) {
                if (!desiredType.IsInstanceOfType(value)) {
                    return MapDifferentTo;
                }
                return MapMatchTo;
            }

            // A parameter that is neither a string nor a Type leaves the target unset.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
