/*
 * Wizard page where the user picks a raw EtherCAT diagnostics XML file. Next is enabled only while
 * the wizard's PathRawXmlReport names an existing file, and this is re-checked whenever the wizard
 * reports that property changed. The browse button writes the chosen path back to the wizard.
 * Moving on loads the file's text into XmlRawReport for the pages that follow.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT {
    /// <summary>
    /// Interaction logic for EtherCATDiagnosticInfoWizard_SelectFilePage.xaml
    /// </summary>
    public partial class EtherCATDiagnosticInfoWizard_SelectFilePage : WizardPageBaseWithHelp {
        EtherCATDiagnosticInfoWizard _wizard;

        public override string HelpKeyword => "MotionPerfect/EtherCAT_Diagnostics";

        internal EtherCATDiagnosticInfoWizard_SelectFilePage(EtherCATDiagnosticInfoWizard wizard)
            : base(Properties.Localizable.StrSelectFile, Properties.Localizable.StrSelectRawFile, Properties.Localizable.StrSelectRawEtherCATDiagnosticsXMLFileToExamine, wizard.Dialog) {
            
            _wizard = wizard;

            // Sets the initial Next state from whatever path the wizard already holds, since no
            // change event will arrive for that value.
            UpdateCanMoveToNextPage();

            InitializeComponent();

            wizard.PropertyChanged += OnWizard_PropertyChanged;
        }

        private void OnWizard_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(e.PropertyName == nameof(EtherCATDiagnosticInfoWizard.PathRawXmlReport)) {
                UpdateCanMoveToNextPage();
            }
        }

        private void UpdateCanMoveToNextPage() {
            CanMoveToNextPage = !string.IsNullOrEmpty(_wizard.PathRawXmlReport) && System.IO.File.Exists(_wizard.PathRawXmlReport);
        }

        public override bool OnNextPage() {
            // Checked again because the file can be removed after the Next state was computed; if
            // it is gone, XmlRawReport is left as it was.
            if(System.IO.File.Exists(_wizard.PathRawXmlReport))
                _wizard.XmlRawReport = System.IO.File.ReadAllText(_wizard.PathRawXmlReport);
            return base.OnNextPage();
        }

        private void OnBrowse_Click(object sender, RoutedEventArgs e) {
            var dialog = new FileOpenDialog("RawXmlReports");
            // The filter pairs a description with *.XML and then appends the shared all-files
            // filter entry; the dialog opens at the current path.
            dialog.Filter = Properties.Localizable.StrRawDiagnosticsReportXMLFiles + "|*.XML|" + SharedLibrary.Properties.Localizable.FilterAllFiles;
            dialog.DefaultExt = "XML";
            dialog.FileName = _wizard.PathRawXmlReport;

            if(dialog.ShowDialog() == true) {
                _wizard.PathRawXmlReport = dialog.FileName;
            }
        }
    }
}
