using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for DocumentPaginatorWrapper, you only need to overwrite DrawHeader and DrawFooter methods
    /// </summary>
    public abstract class DocumentPaginatorWrapperBase : DocumentPaginator
    {
        /// <summary>
        /// Null means every page is printed. Otherwise this holds sorted, merged, non-overlapping
        /// 1-based ranges as produced by ProcessPageRanges.
        /// </summary>
        private PageRange[] m_pageRanges;

        /// <summary>
        /// Date time that prints should show
        /// </summary>
        protected DateTime m_PrintTime = DateTime.Now;
        /// <summary>
        /// Margins that will be added on each page where inner paginator content will be placed
        /// </summary>
        protected readonly Thickness m_Margins;
        /// <summary>
        /// Page sie to use when calculating the page size of the inner paginator, equals to the size of the entire document
        /// </summary>
        protected readonly Size m_PageSize;  // Total size, _not_ taking into account our margins
        /// <summary>
        /// The inner paginator which provides the original pages
        /// </summary>
        protected readonly DocumentPaginator m_Paginator;

        /// <summary>
        /// Optional value to be displayed on the document footer, defaults to current time
        /// </summary>
        public DateTime PrintTime { get => m_PrintTime; set => m_PrintTime = value; }
        /// <inheritdoc/>
        public override bool IsPageCountValid { get => m_Paginator.IsPageCountValid; }

        /// <inheritdoc/>
        public override int PageCount
        {
            get
            {
                var pageCount = m_Paginator.PageCount;

                // Only the pages the ranges cover inside the inner document are counted, capped at
                // its page count. For a 10-page document with ranges 2-4 and 8-12 this is 3 + (10
                // - 8 + 1) = 6. A range starting past page 10 adds 0.
                if (m_pageRanges != null)
                {
                    return Math.Min(pageCount, m_pageRanges.Sum(r => (pageCount > r.PageTo)
                                                                      ? r.PageTo - r.PageFrom + 1
                                                                      : (pageCount < r.PageFrom)
                                                                          ? 0
                                                                          : pageCount - r.PageFrom + 1));
                }

                return pageCount;
            }
        }

        /// <inheritdoc/>
        public override Size PageSize { get => m_Paginator.PageSize; set => m_Paginator.PageSize = value; }
        /// <summary>
        /// Doc margins
        /// </summary>
        public Thickness Margins { get => m_Margins; }
        /// <inheritdoc/>
        public override IDocumentPaginatorSource Source { get => m_Paginator.Source; }
        /// <summary>
        /// Optional page ranges to determine which pages that should be printed
        /// </summary>
        public PageRange[] PageRanges { get => m_pageRanges; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="paginator">The original paginator that will be used to source pages of the original content</param>
        /// <param name="pageSize">The size of the entire document</param>
        /// <param name="margins">The margins that will be placed around the original content on each page</param>
        /// <param name="pageRanges">Optional page ranges to determine which pages that should be printed</param>

        public DocumentPaginatorWrapperBase(DocumentPaginator paginator, Size pageSize, Thickness margins, params PageRange[] pageRanges)
        {
            // Save margins and page size
            m_Margins = margins;
            m_PageSize = pageSize;

            // Set the original content's page size to be the size of the content
            // as determined by this DocumentPaginator (page size minus margins)
            m_Paginator = paginator;
            // The inner paginator lays out content in the page minus the margins. For example,
            // 816x1056 with 48 on every side gives 720x960. This changes the PageSize of the
            // paginator that was passed in.
            m_Paginator.PageSize = new Size(m_PageSize.Width - m_Margins.Left - m_Margins.Right, m_PageSize.Height - m_Margins.Top - m_Margins.Bottom);

            m_pageRanges = ProcessPageRanges(pageRanges);
        }

        /// <summary>
        /// Returns null when no ranges are given and throws if any range is non-positive or
        /// reversed. Otherwise the ranges are sorted by start, then end, and overlapping or
        /// touching ranges are merged, so 1-3, 4-6 and 5-5 become 1-6. A single range is returned
        /// as given.
        /// </summary>
        private static PageRange[] ProcessPageRanges(PageRange[] pageRanges)
        {
            if (pageRanges == null || pageRanges.Length == 0)
                return null;

            foreach (var r in pageRanges)
            {
                if (r.PageTo <= 0 || r.PageFrom <= 0 || r.PageTo < r.PageFrom)
                    throw new ArgumentException(Localizable.StrInvalidRange);
            }

            if (pageRanges.Length == 1)
                return pageRanges;

            var sr = new List<PageRange>(pageRanges);

            sr.Sort((r1, r2) =>
            {
                var d = r1.PageFrom - r2.PageFrom;
                if (d != 0)
                    return d;
                return r1.PageTo - r2.PageTo;
            });

            var first = sr[0];

            for (var idx = 1; idx < sr.Count;)
            {
                var second = sr[idx];

                // The +1 also joins ranges that only touch, so no page is printed twice and the
                // merged range has no gap.
                if (second.PageFrom <= first.PageTo + 1)
                {
                    // Resolve overlapping intervals

                    if (second.PageTo > first.PageTo)
                    {
                        sr[idx - 1] = first = new PageRange(first.PageFrom, second.PageTo);
                    }

                    // The index is not advanced after removal, so the next range is compared
                    // against the widened one.
                    sr.RemoveAt(idx);
                    continue;
                }

                ++idx;
                first = second;
            }

            return sr.ToArray();
        }

        /// <inheritdoc/>
        public override DocumentPage GetPage(int pageNumber)
        {
            var numPage = pageNumber;

            // Maps the 0-based printed position to the 0-based inner page. With ranges 2-4 and
            // 8-9, position 3 skips the 3 pages of the first range and maps to 8 - 1 + 0 = 7. A
            // position beyond all ranges is passed on unchanged.
            if (m_pageRanges != null)
            {
                var pn = 0;
                foreach(var r in m_pageRanges)
                {
                    var rpc = r.PageTo - r.PageFrom + 1;

                    if (pn + rpc > pageNumber)
                    {
                        numPage = r.PageFrom - 1 + (pageNumber - pn);
                        break;
                    }

                    pn += rpc;
                }
            }

            // Get the original page from the Original content
            var page = m_Paginator.GetPage(numPage);

            // Create a drawing showing the header/footer, with a margin as set
            var pageContainer = new ContainerVisual();
             
            // Add the original page to a new page, under all other stuff
            pageContainer.Children.Add(page.Visual);

            // Create the default header
            var headerPageVisual = new DrawingVisual();
            // Header and footer visuals are added after the page visual, so they draw over the
            // content.
            using (var ctx = headerPageVisual.RenderOpen())
            {
                // numPage is the inner document's page index, not the printed position.
                DrawHeader(ctx, numPage, VisualTreeHelper.GetDpi(headerPageVisual).PixelsPerDip);
            }
            pageContainer.Children.Add(headerPageVisual);

            // Create the default footer
            var footerPageVisual = new DrawingVisual();
            using (var ctx = footerPageVisual.RenderOpen())
            {
                DrawFooter(ctx, numPage, VisualTreeHelper.GetDpi(footerPageVisual).PixelsPerDip);
            }
            pageContainer.Children.Add(footerPageVisual);

            // Return as a DocumentPage
            return new DocumentPage(pageContainer, m_PageSize, page.BleedBox, page.ContentBox);
        }

        /// <summary>
        /// Override to take care of drawing the header
        /// </summary>
        /// <param name="ctx">The drawing context on which to draw</param>
        /// <param name="pageNumber">The index (starting from 0) that only considers the pages actually being printed and won't change</param>
        /// <param name="pixelsPerDip">The number of pixels per device independent pixel</param>
        protected abstract void DrawHeader(DrawingContext ctx, int pageNumber, double pixelsPerDip);

        /// <summary>
        /// Override to take care of drawing the footer
        /// </summary>
        /// <param name="ctx">The drawing context on which to draw</param>
        /// <param name="pageNumber">The index (starting from 0) that only considers the pages actually being printed and won't change</param>
        /// <param name="pixelsPerDip">The number of pixels per device independent pixel</param>
        protected abstract void DrawFooter(DrawingContext ctx, int pageNumber, double pixelsPerDip);
    }
}
