/*
 * Lets a child control reach whatever layout mechanism its parent uses. A parent that implements
 * ILayoutSupport is asked directly. Otherwise a GridLayout installed as the parent's LayoutEngine
 * is used. With neither, or with no parent, nothing happens.
 */
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    public class ControlHelper
    {
        public static void InvalidateParentLayout(Control ctrl)
        {
            ILayoutSupport parent = ctrl.Parent as ILayoutSupport;
            if (parent != null)
            {
                parent.InvalidateLayout();
            }
            else if (ctrl.Parent != null)
            {
                // GridLayout.Invalidate does not lay out at once: it posts a message, and the
                // layout runs later when that message is handled.
                GridLayout parentLayout = ctrl.Parent.LayoutEngine as GridLayout;
                if (parentLayout != null)
                {
                    parentLayout.Invalidate();
                }
            }
        }

        /// <summary>
        /// Returns false when the control has no parent, or when the parent has neither
        /// ILayoutSupport nor a GridLayout engine.
        /// </summary>
        public static bool IsParentPerformingLayout(Control ctrl)
        {
            ILayoutSupport parent = ctrl.Parent as ILayoutSupport;
            if (parent != null)
            {
                return parent.IsPerformingLayout;
            }
            else if (ctrl.Parent != null)
            {
                GridLayout parentLayout = ctrl.Parent.LayoutEngine as GridLayout;
                if (parentLayout != null)
                {
                    return parentLayout.IsPerformingLayout;
                }
            }

            return false;
        }
    }
}
