using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A document paginator wrapper for reports, can be used to wrap in every customized sequential document paginator to wrap in a header and footer
    /// </summary>
    public class MotionPerfectReportDocumentPaginatorWrapper : DocumentPaginatorWrapper
    {
        /// <summary>
        /// Gets a string containing information about the controller
        /// </summary>
        /// <param name="controller">The controller, if <c>null</c> then uses MPSingletons.Controller</param>
        /// <returns></returns>
        public static string GetControllerInfoString(IController controller)
        {
            // With a null argument MPSingletons.Controller is used, so one of the two must be
            // non-null.
            var c = controller ?? MPSingletons.Controller;

            return string.Format(Properties.Localizable.StrController_0_FWV_1_SN_2_, c.ProductName, c.OfficialVersion, c.SerialNumber);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paginator">The original paginator that will be used to source pages of the original content</param>
        /// <param name="pageSize">The size of the entire document</param>
        /// <param name="margins">The margins that will be placed around the original content on each page</param>
        /// <param name="headerFooterfontFamily">The optional typeface name which will be used to draw the text of the header and the footer</param>
        /// <param name="pageRanges">Optional page ranges to determine which pages that should be printed</param>
        public MotionPerfectReportDocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Thickness margins, FontFamily headerFooterfontFamily, params PageRange[] pageRanges) : base(paginator, pageSize, margins, headerFooterfontFamily, pageRanges)
        {
            ImgLogo = ImgJalvadorLogo;
            DrawHeaderLine = false;
        }

        /// <inheritdoc/>
        protected override void DrawHeader(DrawingContext ctx, int pageNumber, double pixelsPerDip)
        {
            // The base drawing runs first, and the two text lines below are added on top of it.
            base.DrawHeader(ctx, pageNumber, pixelsPerDip);

            // These lines sit 34 and 22 units above the content top, 12 apart. With a 48 margin
            // they land at 14 and 26. A top margin below 34 puts the first line above the page
            // edge.
            DrawText(ctx, m_Margins.Top - 34, MPSingletons.MainWindow.AppTitle, TextAlignment.Left, pixelsPerDip);
            DrawText(ctx, m_Margins.Top - 22, GetControllerInfoString(null), TextAlignment.Left, pixelsPerDip);
        }
    }
}
