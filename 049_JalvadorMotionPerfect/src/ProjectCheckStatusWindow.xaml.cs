/*
 * Builds an XML project check report, shows it in a window and offers it for copying and printing.
 * PrepareReport turns a ProjectCheckItem into the report XML. The constructor stores that XML,
 * copies it into the window's XmlDataProvider resource for display, and handles the "do not
 * display in future" checkbox. Stylesheets embedded in this assembly turn the same stored XML into
 * HTML, plain text and a XAML FlowDocument. Those forms feed the clipboard copy and the print
 * members that PrintExtensions is given through this window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    using Jalvador.SharedLibrary.Themes;
    using Jalvador.Themes;
    using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

    public partial class ProjectCheckStatusWindow : TWindow, IPrintContentCreator, IHelp
    {
        /// <summary>
        /// Report element given to the constructor and never reassigned afterwards. It is the
        /// single source for the displayed data and for every stylesheet conversion, so all output
        /// forms describe the same report.
        /// </summary>
        private XElement _xmlReport;

        public string HelpKeyword => @"MotionPerfect/Project_Check";

        /// <summary>
        /// When alwaysDisplay is true, the checkbox is hidden and no Closed handler is attached, so
        /// closing the window never touches the stored setting.
        /// </summary>
        public ProjectCheckStatusWindow(XElement xmlReport, bool alwaysDisplay)
        {
            _xmlReport = xmlReport;

            InitializeComponent();

            if (alwaysDisplay)
            {
                __cbDoNotDisplayInFuture.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The checkbox holds the inverse of the setting: a setting of true (display the
                // window) shows the box unchecked.
                __cbDoNotDisplayInFuture.IsChecked = !Properties.Settings.Default.DisplayProjectCheckStatusWindow;
                Closed += (o, e) =>
                {
                    // Because checked means "do not display", a box value equal to the stored
                    // setting means the user changed it. For example, with the setting true and
                    // the box ticked, both are true, so false is written. Otherwise nothing is
                    // saved or propagated. A null IsChecked never equals the bool setting, so
                    // .Value below is only read when it holds a value.
                    if (__cbDoNotDisplayInFuture.IsChecked == Properties.Settings.Default.DisplayProjectCheckStatusWindow)
                    {
                        Properties.Settings.Default.DisplayProjectCheckStatusWindow = !__cbDoNotDisplayInFuture.IsChecked.Value;
                        Properties.Settings.Default.Save();
                        // Pushes the saved settings out through
                        // Solution.PropagateSettingsChangesCrossDomains after the local save.
                        Solution.PropagateSettingsChangesCrossDomains<Properties.Settings>();
                    }
                };
            }

            // FindResource throws when the key is missing. The as-cast only guards against a
            // resource of another type, in which case the report is simply not bound.
            var xmlSource = FindResource("xml_data") as System.Windows.Data.XmlDataProvider;

            if (xmlSource != null)
            {
                // XmlDataProvider takes a System.Xml.XmlDocument, not an XElement, so the report
                // is read through an XmlReader into a new XmlDocument.
                using (var reader = _xmlReport.CreateReader())
                {
                    var doc = new System.Xml.XmlDocument();
                    doc.Load(reader);
                    xmlSource.Document = doc;
                }
            }
        }

        /// <summary>
        /// Produces a project_check_report root holding a header and two sections. Each section
        /// holds sub_section elements whose entry children carry header/value pairs. The HTML, text
        /// and FlowDocument stylesheets and the window's binding read this shape, so renaming
        /// elements or attributes affects all of them.
        /// </summary>
        public static XElement PrepareReport(ProjectCheckItem check)
        {
            var controller = check.Controller;
            var settings = check.Project;
            // The logo is scaled to 0.5 inch high, with its width keeping the aspect ratio: a
            // 200×100 pixel bitmap gives widthInch 0.5 * 200 / 100 = 1.0. Only the bitmap branch
            // embeds the image data, as base64 PNG. The drawing branch records dimensions only.
            var logoSource = ImageHelper.LoadCurrentImageFromResources((ComponentResourceKey)IconSet.JalvadorLogoBig);
            var logoBitmap = logoSource as BitmapImage;
            var logoSVGDrawing = logoSource as DrawingImage;
            // The project controller type entry shows the plain project product name when it
            // matches the controller. Otherwise it formats the controller name first and the
            // project name second. In the statistics, "same" counts every item with Action None.
            // "Differences" also requires the item to exist on both the controller and the PC
            // side. Each project item becomes one sub_section, in ProgChecks order. Remote state
            // is missing, SD card or internal storage. Local state is missing, or plain "exists"
            // when the remote copy is absent; otherwise it is same or different according to
            // whether Action is None.
            XElement reportCheckStatus = new XElement(@"project_check_report",
                new XAttribute(@"title", LocalResources.StringTable.StrProjectCheckReport),
                new XElement(@"header",
                    new XElement(@"motion_perfect", new XAttribute(@"title", MPSingletons.MainWindow.AppTitle),
                                logoBitmap != null
                                ? new XElement(@"logoPNG", new XAttribute(@"image_as_png_base64", Base64ToImageExtension.ImageAsBase64(logoBitmap)), new XAttribute(@"width", logoBitmap.PixelWidth), new XAttribute(@"height", logoBitmap.PixelHeight), new XAttribute(@"widthInch", .5 * logoBitmap.PixelWidth / logoBitmap.PixelHeight), new XAttribute(@"heightInch", .5))
                                : new XElement(@"logoSVG", new XAttribute(@"width", logoSVGDrawing.Width), new XAttribute(@"height", logoSVGDrawing.Height), new XAttribute(@"widthInch", .5 * logoSVGDrawing.Width / logoSVGDrawing.Height), new XAttribute(@"heightInch", .5))),
                    new XElement(@"controller",
                        new XAttribute(@"type", controller.ProductName),
                        new XAttribute(@"firmware", controller.FullVersionString),
                        new XAttribute(@"serial_no", controller.SerialNumber),
                        new XAttribute(@"title", MotionPerfectReportDocumentPaginatorWrapper.GetControllerInfoString(controller))
                    )
                ),
                new XElement(@"section", new XAttribute(@"header", LocalResources.StringTable.StrSummary),
                    new XElement(@"sub_section", new XAttribute(@"header", LocalResources.StringTable.StrController),
                        new XElement(@"entry", new XAttribute(@"header", SharedLibrary.Properties.Localizable.StrType_), new XAttribute(@"value", controller.ProductName)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrFirmwareVersion_), new XAttribute(@"value", controller.FullVersionString)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrSerialNumber_), new XAttribute(@"value", controller.SerialNumber))
                    ),
                    new XElement(@"sub_section", new XAttribute(@"header", LocalResources.StringTable.StrProject),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrName_), new XAttribute(@"value", settings.FriendlyName)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrFile_), new XAttribute(@"value", settings.FileName)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrControllerType_), new XAttribute(@"value", settings.ProductName != controller.ProductName ? string.Format(LocalResources.StringTable.Str_0_ChangedFrom_1, controller.ProductName, settings.ProductName) : settings.ProductName))
                    ),
                    new XElement(@"sub_section", new XAttribute(@"header", LocalResources.StringTable.StrProjectCheckStatistics),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsOnController_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.RemoteState != null))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsOnPCSide_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.ProjectItem != null))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsThatAreSame_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.Action == ProjectItemSyncAction.None))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsThatHaveDifferences_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.RemoteState != null && pc.ProjectItem != null && pc.Action != ProjectItemSyncAction.None))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsCopiedFromPCToController_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.Action == ProjectItemSyncAction.CopyToController))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrItemsCopiedFromControllerToPC_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.Action == ProjectItemSyncAction.CopyToProject))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrMergedItems_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.Action == ProjectItemSyncAction.Merged))),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrRemovedItems_), new XAttribute(@"value", check.ProgChecks.Count(pc => pc.Action == ProjectItemSyncAction.Remove)))
                    )
                ),
                new XElement(@"section", new XAttribute(@"header", LocalResources.StringTable.StrProjectItems),
                    from prog in check.ProgChecks
                    let remoteState = prog.RemoteState
                    let remoteStateText = remoteState == null ? LocalResources.StringTable.StrMissing : (remoteState.Storage == ProgramStorage_t.sdcardStorage ? LocalResources.StringTable.StrExistsSDCard : LocalResources.StringTable.StrExistsInternalStorage)
                    let localState = prog.ProjectItem
                    let localStateText = localState == null ? LocalResources.StringTable.StrMissing : (remoteState == null ? LocalResources.StringTable.StrExists : (prog.Action == ProjectItemSyncAction.None ? LocalResources.StringTable.StrExistsSameAsRemote : LocalResources.StringTable.StrExistsDifferentFromRemote))
                    select new XElement(@"sub_section",
                        new XAttribute(@"header", prog.Name),
                        new XElement(@"entry", new XAttribute(@"header", SharedLibrary.Properties.Localizable.StrType_), new XAttribute(@"value", ((IItemDescriptorBase)prog.Descriptor).FriendlyName)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrRemoteState_), new XAttribute(@"value", remoteStateText)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrLocalState_), new XAttribute(@"value", localStateText)),
                        new XElement(@"entry", new XAttribute(@"header", LocalResources.StringTable.StrAction_), new XAttribute(@"value", ActionToString(prog.Action))))));
            return reportCheckStatus;
        }

        /// <summary>
        /// Maps each of the five handled actions to a localized label. Any other value yields the
        /// unknown label rather than throwing.
        /// </summary>
        private static string ActionToString(ProjectItemSyncAction action)
        {
            switch (action)
            {
                case ProjectItemSyncAction.None: return LocalResources.StringTable.Str_none;
                case ProjectItemSyncAction.CopyToController: return LocalResources.StringTable.StrCopyToController;
                case ProjectItemSyncAction.CopyToProject: return LocalResources.StringTable.StrCopyToPC;
                case ProjectItemSyncAction.Merged: return LocalResources.StringTable.Str_merge;
                case ProjectItemSyncAction.Remove: return LocalResources.StringTable.Str_remove;
                default: return LocalResources.StringTable.Str_unknown;
            }
        }

        /// <summary>
        /// Places RTF, HTML, ANSI text and Unicode text on one DataObject so the paste target can
        /// pick a format. Any exception is logged and swallowed, and success is logged only when
        /// SafeSetDataObject reports OK.
        /// </summary>
        private void OnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // RTF is produced from the same FlowDocument used for printing, saved over its
                // whole content range.
                FlowDocument d = CreateFlowDocumentToPrint(false);
                string rtf; TextRange docRange = new TextRange(d.ContentStart, d.ContentEnd);
                DataObject o = new DataObject();
                // If the range cannot be saved as RTF, the clipboard simply carries the HTML and
                // text formats without RTF.
                if (docRange.CanSave(DataFormats.Rtf))
                {
                    using (var ms = new System.IO.MemoryStream())
                    {
                        docRange.Save(ms, DataFormats.Rtf);

                        // Save leaves the stream positioned at its end, so it is rewound first;
                        // otherwise ReadToEnd would return an empty string.
                        ms.Position = 0;
                        using (var sr = new System.IO.StreamReader(ms))
                        {
                            rtf = sr.ReadToEnd();
                        }

                        o.SetText(rtf, TextDataFormat.Rtf);
                    }
                }
                // The stylesheet's HTML output is passed through PrepareHtmlForClipboard before
                // being set as the HTML format.
                string html = SharedLibrary.ClipboardHelper.PrepareHtmlForClipboard(ConvertReportToHTML());
                o.SetText(html, TextDataFormat.Html);
                string text = ConvertReportToText();
                // The same plain-text rendering is stored under both the ANSI and the Unicode text
                // formats.
                o.SetText(text, TextDataFormat.Text);
                o.SetText(text, TextDataFormat.UnicodeText);

                if (ClipboardHelper.SafeSetDataObject(o, true) == OperationResult.OK)
                {
                    Logger.LogMessage(LogMessageType.Information, LocalResources.StringTable.StrSuccessfullyCopiedProjectCheckReportToClipboard);
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrFailedToCopyProjectCheckReportToClipboard, ex);
            }
        }

        /// <summary>
        /// Opens a fresh reader over the stored report on each call and transforms it with a
        /// stylesheet resource. The resource path is built from this assembly's name plus the
        /// ProjectCheck folder and fileName, and the transform's text output is returned.
        /// </summary>
        private string ApplyXSLT(string fileName)
        {
            using (var reader = _xmlReport.CreateReader())
            {
                var text = reader.TransformUsingXsltFromResource($@"/{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name};component/ProjectCheck/{fileName}");
                return text;
            }
        }

        private string ConvertReportToHTML()
        {
            return ApplyXSLT(@"ProjectCheckToHTML.xslt");
        }

        private string ConvertReportToText()
        {
            return ApplyXSLT(@"ProjectCheckToText.xslt");
        }

        /// <summary>
        /// Each print command handler delegates to PrintExtensions with this window and logs any
        /// failure with its own message instead of letting it propagate.
        /// </summary>
        private void CmdPrint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                PrintExtensions.PrintDialog(this);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrErrorPrintingProjectCheckReport, ex);
            }
        }

        private void CmdPrintPreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                PrintExtensions.PrintPreviewDialog(this);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrErrorDisplayingPrintPreviewOfProjectCheckReport, ex);
            }
        }

        private void CmdPrintPageSetup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                PrintExtensions.PageSetupDialog(this);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, LocalResources.StringTable.StrErrorSettingUpPagesForPrintingProjectCheckReport, ex);
            }
        }
        #region IPrintContentCreator

        /// <summary>
        /// Values are WPF device-independent units of 1/96 inch, giving a 1 inch left margin and
        /// 0.75 inch top, right and bottom margins.
        /// </summary>
        public Thickness? DefaultMargins => new Thickness(96, 72, 72, 72);
        public PageOrientation? DefaultOrientation => PageOrientation.Portrait;

        /// <summary>
        /// printSelection is ignored and the whole report is always produced, matching
        /// SupportPrintSelection returning false. If the stylesheet output is not a FlowDocument,
        /// the cast throws to the caller; OnCopy_Click and the print handlers log such exceptions.
        /// </summary>
        public FlowDocument CreateFlowDocumentToPrint(bool printSelection)
        {
            var result = (FlowDocument)XamlReader.Parse(ApplyXSLT(@"ProjectCheckToFlowDocument.xslt"));
            return result;
        }

        public virtual bool SupportPrintSelection
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps the supplied paginator with the page size, margins, requested ranges and this
        /// window's FontFamily.
        /// </summary>
        public DocumentPaginator CreateDocumentPaginator(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges)
        {
            return new MotionPerfectReportDocumentPaginatorWrapper(paginator, pageSize, margins, base.FontFamily, pageRanges);
        }

        #endregion
    }
}
