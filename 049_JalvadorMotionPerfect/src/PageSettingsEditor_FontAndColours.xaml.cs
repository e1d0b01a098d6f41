using System.ComponentModel;
using System.Windows;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The options page of the program editor's fonts and colours (ApplicationSettingsWindow adds
    /// it after the editor's general page): the editor font, and the colours of the editor colour
    /// scheme, edited on a copy (EditorColorSchemeCustomization) and shown in a preview editor.
    /// </summary>
    public partial class PageSettingsEditor_FontAndColours : PageSettingsBase
    {
        public override string HelpKeyword
        { get { return "MotionPerfect/Options_Program_Editor_Fonts_and_Colours"; } }

        public PageSettingsEditor_FontAndColours()
        {
            TreePath = StringTable.TitleProgramEditorFontsAndColors;
            CustomizedColors = new EditorColorSchemeCustomization(EditorColorScheme.Instance);
            InitializeComponent();
            DataContext = this;
            __fontsComboBox.ItemsSource = EnumSystemFonts.FixedPitchFonts;
            __Editor.LoadDemoCode(ProgramType_t.basic, () => CustomizedColors);
            SharedLib_SettingsProxy.Default.PropertyChanged += OnSettingsDefault_PropertyChanged;
        }

        /// <summary>
        /// The colours being edited: the scheme changes only when they are saved.
        /// </summary>
        public EditorColorSchemeCustomization CustomizedColors
        {
            get;
            private set;
        }

        /// <summary>
        /// The edited colours go into the scheme, which is written to its files; the editors hear of
        /// it after the font settings are saved too.
        /// </summary>
        public override void SaveValues()
        {
            CustomizedColors.ApplyChanges();
            EditorColorScheme.Instance.SaveScheme();
            SharedLib_SettingsProxy.Default.EditorSettings_Save();
            EditorColorScheme.Instance.RaiseSchemeChanged(this);
        }

        /// <summary>
        /// The scheme is read again from its saved files and the edited colours from the scheme.
        /// </summary>
        public override void ReloadValues()
        {
            EditorColorScheme.Instance.ReloadScheme();
            CustomizedColors.Reload();
            SharedLib_SettingsProxy.Default.EditorSettings_Reload();
        }

        /// <summary>
        /// The scheme goes back to the skin's defaults (its saved files are deleted) and the font to
        /// the default one.
        /// </summary>
        public override void ResetValues()
        {
            EditorColorScheme.Instance.LoadDefaults();
            CustomizedColors.Reload();
            SharedLib_SettingsProxy.Default.EditorSettings_Reset();
        }

        public override void OnSettingsClosed()
        {
            SharedLib_SettingsProxy.Default.PropertyChanged -= OnSettingsDefault_PropertyChanged;
            __Editor.UnloadContent();
            __Editor.Dispose();
        }

        /// <summary>
        /// Keeps the font size with the font family: no family (the default font) has no size, and a
        /// family chosen without a size gets the default fixed-pitch size.
        /// </summary>
        private void OnSettingsDefault_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SharedLib_SettingsProxy settings = SharedLib_SettingsProxy.Default;
            if (e.PropertyName == nameof(settings.FontFamilyName))
            {
                if (settings.FontFamilyName == null && settings.FontSize.HasValue)
                    settings.FontSize = null;
                if (settings.FontFamilyName != null && !settings.FontSize.HasValue)
                    settings.FontSize = FontSizeOrDefaultConverter.DefaultFixedPitchFontSize;
            }
        }

        private void OnUseDefault_Click(object sender, RoutedEventArgs e)
        {
            SharedLib_SettingsProxy.Default.FontFamilyName = null;
        }
    }
}
