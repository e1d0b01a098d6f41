/*
 * Settings page for the scope colors, holding eight ColorDescriptors that are each bound to one
 * named entry of the scope settings object and exposed through Colors. ReloadValues, ResetValues
 * and SaveValues move values between the descriptors and that object, reloading or resetting the
 * store first or saving it last. Search adds matches on the color display names to the base page's
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Scope
{
	public partial class PageSettings_DriveScope: PageSettingsBase
	{
		private List<ColorDescriptor> _colors = new List<ColorDescriptor>();

		private ElbeNor_ScopeSettings _settings = ElbeNor_ScopeSettings.Default;

		public PageSettings_DriveScope()
		{
			TreePath = Localizable.TreePathDriveScope;

			// The third argument is used as the settings indexer key, so it must match a property
			// name of the settings class.
			_colors.Add( new ColorDescriptor( Localizable.StrBackground, Localizable.StrScope, "CanvasBackgroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrDefaultBackground, Localizable.StrScope, "DefaultBackgroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrDefaultForeground, Localizable.StrScope, "DefaultForegroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrDefaultSelected, Localizable.StrScope, "DefaultSelectedColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrGridLines, Localizable.StrScope, "GridLinesForegroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrSnapLine, Localizable.StrScope, "SnapLineForegroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrPlotBackground, Localizable.StrScope, "PlotBackgroundColor" ) );
			_colors.Add( new ColorDescriptor( Localizable.StrCursorLabelForegroundColor, Localizable.StrScope, "CursorLabelForegroundColor" ) );

			DataContext = this;
			// Values are loaded before InitializeComponent so the bound editors start with the
			// stored colors.
			ReloadValues();
			InitializeComponent();
		}

		public override void SaveValues()
		{
			foreach (var item in _colors)
				item.SaveTo( _settings );
			_settings.Save();
		}

		public override void ReloadValues()
		{
			_settings.Reload();
			foreach (var item in _colors)
				item.LoadFrom( _settings );
		}

		public override void ResetValues()
		{
			// Reset restores the store's defaults and the descriptors reread them; nothing is
			// persisted until SaveValues.
			_settings.Reset();
			foreach (var item in _colors)
				item.LoadFrom( _settings );
		}
		
		public override IEnumerable<SearchResult> Search( IFindReplaceTextParams p )
		{
			var searchText = p?.SearchString ?? string.Empty;

			var collected = _colors
				.Where( col => IsControlTextContainingSearchText( col.DisplayName, searchText ) )
				.GroupBy( col => GetFoundMatchFullName( col.DisplayName ) )
				.SelectMany( gr => gr.Count() >= 1
					? gr.Select( ( col, i ) => new SearchResult
					{
						FoundedMatch = gr.Key,
						Location = GetType().FullName,
						FoundMatchIndex = i
					} )
					: Enumerable.Repeat( new SearchResult
					{
						FoundedMatch = gr.Key,
						Location = GetType().FullName
					}, 1 ) );

			return Enumerable.Concat(base.Search(p), collected);
		}

		public IEnumerable<ColorDescriptor> Colors
		{
			get { return _colors; }
		}
	}
}
