/*
 * Language options page. Its tree title always contains the word "Language", and it falls back to
 * "en-GB" when no language is selected or no culture is stored. Picking a language marks the page
 * as needing a restart, and a button opens the keyboard assist options dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_Language.xaml
    /// </summary>
    public partial class PageSettings_Language : PageSettingsBase
    {
        #region Constructors ----------------------------------------
        public override string HelpKeyword { get { return "MotionPerfect/Options_Language"; } }
        public PageSettings_Language()
        {
            // If the localized title is "Langue", TreePath becomes "Langue (Language)". A title
            // equal to "language" in any letter case is used unchanged.
            TreePath = LocalResources.StringTable.TitleLanguage.Equals("Language", StringComparison.CurrentCultureIgnoreCase) ? LocalResources.StringTable.TitleLanguage : LocalResources.StringTable.TitleLanguage + " (Language)";

            InitializeComponent();

            // Runs after InitializeComponent because it reads __languages, which does not exist
            // before then.
            ResetIfUnknown();
        }

        public override void ReloadValues()
        {
            ResetIfUnknown();
            // Reloading discards a pending language change, so no restart is requested.
            NeedsRestart = false;
        }

        public override void ResetValues()
        {
            NeedsRestart = false;
        }

        void ResetIfUnknown()
        {
            if (__languages.SelectedItem == null
                || string.IsNullOrWhiteSpace(Jalvador.MotionPerfect.Properties.Settings.Default.SelectedCulture))
            {
                // Applied when the list has no selection, or when the stored culture is null,
                // empty or blank.
                Jalvador.MotionPerfect.Properties.Settings.Default.SelectedCulture = "en-GB";
            }
        }

        #endregion

        void OnLanguageSelected(object sender, RoutedEventArgs e)
        {
            // Only sets the flag; the chosen culture takes effect after the application restarts.
            NeedsRestart = true;
        }

        private void OnKeyboardAssistOptions(object sender, RoutedEventArgs e)
        {
            Window dialog = new KeyboardAssistOptions()
            {
                Owner = Window.GetWindow(this),
            };

            dialog.ShowDialog();
        }
    }
}
