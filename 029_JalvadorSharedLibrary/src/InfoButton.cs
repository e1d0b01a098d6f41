using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A button that displays a message when it gets clicked.
    /// </summary>
    public class InfoButton : Button
    {
        /// <summary>
        /// Identifies the <see cref="Info"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InfoProperty =
            DependencyProperty.Register("Info", typeof(string), typeof(InfoButton));

        /// <summary>
        /// Shared by all instances. It puts 4 units of space between the icon and the text in the
        /// popup.
        /// </summary>
        private static Thickness s_ImageMargin = new Thickness(0, 0, 4, 0);
        private IconAndMessage _toolTipContent;
        private TooltipPopup _toolTip;

        /// <summary>
        /// Gets or sets the message of this button.
        /// </summary>
        public string Info
        {
            get { return (string)GetValue(InfoProperty); }
            set { SetValue(InfoProperty, value); }
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        public InfoButton()
        {
            Padding = new Thickness(0);

            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
            HorizontalContentAlignment = HorizontalAlignment.Center;

            AlignedImage image = new AlignedImage();
            ImageHelper.SetSourceResourceKey(image, IconSet.Info_iconSmall);
            Content = image;

            // Created once and reused. Only its message is refreshed each time the popup opens.
            _toolTipContent = new IconAndMessage(IconSet.Info_iconSmall, s_ImageMargin, string.Empty);

            Click += OnClick;
            // we need this for the use case when popup shows for an overlapping button and then we leave the current button
            // in this case the popup should disappear as when the overlapping button is left
            MouseLeave += CloseOnTargetMouseLeave;
        }

        /// <summary>
        /// Click works as a toggle: the first click opens the info popup under the button and the
        /// second closes it.
        /// </summary>
        private void OnClick(object sender, RoutedEventArgs e)
        {
            if (_toolTip != null)
            {
                _toolTip.IsOpen = false;
                // Clearing the target together with the reference detaches the popup from the
                // button, and a null _toolTip means "closed".
                _toolTip.PlacementTarget = null;
                _toolTip = null;
            }
            else
            {
                // The text is read at open time, so a change to Info while the popup is open shows
                // only on the next open.
                _toolTipContent.Content = Info;
                _toolTip = new TooltipPopup();
                _toolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _toolTip.PlacementTarget = this;
                _toolTip.Content = _toolTipContent;
                _toolTip.IsOpen = true;
            }
            // Marked handled so that the click does not bubble on to parent handlers.
            e.Handled = true;
        }

        private void CloseOnTargetMouseLeave(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Closes only when the pointer is truly off the target. A leave caused by an
            // overlapping element that is still over the target keeps the popup open.
            if (_toolTip != null && _toolTip.PlacementTarget.IsMouseOver == false)
            {
                _toolTip.IsOpen = false;
                _toolTip.PlacementTarget = null;
                _toolTip = null;
            }
        }
    }
}
