/*
 * Shows a non-focusable message balloon. The annotation host reports the line's alignment through
 * IAnnotationRuntimePosition, and the balloon's pointer corner is turned to match.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interaction logic for CharOutOfRangeMessage.xaml
  /// </summary>
  public partial class CharOutOfRangeMessage : ContentControl, IAnnotationRuntimePosition
  {
    public CharOutOfRangeMessage()
    {
      InitializeComponent();
      // With Focusable false the balloon cannot take keyboard focus while it is shown.
      Focusable = false;
    }

    public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
    {
      // A Top alignment puts the pointer on the bottom edge, and any other alignment puts it on
      // the top edge. Right alignment uses the right corner, and every other horizontal alignment
      // uses the left. For example, Right with Bottom gives TopRight.
      if (halign == HorizontalAlignment.Right)
      {
        __Balloon.PointerPosition = valign != VerticalAlignment.Top ? 
          BalloonDecorator.BalloonPointerPosition.TopRight : 
          BalloonDecorator.BalloonPointerPosition.BottomRight;
      }
      else
      {
        __Balloon.PointerPosition = valign != VerticalAlignment.Top ? 
          BalloonDecorator.BalloonPointerPosition.TopLeft : 
          BalloonDecorator.BalloonPointerPosition.BottomLeft;
      }
    }
  }
}
