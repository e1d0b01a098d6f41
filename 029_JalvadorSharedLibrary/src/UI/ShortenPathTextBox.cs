namespace Jalvador.SharedLibrary.UI
{
	using System.Globalization;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	/// <summary>
	/// Text box of a folder path. Out of edit mode it shows the path shortened to its width (the
	/// middle folders become "..."); focusing it shows the full path for editing, and Enter or
	/// EndEdit(true) takes the edited text as the new Path. TextChanged is raised only when Path
	/// changes.
	/// </summary>
	public class ShortenPathTextBox : TextBox
	{
		private const string _ellipsis = "...";

		private string _path = string.Empty;
		private bool _raiseTextChanged;

		public ShortenPathTextBox()
		{
			this.SizeChanged += (s, e) => this.ShowPath();
		}

		/// <summary>
		/// The root of the folder tree that the path is browsed in.
		/// </summary>
		public ShellFolderInfo Desktop { get; set; }

		public bool IsInEditMode { get; private set; }

		public string Path
		{
			get => _path;
			set
			{
				this.IsInEditMode = false;
				if (_path != (value ?? string.Empty))
				{
					_path = value ?? string.Empty;
					this.ShowPath();
					this.RaisePathChanged();
				}
				else
					this.ShowPath();
			}
		}

		/// <summary>
		/// Leaves edit mode; accept takes the edited text as Path, otherwise the text goes back to
		/// Path.
		/// </summary>
		public void EndEdit(bool accept)
		{
			if (!this.IsInEditMode)
				return;
			if (accept)
				this.Path = this.Text.Trim();
			else
			{
				this.IsInEditMode = false;
				this.ShowPath();
			}
		}

		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnGotKeyboardFocus(e);
			if (!this.IsInEditMode)
			{
				this.IsInEditMode = true;
				this.SetText(_path);
				this.SelectAll();
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (this.IsInEditMode && (e.Key == Key.Enter || e.Key == Key.Escape))
			{
				this.EndEdit(e.Key == Key.Enter);
				e.Handled = true;
				return;
			}
			base.OnKeyDown(e);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			// Typing and shortening change the text but not the path.
			if (_raiseTextChanged)
				base.OnTextChanged(e);
		}

		private void RaisePathChanged()
		{
			_raiseTextChanged = true;
			try
			{
				this.OnTextChanged(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
			}
			finally
			{
				_raiseTextChanged = false;
			}
		}

		private void SetText(string text)
		{
			if (this.Text != text)
				this.Text = text;
		}

		private void ShowPath()
		{
			if (this.IsInEditMode)
				return;
			double width = this.ActualWidth - this.Padding.Left - this.Padding.Right - this.BorderThickness.Left - this.BorderThickness.Right - 6;
			this.SetText(width > 0 ? this.ShortenPath(_path, width) : _path);
		}

		/// <summary>
		/// Keeps the root and the last folder and drops folders after the root until the text
		/// fits, e.g. "C:\Users\me\Documents\Projects\Axis" gives "C:\...\Projects\Axis".
		/// </summary>
		private string ShortenPath(string path, double width)
		{
			if (this.MeasureText(path) <= width)
				return path;
			string[] parts = path.Split(System.IO.Path.DirectorySeparatorChar);
			if (parts.Length < 3)
				return path;
			for (int skip = 1; skip < parts.Length - 1; skip++)
			{
				string text = parts[0] + System.IO.Path.DirectorySeparatorChar + _ellipsis + System.IO.Path.DirectorySeparatorChar + string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), parts, skip + 1, parts.Length - skip - 1);
				if (this.MeasureText(text) <= width || skip == parts.Length - 2)
					return text;
			}
			return path;
		}

		private double MeasureText(string text)
		{
			var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
#pragma warning disable CS0618 // the DPI-less overload is enough for a width estimate
			return new FormattedText(text, CultureInfo.CurrentCulture, this.FlowDirection, typeface, this.FontSize, Brushes.Black).Width;
#pragma warning restore CS0618
		}
	}
}
