/*
 * A menu item whose ItemsSource is coerced against an item limit. The static constructor registers
 * ExtenderMenuItemStyle and adds a coercion callback to ItemsSource. That callback hands the
 * current ItemLimit and a factory for an extender item to ItemsControlItemLimitExtension.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.SharedLibrary
{
    public class MenuItemWithLmitedSubItems : MenuItem
    {
        static MenuItemWithLmitedSubItems()
        {
            ExtenderMenuItemStyleProperty =
                DependencyProperty.Register(
                "ExtenderMenuItemStyle", typeof(Style), typeof(MenuItemWithLmitedSubItems),
                 new PropertyMetadata(null));
            // The override keeps the default of null and no change callback; it only adds the
            // coercion.
            ItemsSourceProperty.OverrideMetadata(typeof(MenuItemWithLmitedSubItems),
                new FrameworkPropertyMetadata(null, null, new CoerceValueCallback(CoerceItemsSourceValue)));
        }

        /// <summary>
        /// A plain field, so a new limit takes effect only the next time ItemsSource is coerced.
        /// </summary>
        private int _itemLimit = -1;

        public int ItemLimit { get { return _itemLimit; } set { _itemLimit = value; } }

        public Style ExtenderMenuItemStyle
        {
            get { return (Style)GetValue(ExtenderMenuItemStyleProperty); }
            set { SetValue(ExtenderMenuItemStyleProperty, value); }
        }
        public static readonly DependencyProperty ExtenderMenuItemStyleProperty;

        private static object CoerceItemsSourceValue(DependencyObject d, object baseValue)
        {
            // Registered for this type only, so d is this control or a subclass.
            MenuItemWithLmitedSubItems This = d as MenuItemWithLmitedSubItems;
            return ItemsControlItemLimitExtension.CoerceItemsSourceValue(This, baseValue, This.ItemLimit, (extraItems) =>
            {
                MenuItem extender = ItemsControlItemLimitExtension.CreateExtenderMenuItem(This, null, null, extraItems);
                // The binding keeps the extender's style in step with later changes to
                // ExtenderMenuItemStyle.
                extender.SetBinding(MenuItem.StyleProperty, new Binding(ExtenderMenuItemStyleProperty.Name) { Source = This });
                return extender;
            });
        }
    }
}
