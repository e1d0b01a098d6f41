/*
 * Wizard page for the initialize state, where the user chooses the firmware binary. On activation
 * it opens a file dialog at once if no file name is stored yet, and the Browse button opens it
 * again. A reset clears the stored name. The chosen path goes into the context's FileName, and
 * then the prompt and the Next button state are refreshed. The dialog filter comes from the
 * context when the context provides one. Otherwise it is a localized filter followed by the bin
 * extension.
 */
using System;
using System.Windows;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    /// <summary>
    /// Interaction logic for Page_SelectFile.xaml
    /// </summary>
    public partial class Page_SelectFile : FirmwareUpgradePageBase
    {
        #region Member Fields
        /// <summary>
        /// The only file type extension that is is going to be supported
        /// </summary>
        private const string _extBin = "bin";
       #endregion Member Fields

        #region Method -> Construction
        public Page_SelectFile(WizardDialog parent)
            : base(Localizable.StrSelectFile, Localizable.StrSelectFileToUpdate, parent, false)
        {
            InitializeComponent();
        }
        #endregion Method -> Construction

        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Initialize) ? true : false;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // The dialog opens only when FileName is empty, so returning to this page keeps an
            // earlier choice instead of asking again.
            if (string.IsNullOrEmpty(Context.FileName))
            {
                GetFileName();
            }
        }

        public override void OnResetPage()
        {
            base.OnResetPage();

            // Clearing the name makes the next activation open the dialog again.
            Context.FileName = string.Empty;
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            GetFileName();
        }

        private void GetFileName()
        {
            try
            {
                string strFilter = string.Empty;

                if (!string.IsNullOrEmpty(Context.FileNameFilter))
                {
                    strFilter = Context.FileNameFilter;
                }
                else
                {
                    // The extension is appended directly to the localized text, with no separator
                    // added here.
                    strFilter = Localizable.StrDeviceFirwmareFilesFilter + _extBin;
                }

                FileOpenDialog dlg = new FileOpenDialog(_extBin);
                dlg.Title = Localizable.StrSelectFile;
                dlg.Filter = strFilter;
                dlg.FilterIndex = 0;
                dlg.DefaultExt = _extBin;

                // A cancelled dialog gives false or null, and either result leaves FileName
                // unchanged.
                if (!(dlg.ShowDialog(this.Wizard).GetValueOrDefault()))
                {
                    return;
                }

                this.Context.FileName = dlg.FileName;

                // CanMoveToNextPage is read after FileName is set, so the prompt reflects the file
                // just chosen.
                if (this.CanMoveToNextPage)
                {
                    this.PromptText = WizardPageBase.DefaultPromptText;
                }
                else
                {
                    this.PromptText = string.Empty;
                }

                // The notification makes bindings on the Next button read the new state.
                NotifyPropertyChanged("CanMoveToNextPage");
            }
            catch (Exception exc)
            {
                // Any exception from the dialog or the context is logged and not rethrown, so the
                // page stays usable.
                Logger.LogMessage(SharedLibrary.LogMessageType.Error, exc.Message, exc, LogMessageSystemInfo.None);
            }
        }
    }
}
