/*
 * Press-and-hold jog button. Mouse down captures the mouse and starts jogging in the direction
 * held in Tag. It also hooks mouse-up and lost-capture handlers. Either handler unhooks both and
 * calls StopJog, so each started jog gets one stop. Losing capture without a mouse-up also ends
 * the jog.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views
{
	/// <summary>
	/// Implementation of Button class that catches mouse down/up and sends jog events to the
	/// component.
	/// </summary>
	public class JogButton : Button	{
		protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            // Jogging starts only when capture succeeds, so the release reaches this button even
            // if the pointer has left it.
            if (CaptureMouse()) {
                Component_Jog component = DataContext as Component_Jog;
                if (component == null) return;

                // Stop event propagations
                e.Handled = true;

                PreviewMouseUp += OnJogBtn_MouseUp;
                LostMouseCapture += OnJogBtn_LostMouseCapture;

                // Tag must hold a boxed bool, true for forward; any other value throws outside the
                // try block.
                bool forward = (bool)Tag;

                try {
                    component.StartJog(forward);
                } catch (System.Exception ex) {
                    MPMessageBox.Show(MPMessageBox.Outlook.DARK_LARGE, this, SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
                }
            }
		}

        void OnJogBtn_LostMouseCapture(object sender, MouseEventArgs e) {
            // Both handlers are unhooked here, so any later release cannot stop the jog a second
            // time.
            PreviewMouseUp -= OnJogBtn_MouseUp;
            LostMouseCapture -= OnJogBtn_LostMouseCapture;

            Component_Jog component = DataContext as Component_Jog;
            if (component == null) return;

            // Stop event propagations
            e.Handled = true;

            bool forward = (bool)Tag;

            try {
                component.StopJog(forward);
            } catch (System.Exception ex) {
                MPMessageBox.Show(MPMessageBox.Outlook.DARK_LARGE, this, SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
        }

	    void OnJogBtn_MouseUp(object sender, MouseButtonEventArgs e) {
            // Handlers are removed before ReleaseMouseCapture, because releasing raises
            // LostMouseCapture and would otherwise call StopJog twice.
            PreviewMouseUp			-= OnJogBtn_MouseUp;
            LostMouseCapture		-= OnJogBtn_LostMouseCapture;
			// Capture may already belong to another element, so it is released only when this
			// button still holds it.
			if (Mouse.Captured == this) 
				ReleaseMouseCapture();

            Component_Jog component = DataContext as Component_Jog;
            if (component == null) return;

            // Stop event propagations
            e.Handled = true;

            bool forward = (bool)Tag;

            try {
                component.StopJog(forward);
            } catch (System.Exception ex) {
                MPMessageBox.Show(MPMessageBox.Outlook.DARK_LARGE, this, SharedLibrary.Properties.Localizable.StrError, ex.Message, true);
            }
	    }
	}
}
