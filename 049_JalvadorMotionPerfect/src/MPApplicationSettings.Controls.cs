/*
 * Backs two pages of the options dialog. The terminal page renders a bundled sample text in a live
 * preview and listens to the shared terminal settings object. It keeps font family and size
 * consistent, re-renders the preview when the line width changes, and passes save, reload and
 * reset straight to that object until OnSettingsClosed unsubscribes. The axis parameters page
 * commits its DAC range binding group on save and reports matching localized labels ahead of the
 * base search results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

using Pelrorix.Windows.Controls;

using Jalvador.MathLib;
using Jalvador.SharedLibrary;

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace Jalvador.MotionPerfect
{
	public partial class PageSettings_Terminal : PageSettingsBase
	{
		public override string HelpKeyword { get { return "MotionPerfect/Options_Terminal"; } }
		public PageSettings_Terminal()
		{
			TreePath = LocalResources.StringTable.TitleTerminal;
			InitializeComponent();
			//
			__fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;
			//
			Properties.TerminalSettings.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;
			//
			using (System.IO.Stream sr = System.Windows.Application.GetResourceStream(new Uri("/MotionPerfect;component/ApplicationSettings/TerminalSampleText.txt", UriKind.RelativeOrAbsolute)).Stream)
			using (StreamReader srr = new StreamReader(sr))
			{
				//Get text
				_terminalText = srr.ReadToEnd();
				//Update preview
				RefreshText();
			}
		}
		#region private members
		/// <summary>
		/// Loaded once from the embedded sample file; every preview refresh replays it.
		/// </summary>
		private string _terminalText;
		private void RefreshText()
		{
			//Refresh preview
			char[] buff = _terminalText.ToCharArray();
			// The column count is set before the text is replayed so wrapping follows the new line
			// width; clearing first stops the new render from appending to the old one.
			__Preview.TerminalColumns = Properties.TerminalSettings.Default.MaxCharsPerLine;
			__Preview.ClearText();
			__Preview.OnProcessIncommingData(buff, 0, buff.Length);
		}
		#endregion
		#region Public methods
		public override void SaveValues()
        {
			Properties.TerminalSettings.Default.Save();
		}
		public override void ReloadValues()
        {
			Properties.TerminalSettings.Default.Reload();
		}
		public override void ResetValues()
        {
			Properties.TerminalSettings.Default.Reset();
		}
		/// <summary>
		/// Must be called when the dialog closes, because the settings object is static: without
		/// unsubscribing, it keeps this page alive and goes on refreshing its preview.
		/// </summary>
		public override void OnSettingsClosed()
        {
			Properties.TerminalSettings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;
		}
		#endregion
		#region events hendlers
		private void OnSettingsDefault_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
			Properties.TerminalSettings s = Properties.TerminalSettings.Default;
			if (e.PropertyName == nameof(s.FontFamilyName))
			{
				// Setting FontSize here raises PropertyChanged again, but with the FontSize name,
				// which this handler ignores, so the change does not loop.
				if (s.FontFamilyName == null && s.FontSize.HasValue)
				{
					//Clear size if there is no font family given
					s.FontSize = null;
				}
				if (s.FontFamilyName != null && !s.FontSize.HasValue)
				{
					//Reinitialize with default if font family is not null
					s.FontSize = FontSizeOrDefaultConverter.DefaultFixedPitchFontSize;
				}
			}
			if (e.PropertyName == nameof(s.MaxCharsPerLine))
			{
				RefreshText();
			}
		}
		private void OnUseDefault_Click(object sender, RoutedEventArgs e)
		{
			// Clearing the family makes the handler above also clear the size, which restores the
			// default font entirely.
			Properties.TerminalSettings.Default.FontFamilyName = null;
		}
		#endregion
	}
	public partial class PageSettings_AxisParameters : PageSettingsBase
	{
		public override string HelpKeyword { get { return "MotionPerfect/Options_Axis_Parameters_Tool"; } }
		public PageSettings_AxisParameters()
		{
			InitializeComponent();
			TreePath = LocalResources.StringTable.TitleAxisParametersTool;
		}
		#region Public methods
		public override void SaveValues()
		{
			// If there is a user input in the DAC range textbox, and we have an exception when updating the source properties, throw excaption
			if (!__spDACRange.BindingGroup.CommitEdit())
			{
				throw new ApplicationException(LocalResources.StringTable.StrInvalidDACRange);
			}
		}
		//
		public override IEnumerable<SearchResult> Search(IFindReplaceTextParams p)
        {
			// A null parameter is treated as an empty search string.
			string searchText = p?.SearchString ?? string.Empty;

			// Matching labels are grouped by the name GetFoundMatchFullName gives them, and each
			// gets a result indexed by its place in that group, so two labels sharing one name get
			// indexes 0 and 1.
			var all =
				new[]
				{
					LocalResources.StringTable.StrLegacyFormatCodingStatusFlags,
					LocalResources.StringTable.StrOnlySetStatusFlagsAreDisplayed,
					LocalResources.StringTable.StrStatusFlagsMixedMode,

				}
				.Where(str => IsControlTextContainingSearchText(str, searchText))
				.GroupBy(str => GetFoundMatchFullName(str))
				.SelectMany(gr =>
				{
					if (gr.Count() >= 1)
					{
						//Return one result per match from the same location
						return
							gr.Select((col, i) => new SearchResult()
							{
								FoundedMatch = gr.Key,
								Location = GetType().FullName,
								FoundMatchIndex = i
							});
					}
					//Return one result from the same location as only 1 match is found for this page settings
					return Enumerable.Repeat(new SearchResult() { FoundedMatch = gr.Key, Location = GetType().FullName }, 1);
				});
			// Hits from this page come before those of the base search.
			return all.Concat(base.Search(p));
		}
		#endregion
	}
}
