using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvador.HMI.Support
{
    public static class Win32WindowExtensions
    {
		public static DialogResult ShowMessageBox(this System.Windows.Forms.Form owner, string text, string caption)
		{
			return System.Windows.Forms.MessageBox.Show(owner, text, caption);
		}

		public static DialogResult ShowMessageBox(this System.Windows.Forms.Form owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
		}

		public static DialogResult ShowChildDialog(this System.Windows.Forms.Form owner, Form dlg)
		{
			return dlg.ShowDialog( owner );
		}

		public static DialogResult ShowChildDialog(this System.Windows.Forms.Form owner, CommonDialog dlg)
		{
			return dlg.ShowDialog( owner );
		}

		public static DialogResult ShowChildDialogInSTAContext( bool topMost, CommonDialog dlg )
		{
			// With topMost set, a hidden TopMost form becomes the owner so the dialog stays above
			// other windows; otherwise it opens with no owner.
			System.Windows.Forms.Form owner = topMost ? new System.Windows.Forms.Form() { TopMost = true, Visible = false} : null;
			return dlg.ShowDialog( owner );
		}

		/// <summary>
		/// This static method provides Win32 api WM_ERASEBKGND at parent level.
		/// This painting operations occur downward in windows hierarchy and it disturbs parent level transparency painting for derived controls.
		/// If you used parent level transparent effect in your derived control, you will run into drawing revert issues
		/// e.g. current Label control always draw background no matter it is transparent.
		/// This static method provides api to let parent to paint background before the derived control to make sure correctly overlay in background.
		/// Nothing is painted when the control has no parent or the parent has no live handle.
		/// </summary>
		/// <param name="c">Child control that is going to provide paint of transparent parent background</param>
		/// <param name="e">PaintEventArgs for control graphics and clipping region draw region information</param>
		public static void ParentEraseBackground(this Control c, PaintEventArgs e)
		{
			Control parent = c.Parent;
			if (parent == null || !parent.IsHandleCreated || parent.IsDisposed)
				return;

			IntPtr handle = parent.Handle; // Force its creation if needed!
			IntPtr hDC = e.Graphics.GetHdc();
			try
			{
				Win32.POINT pt;
				// Shifting the viewport origin by the child's position makes the parent paint its
				// own coordinates into this child's DC, so the slice behind the child lands at
				// 0,0.
				Win32.SetViewportOrgEx(hDC, -c.Left, -c.Top, out pt);
				// The DC is passed as wParam, so the parent erases its background straight onto
				// the child's surface.
				Win32.SendMessage(parent.Handle, 0x14 /* WM_ERASEBKGND */, hDC, IntPtr.Zero);
				// The previous origin is put back so the child's own drawing after this call is
				// not shifted.
				Win32.SetViewportOrgEx(hDC, pt.X, pt.Y, out pt);
			}
			finally
			{
				// The HDC must be released before the Graphics is used again; the finally releases
				// it even if the parent's erase throws.
				e.Graphics.ReleaseHdc(hDC);
			}
		}

		/// <summary>
		/// Same as the PaintEventArgs overload, but the caller owns the DC and its release.
		/// </summary>
		public static void ParentEraseBackground(this Control c, IntPtr hDC)
		{
			Control parent = c.Parent;
			if (parent == null || !parent.IsHandleCreated || parent.IsDisposed)
				return;

			Win32.POINT pt;
			Win32.SetViewportOrgEx(hDC, -c.Left, -c.Top, out pt);
			Win32.SendMessage(parent.Handle, 0x14 /* WM_ERASEBKGND */, hDC, IntPtr.Zero);
			Win32.SetViewportOrgEx(hDC, pt.X, pt.Y, out pt);
		}
    }
}
