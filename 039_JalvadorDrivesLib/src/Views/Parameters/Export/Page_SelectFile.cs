/*
 * Lets the user choose the export file and enforces the conditions for leaving the page. On
 * activation, a blank file name is replaced with a generated name in the application documents
 * folder. The save dialog can also set it. Whether Next is enabled depends on two text boxes when
 * basic program settings are shown, so text edits and matching context property changes re-raise
 * CanMoveToNextPage. Leaving with an empty description asks the user to confirm first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Pelrorix.Windows.Controls;

namespace Jalvador.DrivesLib.Views.Parameters.Export
{
    public partial class Page_SelectFile : ExportParametersPageBase
    {
        private ExportParameters _exportParameters = default;

        public override bool CanMoveToNextPage
        {
            get
            {
                if (Context.ShowBasicProgramSettings)
                {
                    // When basic program settings are shown, only the two text boxes' validity
                    // decides, and base.CanMoveToNextPage is not consulted.
                    return __tbVR.IsValidValue(__tbVR.Text) && __tbErrorChannel.IsValidValue(__tbErrorChannel.Text);

                }
                return base.CanMoveToNextPage;
            }
            set
            {
                base.CanMoveToNextPage = value;
            }
        }

        public Page_SelectFile(WizardDialog parent) : base(Localizable.StrSelectFile, Localizable.StrSelectFile, parent, false)
        {
            InitializeComponent();

            // The context is read from DataContext once, so the view must already have its
            // DataContext when this constructor runs.
            _exportParameters = DataContext as ExportParameters;
            _exportParameters.PropertyChanged += ExportParameters_PropertyChanged;
            __tbVR.TextChanged += TextBox_TextChanged;
            __tbErrorChannel.TextChanged += TextBox_TextChanged;
        }


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Editing either text box changes validity, so Next must be re-queried.
            NotifyPropertyChanged(nameof(CanMoveToNextPage));
        }

        private void ExportParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these properties affect CanMoveToNextPage. Other changes are ignored.
            if (e.PropertyName == nameof(ExportParameters.VREtherCATStateAddress) ||
                e.PropertyName == nameof(ExportParameters.ErrorPrintChannel) || 
                e.PropertyName == nameof(ExportParameters.ShowBasicProgramSettings))
            {
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
            }
        }

        protected override bool RecognizeState(IFunctionState state) => state is State_SelectFile;


        /// <summary>
        /// Set a default file name in the documents folder when entering this page without one
        /// </summary>
        public override void OnActivatePage()
        {

            if (string.IsNullOrWhiteSpace(Context.FileName))
                Context.FileName = Path.Combine(AppFolders.s_AppDocumentsFolder, GenerateFileName(Context.DefaultFileExtension));

            base.OnActivatePage();
        }

        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            GetFileName();
        }


        private void GetFileName()
        {
            try
            {
                // Each extension becomes a label and pattern pair. For example, {"xml","csv"}
                // yields "*.xml|*.xml|*.csv|*.csv".
                string filter = string.Join("|", Context.FileExtension.Select(item => String.Format("*.{0}|*.{0}", item)));
                string defaultFileName = GenerateFileName(Context.DefaultFileExtension);
                FileSaveDialog fsdExport = new FileSaveDialog(AppFolders.s_AppDocumentsFolder)
                {
                    Title = Localizable.StrSelectFile,
                    Filter = filter,
                    FilterIndex = 0,
                    FileName = defaultFileName,
                    DefaultExt = String.Format("*.{0}|*.{0}", Context.DefaultFileExtension)
                };
                // Cancelling the dialog leaves Context.FileName unchanged.
                if (fsdExport.ShowDialog(Wizard) != true)
                    return;

                Context.FileName = fsdExport.FileName;
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
            }
            catch (Exception e)
            {
                // Dialog failures are logged rather than rethrown, so the page stays open.
                Logger.LogMessage(LogMessageType.Fatal, e.Message, e);
            }
        }

        /// <summary>
        /// Generate filename
        /// </summary>
        /// <param name="extension">File extension</param>
        /// <returns>Generated file name</returns>
        private string GenerateFileName(string extension)
        {
            // Characters invalid in file names are replaced by '_'. For example, a module title
            // "Drive:A" becomes "Drive_A".
            char[] charArray = Context.ModuleExport.Title.ToCharArray();
            char[] invalidChars = Path.GetInvalidFileNameChars();

            for (int i = 0; i < charArray.Length; i++)
            {
                if (invalidChars.Contains(charArray[i]))
                    charArray[i] = '_';
            }

            // Appends a timestamp to the minute, so two names generated within the same minute are
            // identical.
            return $"{new string(charArray)}_{DateTime.Now.ToString("yyyy_MM_dd_HH_mm")}.{extension}";
        }

        /// <summary>
        /// Next page button handler
        /// </summary>
        /// <returns>True if successfully moved to the next page</returns>
        public override bool OnNextPage()
        {
            if (string.IsNullOrWhiteSpace(Context.ExportDescription))
            {
                TaskDialogResult checkResult = MPMessageBox.Show(MPMessageBox.Outlook.Warning, Wizard, Localizable.StrEmptyDescription,
                    Localizable.StrEmptyDescriptionDesc, new string[] {
                        Localizable.StrYesIWillEnter,
                        Jalvador.SharedLibrary.Properties.Localizable.StrContinue },
                    TaskDialogResult.No, true);
                // A No result refocuses the description box and keeps the wizard on this page. Any
                // other result proceeds to the base navigation.
                if (checkResult == TaskDialogResult.No)
                {
                    __tbDescription.Focus();
                    return false;
                }
            }

            return base.OnNextPage();
        }
    }
}
