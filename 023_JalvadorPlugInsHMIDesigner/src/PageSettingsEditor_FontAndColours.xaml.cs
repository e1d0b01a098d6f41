/*
 * Settings page for the colours and fixed-pitch font of the direct event action editor, with a
 * live preview editor. Each colour row is an EditorColorDescriptor that reads and writes one
 * "DirectTextEditor_Color_" entry in Properties.Settings.Default. The constructor builds the
 * descriptors, binds the page to itself, loads highlighting for the current skin, applies the
 * stored settings to the preview and subscribes to settings changes. Each later change is applied
 * to the preview and passed to every descriptor so its row refreshes, until OnSettingsClosed
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// This control is loaded into the settings dialog of HMI Designer.
    /// It allows user to customize colours of the built-in Direct Event Actions Editor,
    /// as well as change the used font. The values are stored in the HMIDesigner settings class.
    /// </summary>
    public partial class PageSettingsEditor_FontAndColours : PageSettingsBase
    {
        #region HelpKeyword
        public override string HelpKeyword => "MotionPerfect/Options_HMI_Designer_Fonts_and_Colours";
        #endregion

        #region static
        private static string Get_XSD_Schema_DirectEditorSettings()
        {
            // The path depends on the active skin: a skin id of "Dark" gives
            // Themes\Dark\HighlightingSyntaxDirectEditorSettings.xshd.
            return string.Format(@"Themes\{0}\HighlightingSyntaxDirectEditorSettings.xshd", SkinService.Instance.SkinId);
        }
        #endregion

        #region EditorColorDescriptor
        /// <summary>
        /// Binds to a colour settings property in the HMIDesigner.Settings
        /// </summary>
        public class EditorColorDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor
        {
            private string _colorName;
            private string _settingName;

            public EditorColorDescriptor(string colorName, string displayName)
            {
                _colorName = colorName;
                DisplayName = displayName;
                // The settings key is derived from the colour name: "Comment" becomes
                // "DirectTextEditor_Color_Comment".
                _settingName = "DirectTextEditor_Color_" + colorName;
            }

            /// <summary>
            /// Update the Property Grid when the HMI Designer's settings are changed
            /// </summary>
            public void OnSettingsDefault_PropertyChanged(string propName)
            {
                // Only a change to this descriptor's own key raises "Value", so the grid rereads
                // just the affected row.
                if (propName == _settingName)
                {
                    NotifyPropertyChanged("Value");
                }
            }

            #region IPropertyItemDescriptor
            public bool IsReadOnly { get { return false; } }

            public object Value
            {
                // The stored object is cast to Color, so a missing or differently typed setting
                // throws here instead of returning a default.
                get { return (Color)Properties.Settings.Default[_settingName]; }
                // Writing to the settings raises their PropertyChanged event, which the page
                // handler routes back into OnSettingsDefault_PropertyChanged for the refresh.
                set { Properties.Settings.Default[_settingName] = value; }
            }

            /// <summary>
            /// Reset is not offered, so ResetValue is left empty.
            /// </summary>
            public bool CanResetValue { get { return false; } }
            public void ResetValue() { }

            public string DisplayName { get; private set; }

            public DataTemplate DisplayNameTemplate { get { return null; } }

            /// <summary>
            /// Description and Category have private setters and are never assigned in this class,
            /// so they stay null.
            /// </summary>
            public string Description { get; private set; }

            public string Category { get; private set; }

            public Type Type { get { return typeof(Color); } }

            public DataTemplate EditorTemplate { get { return null; } }
            #endregion IPropertyItemDescriptor

            #region IDisposable
            public void Dispose() { }
            #endregion IDisposable
        }
        public IEnumerable<EditorColorDescriptor> Colors => _colors;
        private List<EditorColorDescriptor> _colors = new List<EditorColorDescriptor>();

        /// <summary>
        /// Each call appends eight descriptors, so it must run only once, or every colour would
        /// appear twice.
        /// </summary>
        private void InitColors()
        {
            _colors.Add(new EditorColorDescriptor("Comment", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrComment));
            _colors.Add(new EditorColorDescriptor("String", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrString));
            _colors.Add(new EditorColorDescriptor("Number", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrNumber));
            _colors.Add(new EditorColorDescriptor("ControllerCommands", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrMCCommand));
            _colors.Add(new EditorColorDescriptor("ControllerVariables", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrMCVariable));
            _colors.Add(new EditorColorDescriptor("ControllerConstants", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrMCConstant));
            _colors.Add(new EditorColorDescriptor("Reference", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrUIReference));
            _colors.Add(new EditorColorDescriptor("PageName", Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrPageName));
        }
        #endregion EditorColorDescriptor

        public PageSettingsEditor_FontAndColours()
        {
            TreePath = Jalvador.PlugIns.HMIDesigner.Properties.Localizable.TreePathHMISettings_FontsAndColors;
            // The descriptors are created before the XAML loads and before DataContext points
            // here, because a plain List raises no change notifications for rows added later.
            InitColors();

            InitializeComponent();
            DataContext = this;

            // Only fixed-pitch fonts are offered.
            __fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;
            __Editor.SyntaxHighlighting = HighlightingDefinition_DirectEdit.GetStaticDefinition(Get_XSD_Schema_DirectEditorSettings());

            Properties.Settings settings = Properties.Settings.Default;
            // The current settings are applied in full before subscribing; after that the handler
            // applies only the single setting that changed.
            settings.ApplyDirectEditorSettings(__Editor);
            settings.PropertyChanged += OnSettingsDefault_PropertyChanged;
            // The sample text mixes a comment, numbers, strings, controller statements, a UI
            // reference and a page call, so the colour changes show in the preview.
            __Editor.Text = "' Example event action list\r\nVR(0) = 0\r\nOUT(8) = ON\r\n%PAGE:Control.Property% = \"TextAlignment\"\r\nSPEED AXIS(0) = 10\r\nGotoPage(\"Page\")";
        }

        #region Events
        private void OnSettingsDefault_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            string propName = e.PropertyName;
            // The preview is updated before the descriptors are notified.
            settings.ApplyDirectEditorSettingChange(propName, __Editor);
            foreach (EditorColorDescriptor desc in _colors)
            {
                desc.OnSettingsDefault_PropertyChanged(propName);
            }

            // The font family and size are kept paired. Clearing the family clears the size, and
            // picking a family with no size sets the default fixed-pitch size. Each write raises
            // another PropertyChanged under the size's name, so this block does not run again.
            if(e.PropertyName == "DirectTextEditor_FontFamilyName")
            {
                if (settings.DirectTextEditor_FontFamilyName == null && settings.DirectTextEditor_FontSize != null)
                    settings.DirectTextEditor_FontSize = null;
                if (settings.DirectTextEditor_FontFamilyName != null && settings.DirectTextEditor_FontSize == null)
                    settings.DirectTextEditor_FontSize = FontSizeOrDefaultConverter.DefaultFixedPitchFontSize;
            }
        }

        private void OnUseDefault_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the family makes the handler above clear the size as well.
            Properties.Settings.Default.DirectTextEditor_FontFamilyName = null;
        }
        #endregion

        #region CoreUI methods
        /// <summary>
        /// These are empty because edits go straight into Properties.Settings.Default as they
        /// happen.
        /// </summary>
        public override void SaveValues() { }

        public override void ReloadValues() { }

        public override void ResetValues() { }

        public override void OnSettingsClosed()
        {
            // Unsubscribing stops the shared settings object from calling into this page after the
            // dialog closes.
            Properties.Settings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;
        }
        #endregion

        #region Find & Replace
        public override IEnumerable<Jalvador.SharedLibrary.SearchResult> Search(Jalvador.SharedLibrary.IFindReplaceTextParams p)
        {
            // Null parameters are searched as an empty string.
            string searchText = p?.SearchString ?? string.Empty;
            // need to process manual entries also
            var custom = from col in Colors.Where(col => IsControlTextContainingSearchText(col.DisplayName, searchText))
                         group col by GetFoundMatchFullName(col.DisplayName) into gr
                         from result in
                             gr.Count() >= 1 ? gr.Select((col, i) => new SearchResult() { FoundedMatch = gr.Key, Location = GetType().FullName, FoundMatchIndex = i })
                                            : Enumerable.Repeat(new SearchResult() { FoundedMatch = gr.Key, Location = GetType().FullName }, 1)
                         select result;
            // Colour display names that contain the search text are grouped by their full match
            // name. Within each group the results are numbered from 0, so two colours with the
            // same name yield indices 0 and 1. These results follow those from the base search.
            return base.Search(p).Concat(custom);
        }
        #endregion
    }
}
