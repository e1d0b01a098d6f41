using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// If an inner stack inherits from this ItemsControlWithScrollPropagated MouseWheel event will not be handled.
    /// The event will be bubbled to the outer stack.
    /// </summary>
    public class ItemsControlWithScrollPropagated : ItemsControl
    {
        public ItemsControlWithScrollPropagated()
        {
            this.PreviewMouseWheel += OnPreviewMouseWheel;
        }

        /// <summary>
        /// Marking the preview as handled keeps this control's scrolling from consuming the wheel.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            // A new MouseWheel event is raised here and bubbles to outer containers so they
            // scroll.
            RaiseEvent(
                new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent, // Hier wird das routed event des itemcontrol  übernommen
                }
            );
        }
    }
}
