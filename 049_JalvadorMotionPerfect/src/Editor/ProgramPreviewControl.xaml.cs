/*
 * Shows read-only program code in an AvalonEdit-based editor whose content follows the
 * DataContext: a string is loaded as code, a Program is loaded with a wrapped highlighting
 * definition, and anything else unloads the editor. OnApplyTemplate sets up the editor options and
 * hooks the color scheme and settings events. From then on, scheme changes recolor and redraw the
 * editor, and tab-width settings flow into the same options object. Dispose detaches those
 * handlers and releases the editor. Highlight marks whole lines covering an offset range and
 * scrolls to the first of them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Base = Jalvador.BaseLib;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Preview of program code
	/// </summary>
	public partial class ProgramPreviewControl : UserControl, ITextHighlighter, IDisposable
	{
		#region Ctor

		public ProgramPreviewControl()
		{
			// Subscribed before InitializeComponent so that a DataContext set while the XAML loads
			// is also handled.
			this.DataContextChanged += OnDataContextChanged;
			InitializeComponent();
		}

		#endregion

		#region Event Handlers

		#region Event Case Routed

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The options instance is kept in a field so later settings changes can update the
			// same object the editor holds.
			_options.ConvertTabsToSpaces = true;
			_options.IndentationSize = SharedLib_SettingsProxy.Default.TabWidth;
			_options.FirstIndentationSize = SharedLib_SettingsProxy.Default.CodeStartColumn;
			_options.AllowScrollBelowDocument = true;
			_options.PasteWholeLine = false;
			__Editor.Options = _options;

			// Removing before adding leaves exactly one handler, even if the template is applied
			// more than once.
			EditorColorScheme.Instance.SchemeChanged -= OnColorSchemeChanged;
			EditorColorScheme.Instance.SchemeChanged += OnColorSchemeChanged;
			SharedLib_SettingsProxy.Default.PropertyChanged -= OnEditorSettingsPropertyChanged;
			SharedLib_SettingsProxy.Default.PropertyChanged += OnEditorSettingsPropertyChanged;

			LoadCommonColors();
		}
		/// <summary>
		/// The color scheme and settings proxy are long-lived objects, so their events would keep
		/// this control reachable until the handlers are removed here.
		/// </summary>
		public void Dispose()
		{
			SharedLib_SettingsProxy.Default.PropertyChanged -= OnEditorSettingsPropertyChanged;
			EditorColorScheme.Instance.SchemeChanged -= OnColorSchemeChanged;
			__Editor.UnloadContent();
			__Editor.Dispose();
		}

		#endregion
		#region Event Case Local

		private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// With no selection, the whole text is copied.
			if (!string.IsNullOrEmpty(__Editor.SelectedText))
				ClipboardHelper.SafeSetText(__Editor.SelectedText);
			else
				ClipboardHelper.SafeSetText(__Editor.Text);
		}

		/// <summary>
		/// Method handles OnDataContextChanged Event. The actiual editor loaded on DataContext changig
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue is string r_code)
			{
				__Editor.LoadBasicCode(r_code, () => new EditorColorSchemeCustomization(EditorColorScheme.Instance));
			}
			else if (e.NewValue is Program r_program)
			{
				__Editor.LoadContent(r_program);
				// The current definition is wrapped so the customization applied next can override
				// its colors.
				__Editor.SyntaxHighlighting = new CustomizeableHighlightingDefinition(__Editor.SyntaxHighlighting);
				__Editor.ApplyHighlighting(new EditorColorSchemeCustomization(EditorColorScheme.Instance));
			}
			else
			{
				__Editor.UnloadContent();
			}
		}

		/// <summary>
		/// Handling of color scheme changing. Responsible for 'Common' section of colors
		/// </summary>
		/// <remarks>Redraws whole editor control in the new colors</remarks>
		/// <param name="sender">Sender object</param>
		/// <param name="args">EventArgs</param>
		private void OnColorSchemeChanged(object sender, EventArgs args)
		{
			LoadCommonColors();
			// Redraw all lines
			__Editor.TextArea.TextView.Redraw();
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Loads 'Common' colors section to the editor control
		/// </summary>
		private void LoadCommonColors()
		{
			var color = EditorColorScheme.Instance.GetColor("Common", "Background");
			// A missing entry or a null brush keeps the editor's current color.
			if (color?.Background != null && (color.Background.GetBrush(null)) != null)
			{
				__Editor.Background = color.Background.GetBrush(null);
			}

			color = EditorColorScheme.Instance.GetColor("Common", "Text");
			if (color?.Foreground != null && (color.Foreground.GetBrush(null)) != null)
			{
				__Editor.Foreground = color.Foreground.GetBrush(null);
			}
		}

		/// <summary>
		/// Event handler for event 'PropertyChanged' of Settings classes. Monitors changes for tab width props.
		/// </summary>
		private void OnEditorSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only changes raised by the default settings proxy are applied.
			if (sender != SharedLib_SettingsProxy.Default)
				return;

			if (e.PropertyName == "TabWidth")
			{
				_options.IndentationSize = SharedLib_SettingsProxy.Default.TabWidth;
			}
			if (e.PropertyName == "CodeStartColumn")
			{
				_options.FirstIndentationSize = SharedLib_SettingsProxy.Default.CodeStartColumn;
			}
		}

		#endregion

		#region Private Data Members
		//	Declaration

		private MPTextEditorOptions	_options  = new MPTextEditorOptions();

		#endregion

		#region ITextHighlighter Members

		public void Highlight(int start, int length)
		{
			// Clears earlier marks first, so a negative start or zero length just removes all
			// highlighting.
			__Editor.RemoveAllHighlighting();

			if (start >= 0 && length > 0)
			{
				var highlight_start = __Editor.Document.GetLineByOffset(start);
				var highlight_end = __Editor.Document.GetLineByOffset(start + length);

				if (highlight_start != null)
				{
					int firstLineToSelectIndex = highlight_start.LineNumber;
					highlight_end = highlight_end?.NextLine;
					for (; (highlight_start != highlight_end && highlight_start != null); highlight_start = highlight_start.NextLine)
					{
						__Editor.HighlightLine(highlight_start);
					}
					// Scrolls to column 1 of the first highlighted line.
					__Editor.EnsurePositionVisible(firstLineToSelectIndex, 1);
				}
			}
		}

		public Brush HighlightBackgroundBrush
		{
			get
			{
				return __Editor.LineDecorator.BrushHighlightedCode.BackgroundBrush();
			}
		}

		#endregion
	}
}
