using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Converter to convert the type of a specified control to a given value.
    /// <br></br>CurrentControl Type can also be checked to check if current control contains the specified value (using InheritanceCheck property) 
    /// </summary>
    public class TypeMatchConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Predefined TypeMatchConvert to convert to 'True/False'.
        /// </summary>
        public static readonly TypeMatchConverter ToTrue = new TypeMatchConverter() { MapDifferentTo = BaseLib.BoxedBool.False, MapMatchTo = BaseLib.BoxedBool.True };
        /// <summary>
        /// Parameter is either a type name string or a Type; the result is whichever Map value
        /// applies.
        /// </summary>
        public static readonly TypeMatchConverter ToFalse = new TypeMatchConverter() { MapDifferentTo = BaseLib.BoxedBool.True, MapMatchTo = BaseLib.BoxedBool.False };
        public static readonly TypeMatchConverter ToVisibleCollapsed = new TypeMatchConverter() { MapDifferentTo = Visibility.Collapsed, MapMatchTo = Visibility.Visible };
        public static readonly TypeMatchConverter ToCollapsedVisible = new TypeMatchConverter() { MapDifferentTo = Visibility.Visible, MapMatchTo = Visibility.Collapsed };

        /// <summary>
        /// Set this property to true so that current control type can also be checked to check if current control contains the specified value.
        /// </summary>
        private bool _inheritanceCheck = true;
        public bool InheritanceCheck
        {
            get
            {
                return _inheritanceCheck;
            }
            set
            {
                _inheritanceCheck = value;
            }
        }

        public TypeMatchConverter()
        {
            MapMatchTo = BaseLib.BoxedBool.True;
            MapDifferentTo = BaseLib.BoxedBool.False;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value == null) || (parameter == null))
                return DependencyProperty.UnsetValue;

            Type inputType = value.GetType();
            string shortName = parameter as string;
            if (shortName != null)
            {
                // Walks the base-type chain, comparing names with the generic arity suffix
                // removed, so "List" matches List`1. Only the runtime type is checked when
                // InheritanceCheck is false.
                for (; inputType != null; inputType = inputType.BaseType)
                {
                    string name = inputType.Name;
                    int len = name.IndexOf('`');
                    if (len < 0) len = name.Length;
                    // The length check prevents "Item" matching a type named "ItemGroup".
                    if (string.CompareOrdinal(name, 0, shortName, 0, len) == 0 && len == shortName.Length)
                        return MapMatchTo;
                    if (!_inheritanceCheck)
                        break;
                }

                return MapDifferentTo;
            }

            // A parameter that is neither string nor Type gives null here, and the next call then
            // throws.
            Type expectedType = parameter as Type;
            if (_inheritanceCheck)
            {
                // Inheritance mode also matches interfaces the value implements; strict mode needs
                // the exact runtime type.
                if (!expectedType.IsInstanceOfType(value))
                {
                    return MapDifferentTo;
                }

                return MapMatchTo;
            }
            else
            {
                if (expectedType != inputType)
                {
                    return MapDifferentTo;
                }
                else
                {
                    return MapMatchTo;
                }
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        /// <summary>
        /// Value converted to incase of Match.
        /// </summary>
        public object MapMatchTo
        { get; set; }

        /// <summary>
        /// Value converted to incase of Miss-Match.
        /// </summary>
        public object MapDifferentTo
        { get; set; }
    }
}
