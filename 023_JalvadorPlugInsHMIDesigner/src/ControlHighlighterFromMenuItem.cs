/*
 * Defines an attached bool property. When it changes on an element whose data context is a
 * DesignItem.ControlInfo, the callback gets the validator from the enclosing ContextMenu and turns
 * a border highlight on the matching control host on or off. The new property value becomes the
 * highlight state directly.
 */
using System.Windows;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class ControlHighlighterFromMenuItem
    {
        static void IsControlMenuItemSelectedPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d.GetDataContext<DesignItem.ControlInfo>() is DesignItem.ControlInfo ci)
            {
                IValidatorInEditorContext vldt = ValidatorHelper.GetValidator(d.TryFindParent<System.Windows.Controls.ContextMenu>());
                // Without a validator on the menu there is no page editor to search, so nothing is
                // highlighted.
                if (vldt == null) return;

                // Only controls on the page currently open in the editor are highlighted, and
                // never the page itself.
                if (ci.PageName == vldt.PageEditor.Page.Name && !ci.ComponentDescriptor.IsPage)
                {
                    if (ci.FindHost(vldt.PageEditor) is ControlHost ch)
                    {
                        ch.SetVisualEffect(ControlHost.VisualEffect.BorderHighlight, (bool)e.NewValue);
                    }
                }
            }
        }

        /// <summary>
        /// The default is false, so setting true shows the highlight and setting false removes it.
        /// </summary>
        public static DependencyProperty IsControlMenuItemSelectedProperty = DependencyProperty.RegisterAttached(
            "IsControlMenuItemSelected",
            typeof(bool),
            typeof(ControlHighlighterFromMenuItem),
            new PropertyMetadata(false, IsControlMenuItemSelectedPropertyChangedCallback));


        public static void SetIsControlMenuItemSelected(UIElement element, bool value)
        {
            element.SetValue(IsControlMenuItemSelectedProperty, value);
        }

        public static bool GetIsControlMenuItemSelected(UIElement element)
        {
            return (bool)element.GetValue(IsControlMenuItemSelectedProperty);
        }
    }
}
