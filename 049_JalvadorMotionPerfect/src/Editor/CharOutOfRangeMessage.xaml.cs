/*
 * A balloon message control whose pointer corner follows the alignment passed to it at runtime
 * through IAnnotationRuntimePosition.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    /// <summary>
    /// Interaction logic for CharOutOfRangeMessage.xaml
    /// </summary>
    public partial class CharOutOfRangeMessage : ContentControl, IAnnotationRuntimePosition
    {
        public CharOutOfRangeMessage()
        {
            InitializeComponent();
        }

        #region IAnnotationRuntimePosition Members

        /// <summary>
        /// Right selects a right-side corner and any other horizontal alignment a left-side one.
        /// Top selects a top corner and any other vertical alignment a bottom one, so Center or
        /// Stretch give BottomLeft.
        /// </summary>
        public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
        {
            if (halign == HorizontalAlignment.Right)
                __Balloon.PointerPosition = (valign == VerticalAlignment.Top) ? BalloonDecorator.BalloonPointerPosition.TopRight : BalloonDecorator.BalloonPointerPosition.BottomRight;
            else
                __Balloon.PointerPosition = (valign == VerticalAlignment.Top) ? BalloonDecorator.BalloonPointerPosition.TopLeft : BalloonDecorator.BalloonPointerPosition.BottomLeft;
        }

        #endregion
    }
}
