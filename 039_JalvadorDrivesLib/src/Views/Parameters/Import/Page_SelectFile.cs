using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
    /// <summary>
    /// File selection page for parameter import wizard.
    /// Allows user to select the file to import and displays the import information.
    /// </summary>
    public partial class Page_SelectFile : ImportParametersPageBase
    {
        private ImportParameters _importParameters = default;

        public Page_SelectFile(WizardDialog parent) : base(Localizable.StrSelectFile, Localizable.StrSelectFileToImport, parent, false)
        {
            InitializeComponent();
            
            // The page relies on the DataContext already being an ImportParameters here; if it is
            // not, the subscription below throws a null reference.
            _importParameters = DataContext as ImportParameters;
            _importParameters.PropertyChanged += ImportParameters_PropertyChanged;
        }

        /// <summary>
        /// Handles property changes in the import parameters to update the UI accordingly
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The property change event args</param>
        private void ImportParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImportParameters.ImportedModuleInfo))
            {
                // The change can be raised off the UI thread, so the tree update is marshalled to
                // the dispatcher rather than touching the control directly.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    __tvImportInfo.ItemsSource = _importParameters.ImportedModuleInfo;
                    if (_importParameters.ImportedModuleInfo != null)
                    {
                        // The container for the first item exists only once the generator has
                        // built it; if it has not, the lookup returns null and no item is
                        // selected.
                        TreeViewItem treeViewItem = __tvImportInfo.ItemContainerGenerator.ContainerFromItem(_importParameters.ImportedModuleInfo.FirstOrDefault()) as TreeViewItem;
                        if (treeViewItem != null)
                        {
                            treeViewItem.IsSelected = true; // Initial selection
                        }
                    }
                }));
            }
        }

        protected override bool RecognizeState(IFunctionState state) => state is State_SelectFile;

        public override void OnActivatePage()
        {
            base.OnActivatePage();

            // The file dialog opens automatically only when no file has been chosen yet, so
            // returning to this page keeps the earlier choice.
            if (string.IsNullOrEmpty(Context.FileName))
            {
                GetFileName();
            }
        }

        /// <summary>
        /// Event handler for when the browse button is clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">The routed event arguments</param>
        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            GetFileName();
        }

        /// <summary>
        /// Opens a file dialog to select the import file and updates the context with the selected file
        /// </summary>
        private void GetFileName()
        {
            try
            {
                FileOpenDialog fodImport = new FileOpenDialog(String.Empty)
                {
                    Title = Localizable.StrSelectFile,
                    Filter = String.Format("*.{0}|*.{0}", Context.FileExtension),
                    FilterIndex = 0,
                    DefaultExt = String.Format("*.{0}|*.{0}", Context.FileExtension)
                };

                // A cancelled or closed dialog leaves the current file name and the page state
                // untouched.
                if (fodImport.ShowDialog(Wizard) != true)
                    return;

                // Clearing first ensures a change notification fires even when the same file is
                // picked again, so dependent state such as the imported module info is refreshed.
                Context.FileName = string.Empty;
                Context.FileName = fodImport.FileName;
                NotifyPropertyChanged(nameof(CanMoveToNextPage));
            }
            catch (Exception e)
            {
                // Dialog failures are logged rather than rethrown, so the wizard stays open on the
                // current page.
                Logger.LogMessage(LogMessageType.Fatal, e.Message, e);
            }
        }
        
    }
}
