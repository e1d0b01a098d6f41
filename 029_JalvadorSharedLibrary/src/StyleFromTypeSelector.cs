/*
 * Picks a style by comparing the item's exact runtime type against three configurable type and
 * style pairs, after first asking an optional parent selector. A null item gets StyleNull, and an
 * unmatched type gets null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class StyleFromTypeSelector
        : StyleSelector
    {
        public StyleSelector ParentSelector { get; set; }
        public Type Type0 { get; set; }
        public Style Style0 { get; set; }
        public Type Type1 { get; set; }
        public Style Style1 { get; set; }
        public Type Type2 { get; set; }
        public Style Style2 { get; set; }
        public Style StyleNull { get; set; }

        public override System.Windows.Style SelectStyle(object item, System.Windows.DependencyObject container)
        {
            // A non-null style from the parent always wins, even for null items.
            var styleFromParent = ParentSelector?.SelectStyle(item, container);
            if (styleFromParent != null)
                return styleFromParent;

            if (item == null)
                return StyleNull;

            // Types must be equal, so a subclass of Type0 does not match. If two Type properties
            // hold the same type, the earlier pair wins.
            var t = item.GetType();
            if (t == Type0)
                return Style0;
            else if (t == Type1)
                return Style1;
            else if (t == Type2)
                return Style2;
            else
                return null;
        }
    }
}
