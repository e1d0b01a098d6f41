/*
 * Balloon message shown next to a code token, with its pointer moved to the corner that faces the
 * token as the editor reports where the balloon sits relative to its line.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Balloon control to display error and warning messages in a tooltip placed adjacent to the word
	/// </summary>
	public partial class WrongTokenMessage : ContentControl, Jalvador.SharedLibrary.TextEditing.IAnnotationRuntimePosition
	{
		public WrongTokenMessage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Right alignment picks a right corner and any other alignment a left one; Top picks a top
		/// corner and any other value a bottom one, so Right with Top gives TopRight.
		/// </summary>
		public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
		{
			if (halign == HorizontalAlignment.Right)
			{
				__Balloon.PointerPosition = (valign == VerticalAlignment.Top) ? Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.TopRight : Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.BottomRight;
			}
			else
			{
				__Balloon.PointerPosition = (valign == VerticalAlignment.Top) ? Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.TopLeft : Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.BottomLeft;
			}
		}
	}
}
