/*
 * Final page of the EtherCAT diagnostic wizard: it shows the wizard's XML report and lets the user
 * copy, save, print or preview it. On activation, the report string held by the wizard is parsed
 * and handed to the page's "xml_data" provider resource. Copy, save and print all render the
 * report through the wizard's conversion methods. The page is its own IPrintContentCreator, so the
 * shared print extensions call back into it for the flow document, margins, orientation and
 * paginator. Each user action runs inside the main window's RunTryCatchBlock with its own failure
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Interaction logic for EtherCATDiagnosticInfoWizard_ReportPage.xaml
	/// </summary>
	public partial class EtherCATDiagnosticInfoWizard_ReportPage : WizardPageBaseWithHelp, IPrintContentCreator
	{
        /// <summary>
        /// Source of the report in every form this page uses (XML, HTML, plain text and flow
        /// document); set once in the constructor.
        /// </summary>
        private EtherCATDiagnosticInfoWizard _wizard;

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Diagnostics"; }
        }
        
        internal EtherCATDiagnosticInfoWizard_ReportPage(EtherCATDiagnosticInfoWizard wizard)
            : base(wizard.Dialog)
        {
            _wizard = wizard;
            
            InitializeComponent();

            PageName = Localizable.StrReport;
            Title = Localizable.StrEtherCATDiagnosticInfoReport;
            // The wizard's finish button is relabelled as sending the report by email.
            FinishButtonText = Localizable.StrSendAsEmail;
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            
            // The as-cast leaves provider null if the resource is not an XmlDataProvider, and then
            // no data is bound. A malformed report string makes LoadXml throw from here.
            var provider = this.FindResource("xml_data") as XmlDataProvider;
            if (provider != null)
            {
                var dataXml = new XmlDocument();
                dataXml.LoadXml(_wizard.XmlReport);
                provider.Document = dataXml;
            }
        }

        /// <summary>
        /// Puts the same report on the clipboard in several formats (RTF, HTML and plain text), so
        /// the paste target can take the richest one it understands.
        /// </summary>
        private void OnCopy_Click(object sender, RoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                // introduce both html and text...

                var fd = this.CreateFlowDocumentToPrint(false);
                // The range covers the whole document, so the RTF holds the full report.
                var range = new TextRange(fd.ContentStart, fd.ContentEnd);
                
                var dataObject = new DataObject();

                // let's put the same RTF on the clipboard...
                if (range.CanSave(System.Windows.DataFormats.Rtf))
                {
                    using (var stream = new MemoryStream())
                    {
                        range.Save(stream, System.Windows.DataFormats.Rtf);
                        // Save leaves the stream positioned at its end; without rewinding it,
                        // ReadToEnd would return an empty string.
                        stream.Position = 0;
                        string data;
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            data = reader.ReadToEnd();
                        }

                        dataObject.SetText(data, TextDataFormat.Rtf);
                    }
                }
                
                // and it's own sub-class would be html
                string htmlFragment = ClipboardHelper.PrepareHtmlForClipboard(_wizard.ConvertReportToHTML());  
                dataObject.SetText(htmlFragment, TextDataFormat.Html);
                
                // and text...
                string plainText = _wizard.ConvertReportToText();
                dataObject.SetText(plainText, TextDataFormat.Text);
                // Plain text is stored under both Text and UnicodeText, so readers of either
                // format get the same content.
                dataObject.SetText(plainText, TextDataFormat.UnicodeText);

                // Send to Clipboard
                if (ClipboardHelper.SafeSetDataObject(dataObject, true) == OperationResult.Success) 
                {
                    // Success is logged only when the helper reports Success; the catch block
                    // reports any exception instead.
                    Logger.LogMessage(LogMessageType.Normal, Localizable.StrSuccessfullyCopiedDiagnosticsDataToClipboard);
                }
            }, Localizable.StrFailedToCopyDiagnosticsDataToClipboard);
        }

        private void OnSave_Click(object sender, RoutedEventArgs e)
        {
            var mw = MPSingletons.MainWindow;
            mw.RunTryCatchBlock(() =>
            {
                // The file type chosen in the dialog decides which writer is used below.
                var dlg = new FileSaveDialog("pdf");
                dlg.DefaultExt = "pdf";
                dlg.Filter = SharedLibrary.Properties.Localizable.StrPDFFiles + "|*.pdf|" + SharedLibrary.Properties.Localizable.StrXPSFiles + "|*.xps";


                bool? result = dlg.ShowDialog(this);

                if (result != true)
                {
                    return;
                }

                string filename = dlg.FileName;

                // The comparison is ordinal and case-sensitive, so only a lowercase ".xps" goes to
                // the XPS writer; any other extension goes to the PDF writer.
                if (String.Equals(Path.GetExtension(filename), ".xps"))
                {
                    this.PrintToXPSFileDirect<EtherCATDiagnosticInfoWizard_ReportPage>(filename);
                }
                else // assume .pdf only for other alternative...
                {
                    this.PrintToPDFFileDirect<EtherCATDiagnosticInfoWizard_ReportPage>(filename, null);
                }
                
                var msg = String.Format(Localizable.StrSuccessfullySavedDiagnosticsDataTo_0_File, filename);
                Logger.LogMessage(LogMessageType.Normal, msg);

                // Button1 is the first label in the array (Open File), and Button2 (Close) is
                // passed as the default button. Choosing Open File starts the saved file with its
                // associated application.
                if (Pelrorix.Windows.Controls.TaskDialogResult.Button1 == MPMessageBox.Show(MPMessageBox.Outlook.Ethernet, mw.Window,
                        Localizable.StrDiagnosticsDataSavedSuccessfully,
                        msg,
                        new[] { Localizable.StrOpenFile, SharedLibrary.Properties.Localizable.StrClose },
                        Pelrorix.Windows.Controls.TaskDialogResult.Button2,
                        true))
                {
                    // Open clicked!
                    Process.Start(filename);
                }
            }, Localizable.StrFailedToSaveDiagnosticsData);
        }

        /// <summary>
        /// The print, preview and page-setup commands all delegate to PrintExtensions, which use
        /// this page's IPrintContentCreator members.
        /// </summary>
        private void CmdPrint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                PrintExtensions.PrintDialog(this);
                Logger.LogMessage(LogMessageType.Verbose, Localizable.StrSuccessfullyQueuedDiagnosticsDataForPrinting);
            }, Localizable.StrErrorPrintingEtherCATDiagnosticsInfo);
        }

        private void CmdPrintPreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                PrintExtensions.PrintPreviewDialog(this);
            }, Localizable.StrErrorDisplayingPrintPreviewOfEtherCATDiagnosticsInfo);
        }

        private void CmdPrintPageSetup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
            {
                PrintExtensions.PageSetupDialog(this);
            }, Localizable.StrErrorSettingUpPageForPrintingEtherCATDiagnosticsInfo);
        }

        public Thickness? DefaultMargins
        {
            get
            {
                // Thickness order is left, top, right, bottom in WPF units of 1/96 inch. This
                // gives a 1 inch left margin and 0.75 inch on the other three sides.
                return new Thickness(96, 72, 72, 72);
            }
        }

        public PageOrientation? DefaultOrientation
        {
            get { return PageOrientation.Portrait; }
        }

        public FlowDocument CreateFlowDocumentToPrint(bool printSelection)
        {
            // printSelection is ignored and the whole report is always returned, which matches
            // SupportPrintSelection being false.
            return _wizard.ConvertReportToFlowDocument();
        }

        public virtual bool SupportPrintSelection
        {
            get { return false; }
        }

        public System.Windows.Documents.DocumentPaginator CreateDocumentPaginator(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges)
        {
            // Wraps the supplied paginator with the shared report wrapper, passing this page's
            // FontFamily along with the size, margins and ranges.
            return new SharedLibrary.MotionPerfectReportDocumentPaginatorWrapper(paginator, pageSize, margins, FontFamily, pageRanges);
        }
 	}
}
