/*
 * A WPF value converter that tests the bound value's runtime type against the binding's
 * ConverterParameter and returns one of two configurable objects, MapMatchTo or MapDifferentTo.
 * The parameter may be a type name string or a Type. A string is compared against the value's type
 * name and, when inheritance checking is on, against each base type's name. A Type is checked with
 * IsInstanceOfType or with exact equality. Four shared preset instances cover the common bool and
 * Visibility mappings, and the converter is one-way.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    internal sealed class TypeMatchConverter : IValueConverter
    {
        public static readonly TypeMatchConverter ToTrue = new TypeMatchConverter
            { MapDifferentTo = false, MapMatchTo = true };

        public static readonly TypeMatchConverter ToFalse = new TypeMatchConverter
            { MapDifferentTo = true, MapMatchTo = false };

        public static readonly TypeMatchConverter ToVisibleCollapsed = new TypeMatchConverter
            {
                MapDifferentTo = Visibility.Collapsed,
                MapMatchTo = Visibility.Visible
            };

        public static readonly TypeMatchConverter ToCollapsedVisible = new TypeMatchConverter
            {
                MapDifferentTo = Visibility.Visible,
                MapMatchTo = Visibility.Collapsed
            };

        /// <summary>
        /// Defaults to true, so unless it is turned off, both the string and Type paths also accept
        /// base types.
        /// </summary>
        private bool _inheritanceCheck = true;
        public bool InheritanceCheck
        {
            get { return _inheritanceCheck; }
            set { _inheritanceCheck = value; }
        }

        public object MapMatchTo { get; set; }
        public object MapDifferentTo { get; set; }

        /// <summary>
        /// These defaults give the same true/false mapping as ToTrue; the object initializers on
        /// the presets overwrite them.
        /// </summary>
        public TypeMatchConverter()
        {
            MapMatchTo = true;
            MapDifferentTo = false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue lets the binding fall back to its FallbackValue or the property default
            // instead of picking either mapping.
            if (value == null || parameter == null)
                return DependencyProperty.UnsetValue;

            Type sourceType = value.GetType();
            // we have two cases - parameter is string or type
            // string case: find type with name (and inherited types)
            string typeAsStr = parameter as string;
            if (typeAsStr != null)
            {
                while (sourceType != null)
                {
                    string srcName = sourceType.Name;
                    // Generic type names carry a backtick and arity, e.g. List`1, and only the
                    // part before the backtick is compared, so the parameter "List" matches a
                    // List<int> value.
                    int prmNameLen = srcName.IndexOf('`');
                    if (prmNameLen < 0)
                        prmNameLen = srcName.Length;
                    // Comparing the prefix and also requiring equal length makes this an exact
                    // name match; e.g. "Button" against "ButtonBase" compares equal over six
                    // characters but fails the length test.
                    if (string.CompareOrdinal(srcName, 0, typeAsStr, 0, prmNameLen) == 0
                        && prmNameLen == typeAsStr.Length)
                        return MapMatchTo;
                    if (!_inheritanceCheck)
                        break;
                    // The walk ends after Object, whose BaseType is null, and then falls through
                    // to MapDifferentTo.
                    sourceType = sourceType.BaseType;
                }
                return MapDifferentTo;
            }
            // type case
            Type type = parameter as Type;
            if (_inheritanceCheck)
            {
                // first way - is instance of type or inherited type
                if (!type.IsInstanceOfType(value))
                    return MapDifferentTo;
                return MapMatchTo;
            }
            // second way - is exact (not inherited)
            else
            {
                if (type != sourceType)
                    return MapDifferentTo;
                return MapMatchTo;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way only; DoNothing leaves the binding source unchanged.
            return Binding.DoNothing;
        }
    }
}
