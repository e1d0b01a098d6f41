/*
 * Multi-binding converter that reports whether the item in values[1] appears in the sequence in
 * values[0], and returns one of two configurable objects. The static presets pair those objects as
 * booleans or as Visibility values. Convert walks the sequence once and stops at the first hit.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Indicies the object number (value[1]) is in the collection (value[0])
    /// </summary>
    public class CollectionContainsObjectConverter : IMultiValueConverter
    {
        public static CollectionContainsObjectConverter ToTrue = new CollectionContainsObjectConverter()
        {
            MapIfContainedTo = BoxedBool.True,
            MapIfNotContainedTo = BoxedBool.False,
        };

        public static CollectionContainsObjectConverter ToFalse = new CollectionContainsObjectConverter()
        {
            MapIfContainedTo = BoxedBool.False,
            MapIfNotContainedTo = BoxedBool.True,
        };

        /// <summary>
        /// Collapsed takes the element out of layout when the item is absent, while the Hidden
        /// preset below keeps its space.
        /// </summary>
        public static CollectionContainsObjectConverter ToVisibleCollapsed = new CollectionContainsObjectConverter()
        {
            MapIfContainedTo = Visibility.Visible,
            MapIfNotContainedTo = Visibility.Collapsed,
        };
        public static CollectionContainsObjectConverter ToVisibleHidden = new CollectionContainsObjectConverter()
        {
            MapIfContainedTo = Visibility.Visible,
            MapIfNotContainedTo = Visibility.Hidden,
        };

        /// <summary>
        /// Returned on a match; with no constructor setting defaults, an unset property yields
        /// null.
        /// </summary>
        public object MapIfContainedTo { get; set; }
        public object MapIfNotContainedTo { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two bindings, or a first value that is null or not enumerable, yields
            // UnsetValue so the binding falls back to its FallbackValue.
            if ((values == null) || (values.Length < 2))
            {
                return DependencyProperty.UnsetValue;
            }
            IEnumerable col = values[0] as IEnumerable;
            if (col == null)
            {
                return DependencyProperty.UnsetValue;
            }
            object o = values[1];
            foreach (object co in col)
            {
                // Object == compares references, so two separately boxed 5s do not match, while a
                // null item matches the first null element.
                if (co == o)
                {
                    return MapIfContainedTo;
                }
            }
            // Also returned for an empty collection.
            return MapIfNotContainedTo;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
