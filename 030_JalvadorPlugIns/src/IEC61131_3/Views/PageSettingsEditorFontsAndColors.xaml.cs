/*
 * Settings page for IEC editor fonts and colours. The constructor builds a list of colour
 * descriptors, each tying a display label to a named EditorSettings entry and an editor group, and
 * makes the page its own data context. Save, reload and reset move values between the descriptors
 * and the two settings stores. A PropertyChanged handler, added in the constructor and removed in
 * OnSettingsClosed, keeps the font size in step with the chosen font family. Search matches
 * descriptor labels and appends those hits to the base page results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for PageSettingsEditorFontsAndColors.xaml
    /// </summary>
    public partial class PageSettingsEditorFontsAndColors : PageSettingsBase
    {

        /// <summary>
        /// Returns Help keyword for this page, should return empty string if page has no help topic.
        /// </summary>
        override public string HelpKeyword
        {
            get { return @"MotionPerfect/Options_IEC61131_3_Editing_Fonts_and_Colours"; }
        }

        /// <summary>
        /// The list is filled before ReloadValues, which walks every descriptor and loads it from
        /// the settings.
        /// </summary>
        public PageSettingsEditorFontsAndColors()
        {
            TreePath = Localizable.TreePathIECSettingsFontsAndColors;
            ColorDescriptors = new List<IECColorDescriptor>();
            // Entries whose last argument is empty carry no editor group, while the others are
            // tagged FBD, LD, SFC or ST. Labels repeat across groups; Background, for example,
            // appears for FBD, LD, SFC and ST, while the setting names stay distinct.
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Default, "Color_Normal", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Comments, "Color_Comments", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_TRUEstate, "Color_TrueState", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_FALSEstate, "Color_FalseState", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Keywords, "Color_Keywords", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Constants, "Color_Constants", ""));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Background, "Color_FBD_Background", "FBD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_ArcColorForTypeError, "Color_FBD_ArcTypeError", "FBD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Default, "Color_LD_Default", "LD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Background, "Color_LD_Background", "LD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Selection, "Color_LD_Selection", "LD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Gridlines, "Color_LD_GridLines", "LD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_LeftMargin, "Color_LD_LeftMargin", "LD"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Default, "Color_SFC_Default", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Background, "Color_SFC_Background", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Selection, "Color_SFC_Selection", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Gridlines, "Color_SFC_GridLines", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_State, "Color_SFC_Step", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Transition, "Color_SFC_Trans", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_LockedStateTransition, "Color_SFC_Locked", "SFC"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Text, "Color_ST_Default", "ST"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Margin, "Color_ST_Margin", "ST"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Background, "Color_ST_Background", "ST"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_Selection, "Color_ST_Selection", "ST"));
            ColorDescriptors.Add(new IECColorDescriptor(EditorSettings.Default, Localizable.Setting_SelectionBackground, "Color_ST_SelectionBackground", "ST"));

            InitializeComponent();
            ReloadValues();

            // The page is its own DataContext, so XAML bindings resolve against its properties
            // such as ColorDescriptors.
            this.DataContext = this;

            // Favor fonts available in this computer by filtering with a fixed size font list
            __fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;

            // EditorSettings.Default is static, so the subscription would keep this page
            // referenced; OnSettingsClosed removes it.
            EditorSettings.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;
        }

        /// <summary>
        /// Keeps the pair consistent: clearing the family also clears the size, and picking a
        /// family while the size is empty sets the default fixed pitch size. Setting FontSize
        /// raises PropertyChanged again, but under a different name, so this does not loop.
        /// </summary>
        void OnSettingsDefault_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EditorSettings settings = EditorSettings.Default;

            if (e.PropertyName == "FontFamilyName")
            {
                if (settings.FontFamilyName == null && settings.FontSize.HasValue)
                {
                    settings.FontSize = null;
                }

                if (settings.FontFamilyName != null && !settings.FontSize.HasValue)
                {
                    settings.FontSize = FontSizeOrDefaultConverter.DefaultFixedPitchFontSize;
                }
            }
        }

        /// <summary>
        /// Descriptors first write their values into the settings, then both stores are saved, and
        /// only then is ApplyEditorSettings called so that it works from the saved values.
        /// </summary>
        public override void SaveValues()
        {
            foreach (IECColorDescriptor col in ColorDescriptors)
            {
                col.Apply();
            }

            EditorSettings.Default.Save();
        Settings.Default.Save();

            IECEditorSettings.ApplyEditorSettings();
        }

        public override void ReloadValues()
        {
            // The stores are reloaded before the descriptors, so each descriptor reads back the
            // persisted value and unsaved edits are discarded.
            EditorSettings.Default.Reload();
            Settings.Default.Reload();
            foreach (IECColorDescriptor col in ColorDescriptors)
            {
                col.Reload();
            }
        }

        public override void ResetValues()
        {
            // The stores go back to their defaults first; each descriptor then reloads to pick up
            // those defaults.
            EditorSettings.Default.Reset();
            Settings.Default.Reset();
            foreach (IECColorDescriptor col in ColorDescriptors)
            {
                col.Reload();
            }
        }

        /// <summary>
        /// Allows the page to clean up after itself after the settings dialog is closed.
        /// </summary>
        public override void OnSettingsClosed()
        {
            EditorSettings.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;
        }

        /// <summary>
        /// Searches for the given parameter text in the page and returns the results.
        /// </summary>
        /// <param name="p"> Defines the parameter to search for. </param>
        public override IEnumerable<SearchResult> Search(IFindReplaceTextParams p)
        {
            // A null params object is treated as an empty search string.
            string searchText = p?.SearchString ?? string.Empty;
           
            // Matching labels are grouped by GetFoundMatchFullName, and each member gets its index
            // within its group. If the four Background entries share a key, they give one
            // FoundedMatch with indices 0 to 3, each located at this page's full type name.
            var resultsColumns = (from col in ColorDescriptors
                                  where IsControlTextContainingSearchText(col.DisplayName, searchText)
                                  group col by GetFoundMatchFullName(col.DisplayName)
                                  into gr
                                  from col in gr.Count() >= 1 ? gr.Select((col, i) => new SearchResult {FoundedMatch = gr.Key, Location = GetType().FullName, FoundMatchIndex = i}) : Enumerable.Repeat(new SearchResult {FoundedMatch = gr.Key, Location = GetType().FullName}, 1)
                                  select col).AsEnumerable();

            // Base page results come first, followed by the colour label hits.
            return base.Search(p).Concat(resultsColumns);
        }

        /// <summary>
        /// Set once in the constructor; the private setter stops outside code from replacing the
        /// list.
        /// </summary>
        public List<IECColorDescriptor> ColorDescriptors { get; private set; }

        private void OnUseDefault_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the family makes the PropertyChanged handler clear the font size as well,
            // leaving both unset.
            EditorSettings.Default.FontFamilyName = null;
        }
    }
}
