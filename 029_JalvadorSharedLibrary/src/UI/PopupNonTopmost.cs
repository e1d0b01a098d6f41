using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Windows.Native;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// A popup that stays in the normal window band: once open, its window is moved out of the
    /// topmost band, so other programs' windows can cover it like they cover its owner.
    /// </summary>
    public class PopupNonTopmost : Popup
    {
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            if (Child != null && PresentationSource.FromVisual(Child) is HwndSource hwnd)
            {
                User32.SetWindowPos(hwnd.Handle, NativeConstants.HWND_NOTOPMOST, 0, 0, 0, 0,
                    SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOACTIVATE);
            }
        }
    }
}
