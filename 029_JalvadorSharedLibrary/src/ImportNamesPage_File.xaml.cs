/*
 * Loads the CSV file chosen for import into the import wizard's shared context, as one parsed
 * string array per line. Activating the page with nothing loaded opens the open-file dialog
 * straight away. Whether the user can continue depends only on whether the context now holds data.
 * The selected path is exposed through a notifying property for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public partial class ImportNamesPage_File : WizardPageBase
    {
        private string _selectedFileName;

        public ImportNamesPage_File(WizardDialog dialog)
            : base(Jalvador.SharedLibrary.Properties.Localizable.TitlePageFile, Jalvador.SharedLibrary.Properties.Localizable.StrSelectImportFile, dialog)
        {
            InitializeComponent();
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            ImportNamesWizard.ImportNamesContext context = Wizard.DataContext as ImportNamesWizard.ImportNamesContext;
            // Next is allowed only once context.Data is set. Later pages index into that data.
            CanMoveToNextPage = context.Data != null;

            if (context.Data == null)
            {
                // Deferred with BeginInvoke, so the open dialog appears after activation completes
                // instead of during it.
                this.Dispatcher.BeginInvoke(new Action(() => __btnBrowse_Click(null, null)));
            }
        }

        public string FileName
        {
            get { return _selectedFileName; }
            // The setter only notifies when the value really changes, so picking the same file
            // again raises no change event.
            private set
            {
                if (_selectedFileName != value)
                {
                    _selectedFileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        private void __btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ImportNamesWizard.ImportNamesContext context = Wizard.DataContext as ImportNamesWizard.ImportNamesContext;
            FileOpenDialog dlg = new FileOpenDialog("csv");
            dlg.DefaultExt = "csv";
            dlg.Filter = Jalvador.SharedLibrary.Properties.Localizable.FilterTextCSVFiles;
            // The dialog opens on the last file picked from this page, not on anything stored in
            // the context.
            dlg.FileName = _selectedFileName;

            bool? ret = dlg.ShowDialog(Wizard);
            if (ret != true)
                return;
            
            FileName = dlg.FileName;

            try
            {
                // Cleared before reading, so a failed or cancelled read leaves Data null and Next
                // disabled, instead of keeping a previous file's rows.
                context.Data = null;
                CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    // Reads _selectedFileName, which the FileName assignment above has just set.
                    using (StreamReader sr = new StreamReader(_selectedFileName))
                    {
                        List<string[]> rows = new List<string[]>();
                        string line;
                        while ((line = sr.ReadLine()) != null)
                            rows.Add(CSVFile.ParseCSVLine(line, ','));
                        // Assigned only after the whole file has been read, so a partial read
                        // never becomes Data.
                        context.Data = rows.ToArray();
                    }
                }, new SimpleCommunicationsContext(), 100);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(Wizard, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
            }

            CanMoveToNextPage = context.Data != null;
        }
    }
}
