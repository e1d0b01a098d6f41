/*
 * Asks the user, through a modal task dialog, how spy lists should be handled during conversion,
 * and reports that choice together with the dialog's final size and position. PromptForConvert
 * builds the dialog and hosts an instance of this content in it. Once Show returns, it reads the
 * Option that a button handler stored. The size and position come back as out values matching the
 * parameters that SelectConvertOptions takes.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using System.Windows;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for ConvertSpyListContent.xaml
    /// </summary>
    public partial class ConvertSpyListContent
    {
        public enum SpyListOption
        {
            Continue,
            Copy,
            CopyAndDelete,
            /// <summary>The dialog was closed without converting (this build's own member).</summary>
            Cancel
        }
        
        /// <summary>
        /// Each button handler sets this window's DialogResult and closes it, so the code after
        /// dialog.Show can read the outcome.
        /// </summary>
        readonly TaskDialogWindow _parentWindow;

        public SpyListOption Option { get; private set; }

        private ConvertSpyListContent(TaskDialogWindow parentWindow)
        {
            // Continue is the starting value, so a dialog closed without pressing any of the three
            // buttons still reads as Continue.
            Option = SpyListOption.Continue;

            _parentWindow = parentWindow;
            InitializeComponent();

            __buttonContinue.Click += (a, b) =>
            {
                Option = SpyListOption.Continue;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonCopy.Click += (a, b) =>
            {
                Option = SpyListOption.Copy;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };

            __buttonCopyAndDelete.Click += (a, b) =>
            {
                Option = SpyListOption.CopyAndDelete;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }

        /// <summary>
        /// When the prompt setting is off, no dialog is shown, Continue is returned, and every out
        /// value stays 0.
        /// </summary>
        public static SpyListOption PromptForConvert(IMainWindow mw, out int width, out int height, out int left, out int top)
        {
            width = height = left = top = 0;

            // Reload picks up the stored value before it is checked, so a change saved elsewhere
            // is seen here.
            Settings.Default.Reload();
            if (!Settings.Default.bPromptConvertSpyList)
                return SpyListOption.Continue;

            var dialog = new TaskDialog();
            
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Hide);

            dialog.Header = Localizable.StrConvertSpyListDetails;
            dialog.TaskDialogWindow.Owner = dialog.ParentWindow = mw.Window;
            dialog.TaskDialogButton = TaskDialogButton.Close;

            var content = new ConvertSpyListContent(dialog.TaskDialogWindow);
            dialog.Content = content;

            dialog.Show();

            // The setting is read again after the dialog closes. If it was turned off while the
            // dialog was open, it is saved and propagated so that later calls skip the prompt.
            if (!Settings.Default.bPromptConvertSpyList)
            {
                Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Settings>();
            }

            // The casts truncate: an ActualWidth of 412.7 becomes 412.
            width = (int)content.ActualWidth;
            height = (int)content.ActualHeight;
            left = (int)dialog.TaskDialogWindow.Left;
            top = (int)dialog.TaskDialogWindow.Top;

            // Any DialogResult other than true, for example closing through the Close button,
            // yields Continue.
            if (dialog.TaskDialogWindow.DialogResult != true || content.Option == SpyListOption.Continue)
                return SpyListOption.Continue;

            return content.Option;
        }

    }
}
