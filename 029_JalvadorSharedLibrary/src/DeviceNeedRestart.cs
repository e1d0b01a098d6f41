/*
 * Shows a balloon-style restart notification. A click on its restart button is re-raised as a
 * bubbling routed event, so containers can react to it. It also records whether a mouse press
 * landed on the control and saves the user's choice about showing this warning again. At
 * construction it reads the system menu-drop alignment and points the balloon's tip to the right
 * or the left to match.
 */
using System.Windows;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for DeviceNeedRestart.xaml
    /// </summary>
    public partial class DeviceNeedRestart
    {
        /// <summary>
        /// Uses the Bubble strategy, so any ancestor can handle a restart request through the
        /// RestartButtonClicked event without a reference to this control.
        /// </summary>
        public static readonly RoutedEvent RestartButtonClickedEvent = EventManager.RegisterRoutedEvent("RestartButtonClicked",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DeviceNeedRestart));

        public bool PopupMouseDownExecuted { get; set; }
        public event RoutedEventHandler RestartButtonClicked
        {
            add { AddHandler(RestartButtonClickedEvent, value); }
            remove { RemoveHandler(RestartButtonClickedEvent, value); }
        }

        public DeviceNeedRestart()
        {
            InitializeComponent();
            // A nonzero SM_MENUDROPALIGNMENT means menus drop right-aligned, so the balloon's
            // pointer goes on the right.
            var isRightAligned = User32.GetSystemMetrics(SystemMetric.SM_MENUDROPALIGNMENT) != 0;
            if (!isRightAligned)
            {
                LineAlignmentNotification(HorizontalAlignment.Left, VerticalAlignment.Center);
            }
            else
            {
                LineAlignmentNotification(HorizontalAlignment.Right, VerticalAlignment.Center);
            }
        }

        /// <summary>
        /// A Top alignment puts the pointer at a bottom corner; every other value puts it at a top
        /// corner. The constructor always passes Center, so it gets TopLeft or TopRight.
        /// </summary>
        public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
        {
            if (halign == HorizontalAlignment.Right)
            {
                Balloon.PointerPosition = valign == VerticalAlignment.Top ? BalloonDecorator.BalloonPointerPosition.BottomRight : BalloonDecorator.BalloonPointerPosition.TopRight;
            }
            else
            {
                Balloon.PointerPosition = valign == VerticalAlignment.Top ? BalloonDecorator.BalloonPointerPosition.BottomLeft : BalloonDecorator.BalloonPointerPosition.TopLeft;
            }
        }
        private void RestartButton_Clicked(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(RestartButtonClickedEvent);
            RaiseEvent(newEventArgs);
            // Marks the button's own click handled, so ancestors see only the RestartButtonClicked
            // event raised above.
            e.Handled = true;
        }
        private void Popup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records whether the press happened over this control. Outside presses are explicitly
            // left unhandled so they keep routing.
            if (IsMouseOver)
            {
                PopupMouseDownExecuted = true;
            }
            else
            {
                PopupMouseDownExecuted = false;
                e.Handled = false;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = e.OriginalSource as System.Windows.Controls.CheckBox;

            // The setting stores the inverse of the checkbox and is written and saved only when it
            // differs. For example, an unchecked box stores true. An indeterminate box gives a
            // null IsChecked, and the ?? turns that into false.
            if (SharedLibSettings.Default.ShowNeedRestartWarning != !cb.IsChecked)
            {
                SharedLibSettings.Default.ShowNeedRestartWarning = !cb.IsChecked ?? false;
                SharedLibSettings.Default.Save();
            }
        }
    }
}
