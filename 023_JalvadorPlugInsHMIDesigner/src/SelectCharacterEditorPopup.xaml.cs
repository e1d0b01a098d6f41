/*
 * A popup that lets the user pick characters from a font and passes them to a callback supplied by
 * the caller. Setting TargetFontFamily derives a display name and fills the embedded selector with
 * one code point per distinct glyph of the font. Enter or a double-click applies the selection by
 * invoking the callback with SelectedCharacters and then closing. Closing saves the small-size
 * view choice to settings when it changed, then drops the callback and font.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for SelectCharacterEditorPopup.xaml
	/// </summary>
	public partial class SelectCharacterEditorPopup : EditorPopup
	{
		public static readonly DependencyProperty TargetFontFamilyProperty =
			DependencyProperty.Register ("TargetFontFamily", typeof (FontFamily), typeof (SelectCharacterEditorPopup),
						     new PropertyMetadata (null, OnTargetFontFamilyChanged));
		public static readonly DependencyProperty GlyphSizeProperty =
			DependencyProperty.Register ("GlyphSize", typeof (double), typeof (SelectCharacterEditorPopup),
						     new PropertyMetadata (44.0));

		Action<string> _onApply;
		string _targetFontFamilyName;

		public override string HelpKeyword
		{
			get
			{
				return "HMI/HMI_Content_Layout";
			}
		}

		public FontFamily TargetFontFamily
		{
			get { return (FontFamily)GetValue (TargetFontFamilyProperty); }
			set { SetValue (TargetFontFamilyProperty, value); }
		}

		public string TargetFontFamilyName
		{
			get { return _targetFontFamilyName; }
			private set
			{
				if (_targetFontFamilyName != value)
				{
					_targetFontFamilyName = value;
					NotifyPropertyChanged (nameof (TargetFontFamilyName));
				}
			}
		}

		private static void OnTargetFontFamilyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			SelectCharacterEditorPopup ecp = (SelectCharacterEditorPopup)d;
			FontFamily ff = e.NewValue as FontFamily;

			if (ff != null)
			{
				// The name is taken after the last path separator with '#' trimmed, so
				// "./Fonts/#My Symbols" gives "My Symbols" and "Arial" stays "Arial".
				string value = System.IO.Path.GetFileName (ff.Source);
				if (value.StartsWith ("#"))
				{
					value = value.Trim (new [] { '#' });
				}
				ecp.TargetFontFamilyName = value;
			}
			else
				ecp.TargetFontFamilyName = null;

			ecp.SetGlyphCodes (ff);
		}

		public double GlyphSize
		{
			get { return (double)GetValue (GlyphSizeProperty); }
			set { SetValue (GlyphSizeProperty, value); }
		}

		void SetGlyphCodes (FontFamily fontFamily)
		{
			// The selector is null until InitializeComponent has run, so a font set earlier fills
			// no codes here.
			if (__selector != null)
			{
				if (fontFamily != null)
				{
					GlyphTypeface glyphTypeface;

					foreach (var typeface in fontFamily.GetTypefaces ())
					{
						// Typefaces are tried in order, and the first one that yields a glyph
						// typeface supplies the codes. If none does, the selector's codes are left
						// unchanged.
						typeface.TryGetGlyphTypeface (out glyphTypeface);
						if (glyphTypeface != null)
						{
							var map = glyphTypeface.CharacterToGlyphMap;

							var seen = new HashSet<int> (map.Count);
							var unique = new List<int> (map.Count);
							// CharacterToGlyphMap maps code points to glyph indices. Only the
							// first code point seen for each glyph index is kept, so characters
							// that draw the same glyph appear once.
							foreach (var kv in map)
							{
								if (!seen.Contains (kv.Value))
								{
									unique.Add (kv.Key);
									seen.Add (kv.Value);
								}
							}

							__selector.GlyphCodes = unique.ToArray ();
							return;
						}
					}
				}
				else
				{
					__selector.GlyphCodes = null;
				}
			}
		}
		string _selectedCharacter;
		public string SelectedCharacters
		{
			get
			{
				return _selectedCharacter;
			}
			set
			{
				if (_selectedCharacter != value)
				{
					_selectedCharacter = value;
					NotifyPropertyChanged (nameof (SelectedCharacters));
				}
			}
		}

		bool _smallSizeView = true;
		public bool SmallSizeView
		{
			get { return _smallSizeView; }
			set
			{
				if (_smallSizeView != value)
				{
					_smallSizeView = value;
					NotifyPropertyChanged (nameof (SmallSizeView));
				}

			}
		}

		#region Constructors

		public SelectCharacterEditorPopup (Action<string> onApply)
		{
			// A null callback is rejected at once because applying relies on it.
			if (onApply != null)
				_onApply = onApply;
			else
				throw new ArgumentNullException ("onApply");


			// The stored view size is set before InitializeComponent so bindings start from the
			// saved choice.
			SmallSizeView = Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.SymbolPickerSmallSizeView;
	
			InitializeComponent ();
			__selector.ItemDoubleClick += OnItem_DoubleClick;

			// If the selector has no codes yet, they are filled from the current font; with no
			// font they stay null.
			if (__selector.GlyphCodes == null)
				SetGlyphCodes (TargetFontFamily);
		}

		void OnItem_DoubleClick (object sender, EventArgs e)
		{
			ApplyAndClose ();
		}

		#endregion

		protected override void OnEnterPressed (KeyEventArgs e)
		{
			// While Enter handling is suspended, the event is left unhandled and nothing is
			// applied.
			if (SuspendEnterEscapeOrCancel)
			{
				return;
			}
			_isClosedByKey = true;
			ApplyAndClose ();
			e.Handled = true;
		}

		protected override void OnEscapeOrCancelPressed (KeyEventArgs e)
		{
			base.OnEscapeOrCancelPressed (e);
		}

		public override void ApplyAndClose ()
		{
			// ForceClose clears _onApply, so a later apply only closes without calling back.
			_onApply?.Invoke (SelectedCharacters);
			ForceClose (false);
		}

		public override IInputElement FocusTarget
		{
			get { return __selector; }
		}

		public override void ForceClose (bool byKey)
		{
			base.ForceClose (byKey);

			// Settings are saved and propagated only when the user changed the view size.
			if (Properties.Settings.Default.SymbolPickerSmallSizeView != SmallSizeView)
			{
				Properties.Settings.Default.SymbolPickerSmallSizeView = SmallSizeView;
				Properties.Settings.Default.Save ();
				MPSingletons.App.PropagateSettingsChangesCrossDomains<Properties.Settings> ();
			}

			_onApply = null;
			// Clearing the font runs OnTargetFontFamilyChanged, which resets the name and empties
			// the selector's codes.
			TargetFontFamily = null;
		}
	}
}
