/*
 * Each extension call is handed to a static State class closed over the content-creator type,
 * which keeps one print queue, print ticket and set of margins shared by every call for that type.
 * InitPageSettings fills these once from the default queue and the creator's defaults, and the
 * page setup and print dialogs then update them. Every output path builds a flow document sized
 * from the ticket and wraps its paginator through the creator. The result is then printed,
 * previewed through an in-memory XPS package, or written to an XPS file; PDF export first writes a
 * temporary XPS file and converts it.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Xps.Serialization;
using System.Windows.Xps.Packaging;
using PdfSharp.Xps;
using System.Windows.Documents.Serialization;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Several extensions that allow menu items and other UI elements to easily print document content constructed by <see cref="IPrintContentCreator"/>
    /// </summary>
    public static class PrintExtensions
    {
        /// <summary>
        /// Brings up the page setup dialog
        /// </summary>
        public static void PageSetupDialog<TPrintContentCreator>(this TPrintContentCreator printContentCreator) where TPrintContentCreator : DependencyObject, IPrintContentCreator => State<TPrintContentCreator>.PageSetupDialog(printContentCreator);
        /// <summary>
        /// Brings up the print preview dialog
        /// </summary>
        public static void PrintPreviewDialog<TPrintContentCreator>(this TPrintContentCreator printContentCreator) where TPrintContentCreator : DependencyObject, IPrintContentCreator => State<TPrintContentCreator>.PrintPreviewDialog(printContentCreator);
        /// <summary>
        /// Brings up the print dialog
        /// </summary>
        public static void PrintDialog<TPrintContentCreator>(this TPrintContentCreator printContentCreator) where TPrintContentCreator : DependencyObject, IPrintContentCreator => State<TPrintContentCreator>.PrintDialog(printContentCreator);
/// <summary>
/// Sends the generated content straight to the printer that is selected by default, without any dialog involved
/// </summary>
/// <param name="printContentCreator"></param>
        public static void PrintDirect<TPrintContentCreator>(this TPrintContentCreator printContentCreator) where TPrintContentCreator : DependencyObject, IPrintContentCreator => State<TPrintContentCreator>.PrintDirect(printContentCreator);
/// <summary>
/// Exports the generated content to the specified xps file, without any dialog involved
/// </summary>
/// <param name="printContentCreator"></param>
/// <param name="fileName"></param>
        public static void PrintToXPSFileDirect<TPrintContentCreator>(this TPrintContentCreator printContentCreator, string fileName) where TPrintContentCreator : DependencyObject, IPrintContentCreator
        {
            // The export runs inside a SimpleProgressHelper scope, and each percentage reported by
            // the writer calls UpdateUI before it is shown.
            CancelableOperation.ExecuteInUIContext((CommunicationsLibrary.ICommunicationsContext oc) =>
            {
                using (var progress = new SimpleProgressHelper(CancelableOperation.Progress, true, true, 0d))
                {
                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrGeneratingXPSDocument_);
                    State<TPrintContentCreator>.PrintToXPSFileDirect(printContentCreator, fileName, (perc) =>
                   {
                       CancelableOperation.UpdateUI();

                       // The bar stays indeterminate until the first percentage arrives, which
                       // covers the time spent paginating before pages are written.
                       CancelableOperation.Progress.IsIndeterminate = false;
                       CancelableOperation.Progress.Percentage = perc;
                   });
                }
            }, 500);
        }

/// <summary>
/// Exports the generated content to the specified pdf file, without any dialog involved
/// </summary>
/// <param name="printContentCreator"></param>
/// <param name="fileName"></param>
        public static void PrintToPDFFileDirect<TPrintContentCreator>(this TPrintContentCreator printContentCreator, string fileName, Action<int> progressCallback  = null) where TPrintContentCreator : DependencyObject, IPrintContentCreator
        {
            // Here the percentages reaching the bar run from 0 to 100 over both halves of the
            // conversion, because State.PrintToPDFFileDirect rescales them.
            CancelableOperation.ExecuteInUIContext((CommunicationsLibrary.ICommunicationsContext oc) =>
            {
                using (var progress = new SimpleProgressHelper(CancelableOperation.Progress, true, true, 0d))
                {
                    CancelableOperation.Progress.LogMessage(Properties.Localizable.StrGeneratingPDFDocument_);
                    State<TPrintContentCreator>.PrintToPDFFileDirect(printContentCreator, fileName, (perc) =>
                    {
                        CancelableOperation.UpdateUI();

                        CancelableOperation.Progress.IsIndeterminate = false;
                        CancelableOperation.Progress.Percentage = perc;
                    });
                }
            }, 500);
        }
    }

    internal partial class State<TPrintContentCreator> where TPrintContentCreator : DependencyObject, IPrintContentCreator
    {
        /// <summary>
        /// These statics exist once per closed generic type, so all creators of the same type share
        /// one queue, ticket and margins across calls. A null queue means the settings have not
        /// been initialized yet.
        /// </summary>
        static PrintQueue m_PrintQueue;
        static PrintTicket m_PrintTicket;
        static Thickness m_Margins;

        /// <summary>
        /// Runs its body only on the first call for a type, because later dialogs replace the
        /// stored values. The ticket falls back from the user ticket to the queue default to an
        /// empty ticket. The margins fall back to 48 units, half an inch at 96 units per inch. The
        /// creator's orientation is applied before MergeAndValidatePrintTicket so that the queue
        /// can adjust settings it does not support.
        /// </summary>
        static void InitPageSettings(TPrintContentCreator printContentCreator)
        {
            if (m_PrintQueue == null)
            {
                m_PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                m_PrintTicket = m_PrintQueue.UserPrintTicket ?? m_PrintQueue.DefaultPrintTicket ?? new PrintTicket();
                m_Margins = printContentCreator.DefaultMargins ?? new Thickness(48);
                if (printContentCreator.DefaultOrientation != null)
                    m_PrintTicket.PageOrientation = printContentCreator.DefaultOrientation.Value;
                var rslt = m_PrintQueue.MergeAndValidatePrintTicket(m_PrintTicket, null);
                m_PrintTicket = rslt.ValidatedPrintTicket;
            }
        }

        /// <summary>
        /// Margins and ticket change only when the dialog is accepted. The returned ticket is
        /// merged and validated against the stored queue again before it is kept.
        /// </summary>
        public static void PageSetupDialog(TPrintContentCreator printContentCreator)
        {
            InitPageSettings(printContentCreator);

            var pageSetupDialog = new Jalvador.SharedLibrary.PageSetupDlg();

            pageSetupDialog.Queue = m_PrintQueue;
            pageSetupDialog.Ticket = m_PrintTicket;
            pageSetupDialog.Margins = m_Margins;

            var window = Window.GetWindow(printContentCreator);

            if (pageSetupDialog.ShowDialog(window))
            {
                m_Margins = pageSetupDialog.Margins;
                m_PrintTicket = m_PrintQueue.MergeAndValidatePrintTicket(pageSetupDialog.Ticket, null).ValidatedPrintTicket;
            }
        }

        /// <summary>
        /// Printing from the preview opens the full print dialog with the preview window as owner,
        /// and selection printing follows SupportPrintSelection. The preview document is disposed
        /// once the modal ShowDialog returns.
        /// </summary>
        public static void PrintPreviewDialog(TPrintContentCreator printContentCreator)
        {
            InitPageSettings(printContentCreator);

            var printPreview = new PrintPreviewDialog();

            var dv = printPreview.DocumentViewer;
            dv.FitToMaxPagesAcross(1);
            dv.PrintExecute = () => PrintDialog(printContentCreator, printContentCreator.SupportPrintSelection, printPreview);

            using (var doc = new FixedDocumentFromPaginator(CreateDocumentPaginatorToPrint(printContentCreator, printContentCreator.SupportPrintSelection)))
            {
                dv.Document = doc.Sequence;
                DocumentViewer.FitToMaxPagesAcrossCommand.Execute("1", dv);
                printPreview.ShowDialog();
            }
        }

        /// <summary>
        /// Accepting the dialog stores the chosen queue and ticket for later calls, while margins
        /// stay unchanged. Up to 8 user page ranges can be entered.
        /// </summary>
        public static void PrintDialog(TPrintContentCreator printContentCreator, bool printSelection = false, DependencyObject owner = null)
        {
            InitPageSettings(printContentCreator);

            var printDlg = new PrintDialog
            {
                PageRangeSelection = PageRangeSelection.AllPages,
                UserPageRangeEnabled = true,
                MaxPageRanges = 8,
                PrintQueue = m_PrintQueue,
                PrintTicket = m_PrintTicket,
                PrintSelection = printSelection,
                PrintSelectionEnabled = printContentCreator.SupportPrintSelection
            };

            var window = (owner != null) ? Window.GetWindow(owner) : Window.GetWindow(printContentCreator);

            if (printDlg.ShowDialog(window))
            {
                m_PrintQueue = printDlg.PrintQueue;
                m_PrintTicket = printDlg.PrintTicket;

                DocumentPaginator paginator = null;

                // Page ranges reach the paginator only when the user picked specific pages and not
                // the selection. For example, the ranges 1-2 and 5-5 yield a three-page paginator,
                // while "All pages" passes no ranges.
                if ((printDlg.PrintSelection)||(printDlg.PageRangeSelection != PageRangeSelection.UserPages))
                {
                    paginator = CreateDocumentPaginatorToPrint(printContentCreator, printDlg.PrintSelection);
                }
                else
                {
                    paginator = CreateDocumentPaginatorToPrint(printContentCreator, printDlg.PrintSelection, printDlg.PageRanges);
                }

                printDlg.PrintDocument(paginator, "PrintJob");
            }
        }

        /// <summary>
        /// Uses the stored settings without showing a dialog, and prints the selection whenever the
        /// creator supports one.
        /// </summary>
        public static void PrintDirect(TPrintContentCreator printContentCreator)
        {
            InitPageSettings(printContentCreator);

            var printDlg = new PrintDialog
            {
                PageRangeSelection = PageRangeSelection.AllPages,
                PrintQueue = m_PrintQueue,
                PrintTicket = m_PrintTicket,
            };

            printDlg.PrintDocument(CreateDocumentPaginatorToPrint(printContentCreator, printContentCreator.SupportPrintSelection), "PrintDirectJob");
        }

        /// <summary>
        /// Writes the pages (the selection when the content supports one, as PrintDirect) to an
        /// XPS file, which is replaced; progress goes from 0 to 100 by pages written.
        /// </summary>
        public static void PrintToXPSFileDirect(TPrintContentCreator printContentCreator, string fileName, Action<int> progressCallback = null)
        {
            InitPageSettings(printContentCreator);
            var paginator = CreateDocumentPaginatorToPrint(printContentCreator, printContentCreator.SupportPrintSelection);
            // The existing file is removed first so that a new package is created rather than
            // opening the old one.
            if (File.Exists(fileName))
                File.Delete(fileName);
            using (var xpsDocument = new XpsDocument(fileName, FileAccess.ReadWrite))
            {
                var xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                if (progressCallback != null)
                {
                    // ComputePageCount paginates fully so that PageCount is final before progress
                    // is scaled. Math.Max(1, …) avoids dividing by zero for an empty document.
                    // With 4 pages, page event number 2 reports 2*100/4 = 50, and Math.Min keeps
                    // the value at or below 100.
                    paginator.ComputePageCount();
                    int pageCount = Math.Max(1, paginator.PageCount);
                    xpsWriter.WritingProgressChanged += (s, e) => progressCallback(Math.Min(100, e.Number * 100 / pageCount));
                }
                xpsWriter.Write(paginator, m_PrintTicket);
            }
            // 100 is reported after the writer finishes, even if no progress event fired.
            progressCallback?.Invoke(100);
        }

        /// <summary>
        /// The XPS half is scaled to 0–50 (f/2) and the conversion half to 50–100 (50 + f/2). For
        /// example, conversion progress 40 reports 70. The finally block removes the temporary file
        /// even when writing or conversion throws.
        /// </summary>
        public static void PrintToPDFFileDirect(TPrintContentCreator printContentCreator, string fileName, Action<int> progressCallback = null)
        {
            var tempFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            try
            {
                PrintToXPSFileDirect(printContentCreator, tempFileName, progressCallback == null ? (Action<int>) null : (f) => { progressCallback(f / 2); });

                using (var document = PdfSharp.Xps.XpsModel.XpsDocument.Open(tempFileName))
                    XpsConverter.Convert(document, fileName, 0, progressCallback == null ? (Action<int>) null : (f) => { progressCallback(50 + f / 2); });
            }
            finally
            {
                File.Delete(tempFileName);
            }
        }

        /// <summary>
        /// For landscape tickets the media width and height are swapped. For example, media 816 by
        /// 1056 gives a page 1056 wide and 816 high. The casts require the ticket to carry a media
        /// size. ColumnWidth equals PageWidth, so text flows in one full-width column. The same
        /// margins go to PagePadding and to the creator's paginator.
        /// </summary>
        static DocumentPaginator CreateDocumentPaginatorToPrint(TPrintContentCreator printContentCreator, bool printSelection, params PageRange[] pageRanges)
        {
            // Get paper dimensions from print ticket and set to the flow document
            var fd = printContentCreator.CreateFlowDocumentToPrint(printSelection);

            // Check orientation
            bool landscapeOrientation = m_PrintTicket.PageOrientation == PageOrientation.Landscape || m_PrintTicket.PageOrientation == PageOrientation.ReverseLandscape;

            // Set the height
            fd.PageHeight = landscapeOrientation ? (double)m_PrintTicket.PageMediaSize.Width : (double)m_PrintTicket.PageMediaSize.Height;

            // Set the pages' width accordingly, and ALWAYS apply margins to both sides so that pages don't vary in size if the
            // user selects a different page orientation
            fd.ColumnWidth = fd.PageWidth = landscapeOrientation ? (double)m_PrintTicket.PageMediaSize.Height : (double)m_PrintTicket.PageMediaSize.Width;

            // Handling margins here.
            fd.PagePadding = m_Margins;

            // Gets the current paginator, but does not set any PageSize
            var originalPageSize = new System.Windows.Size(fd.PageWidth, fd.PageHeight);
            // The flow document's own paginator is passed, together with the full page size, the
            // margins and any ranges, to the creator's CreateDocumentPaginator.
            var originalDocumentPaginator = ((IDocumentPaginatorSource)fd).DocumentPaginator;

            // Creates the DocumentPaginatorWrapper, which will generate page size + margin large pages, with the size+margin large version of the paginator
            // inserted into page margin pixels away from the upper left edge.

            return printContentCreator.CreateDocumentPaginator(originalDocumentPaginator, originalPageSize, m_Margins, pageRanges);
        }

        /// <summary>
        /// Paper sizes from System.Drawing are in hundredths of an inch, and ConvertToPx multiplies
        /// them by 0.96 to get units at 96 per inch. For example, 850 becomes 816.
        /// </summary>
        static PageMediaSize ConvertPaperSizeToMediaSize(System.Drawing.Printing.PaperSize paperSize)
        {
            return new PageMediaSize(ConvertToPx(paperSize.Width), ConvertToPx(paperSize.Height));
        }

        static Thickness ConvertPageMarginsToPx(System.Drawing.Printing.Margins margins)
        {
            return new Thickness()
            {
                Left = ConvertToPx(margins.Left),
                Top = ConvertToPx(margins.Top),
                Right = ConvertToPx(margins.Right),
                Bottom = ConvertToPx(margins.Bottom)
            };
        }

        static double ConvertToPx(double inch)
        {
            return inch * 0.96;
        }

        /// <summary>
        /// Writes a paginator into an XPS package held in a memory stream and registered in
        /// PackageStore, so that the returned FixedDocumentSequence can resolve its parts. The
        /// instance must therefore stay undisposed while a viewer shows the sequence. Dispose nulls
        /// each field after releasing it, so a second call from the finalizer does nothing.
        /// </summary>
        private class FixedDocumentFromPaginator : IDisposable
        {
            public FixedDocumentSequence Sequence { get; private set; }

            System.IO.MemoryStream _stream;
            Package _package;
            Uri _packageUri;

            public FixedDocumentFromPaginator(DocumentPaginator document)
            {
                _stream = new MemoryStream();
                _package = Package.Open(_stream, FileMode.Create, FileAccess.ReadWrite);

                // A random segment makes the URI unique per instance, because PackageStore rejects
                // a URI that is already registered.
                var packageUriString = $@"pack://belladex/xpsdoc/{Path.GetRandomFileName()}";
                _packageUri = new Uri(packageUriString);

                PackageStore.AddPackage(_packageUri, _package);

                using (var xpsDocument = new XpsDocument(_package, System.IO.Packaging.CompressionOption.Maximum, packageUriString))
                {
                    var xpsWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
                    xpsWriter.Write(document);
                    // The sequence is taken before the XpsDocument wrapper is disposed, while the
                    // package itself stays open.
                    Sequence = xpsDocument.GetFixedDocumentSequence();
                }
            }

            ~FixedDocumentFromPaginator()
            {
                Dispose();
            }

            #region IDisposable Members
            public void Dispose()
            {
                // Release runs in reverse order of creation: the store entry is removed, then the
                // package is closed, then its stream is disposed.
                if (_packageUri != null)
                {
                    PackageStore.RemovePackage(_packageUri);
                    _packageUri = null;
                }

                if (_package != null)
                {
                    _package.Close();
                    _package = null;
                }

                if (_stream != null)
                {
                    _stream.Dispose();
                    _stream = null;
                }
            }
            #endregion
        }
    }
}
