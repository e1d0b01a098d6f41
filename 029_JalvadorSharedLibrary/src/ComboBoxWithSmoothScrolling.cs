/*
 * Turns off item-based scrolling in the ScrollViewer found inside the template's PART_Popup, so
 * the drop-down scrolls by pixels; nothing changes if either part is missing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public class ComboBoxWithSmoothScrolling : ComboBox
    {
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DependencyObject popup = GetTemplateChild("PART_Popup");
            if (popup != null)
            {
                ScrollViewer SV = UIExtensions.FindLogicalChildByType<ScrollViewer>(popup, true);
                if (SV != null)
                    SV.CanContentScroll = false;
            }
        }
    }
}
