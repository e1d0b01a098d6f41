using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// If an inner stack inherits from this DataGrid MouseWheel event will not be handled.
    /// The event will be bubbled to the outer stack.
    /// </summary>
    public class DataGridWithScrollPropagated : DataGrid
    {
        public DataGridWithScrollPropagated()
        {
            this.PreviewMouseWheel += OnPreviewMouseWheel;
            
        }

        /// <summary>
        /// Marking the preview as handled keeps the grid's own scrolling from consuming the wheel.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            
            // A fresh MouseWheel event raised from the grid bubbles up, so outer containers scroll
            // instead.
            RaiseEvent(
                new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = MouseWheelEvent, // Hier wird das routed event des DataGrid übernommen
                }
            );
        }
    }
}
