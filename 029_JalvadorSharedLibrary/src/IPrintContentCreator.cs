/*
 * Produces printable content: default margins and orientation, and a flow document of everything
 * or of the selection when that is supported. CreateDocumentPaginator builds a paginator over
 * another one for a page size, margins and page ranges.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary
{
    public interface IPrintContentCreator
    {
        Thickness? DefaultMargins { get; }
        PageOrientation? DefaultOrientation { get; }
        FlowDocument CreateFlowDocumentToPrint(bool selectionOnly);
        bool SupportPrintSelection { get; }
        DocumentPaginator CreateDocumentPaginator(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges);
    }
}
