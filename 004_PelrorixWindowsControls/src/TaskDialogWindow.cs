namespace Pelrorix.Windows.Controls
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using Jalvador.Themes;


	/// <summary>
	/// The window that shows a <see cref="TaskDialog"/>. Each TaskDialog makes its own window,
	/// which callers set up (title, owner, taskbar, close box) before TaskDialog.Show.
	/// </summary>
	public class TaskDialogWindow : TWindow
	{
		#region Private Fields

		private readonly TaskDialog _dialog;

		#endregion


		#region Constructors

		internal TaskDialogWindow(TaskDialog dialog)
		{
			_dialog = dialog;
			// The dialog's template, its button styles and its icons come from the theme.
			Resources.MergedDictionaries.Add(Themes.Theme.Instance);
			Content = dialog;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			ShowInTaskbar = false;
			Loaded += (s, e) => _dialog.OnWindowShown();
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// False removes the close box from the title bar.
		/// </summary>
		public bool IsCloseButtonEnabled { get; set; } = true;

		/// <summary>
		/// False makes TaskDialog.Show open the window without waiting for it.
		/// </summary>
		public bool IsModal { get; set; } = true;

		public Window ParentWindow { get; set; }

		public IntPtr ParentWindowHandle { get; set; }

		#endregion


		#region Protected Methods

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			if (!IsCloseButtonEnabled)
				HideCloseButton();
		}

		protected override void OnClosed(EventArgs e)
		{
			_dialog.OnWindowClosed();
			base.OnClosed(e);
		}

		#endregion
	}
}
