/*
 * Draws a header and footer around page content for a wrapped paginator, through two overrides of
 * hooks in the base class, each given the page number. The header shows the title, an optional
 * rule and an optional logo scaled into the top margin. When the title names an existing file, it
 * is shortened as a path. The footer shows the print time on the left, a "page N of M" string on
 * the right and an optional rule. All text uses one 12-point black typeface chosen in the
 * constructor. All positions are worked out from the page size and margins held by the base class.
 */
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Themes;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.SharedLibrary {
    public class DocumentPaginatorWrapper : DocumentPaginatorWrapperBase {
        protected string m_Title;
        private readonly Typeface m_Typeface;

        public string Title {
            get { return m_Title; }
            set { m_Title = value; }
        }
        public Typeface Typeface {
            get { return m_Typeface; }
        }
        public bool DrawHeaderLine {
            get;
            set;
        }
        public bool DrawFooterLine {
            get;
            set;
        }
        public ImageSource ImgLogo {
            get; set;
        }

        /// <summary>
        /// The getter loads the image again on every read, because nothing caches it.
        /// </summary>
        public ImageSource ImgJalvadorLogo { get { return ImageHelper.LoadCurrentImageFromResources(IconSet.JalvadorLogoBig, null); } }

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Thickness margins, FontFamily headerFooterfontFamily, params PageRange[] pageRanges)
            : base(paginator, pageSize, margins, pageRanges) {

                // A null font family falls back to Times New Roman in the default style.
                m_Typeface = (headerFooterfontFamily != null) ? new Typeface(headerFooterfontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal) : new Typeface("Times New Roman");
                // Both rules are drawn unless a caller turns them off after construction.
                DrawFooterLine = DrawHeaderLine = true;
        }

        protected override void DrawHeader(DrawingContext ctx, int pageNumber, double pixelsPerDip) {

            if (!string.IsNullOrWhiteSpace(m_Title)) {
                // The title goes through DrawPath, so an existing file path is shortened to fit
                // instead of being cut off at the end.
                DrawPath(ctx, m_Margins.Top - 20, m_Title, TextAlignment.Left, pixelsPerDip);
            }
            if (DrawHeaderLine) {
                DrawLine(ctx, m_Margins.Top - 5, .5);
            }
            if (ImgLogo != null) {
                // The logo is anchored with its right edge on the right margin and its bottom 6
                // units above the top margin.
                Point rightBottomCorner = new Point(m_PageSize.Width - m_Margins.Right, m_Margins.Top - 6);
                // Height is capped at 50 and kept 12 units inside the top margin.
                double minHeight = Math.Min(50, m_Margins.Top - 12);
                // Width keeps the aspect ratio. For example, a top margin of 40 gives a height of
                // 28, so a 200x100 image becomes 56 wide.
                Point leftTopCorner = new Point(rightBottomCorner.X - (minHeight * ImgLogo.Width / ImgLogo.Height), rightBottomCorner.Y - minHeight);
                ctx.DrawImage(ImgLogo, new Rect(leftTopCorner, rightBottomCorner));
            }
        }

        protected override void DrawFooter(DrawingContext ctx, int pageNumber, double pixelsPerDip) {

            // Makes sure PageCount is current before it is printed as the "of M" part.
            if (!m_Paginator.IsPageCountValid) {
                m_Paginator.ComputePageCount();
            }

            DrawText(ctx, m_PageSize.Height - m_Margins.Bottom + 8, $"{ m_PrintTime }", TextAlignment.Left, pixelsPerDip);

            // pageNumber is zero-based, so 1 is added for display.
            DrawText(ctx, m_PageSize.Height - m_Margins.Bottom + 8, string.Format(Localizable.StrPage_0_Of_1_,
                pageNumber + 1, m_Paginator.PageCount), TextAlignment.Right, pixelsPerDip);

            if (DrawFooterLine) {
                DrawLine(ctx, m_PageSize.Height - m_Margins.Bottom + 5, .5);
            }
        }
        /// <summary>
        /// Only Left, Right and Center are handled, so any other alignment draws nothing.
        /// </summary>
        protected void DrawText(DrawingContext ctx, double yPos, string text, TextAlignment alignment, double pixelsPerDip) {

            if (string.IsNullOrEmpty(text)) {
                return;
            }

            FormattedText formattedText = new FormattedText(
                text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                m_Typeface, 12, Brushes.Black, pixelsPerDip);

            if (alignment == TextAlignment.Left) {
                formattedText.TextAlignment = TextAlignment.Left;
                // Left-aligned text is clipped to two thirds of the page width and one 16-unit
                // line, with a word ellipsis.
                formattedText.MaxTextWidth = m_PageSize.Width * 2 / 3;
                formattedText.MaxTextHeight = 16;
                formattedText.Trimming = TextTrimming.WordEllipsis;

                ctx.DrawText(formattedText, new Point(m_Margins.Left, yPos));
            } else if (alignment == TextAlignment.Right) {
                formattedText.TextAlignment = TextAlignment.Right;
                // With Right alignment, the origin is the right edge of the text, so the text ends
                // at the right margin.
                ctx.DrawText(formattedText, new Point(m_PageSize.Width - m_Margins.Right, yPos));
            } else if (alignment == TextAlignment.Center) {
                formattedText.TextAlignment = TextAlignment.Center;
                ctx.DrawText(formattedText, new Point(m_PageSize.Width / 2, yPos));
            }
        }

        /// <summary>
        /// When the file exists, the text is always drawn from the left margin and the alignment
        /// argument is not used.
        /// </summary>
        protected void DrawPath(DrawingContext ctx, double yPos, string text, TextAlignment alignment, double pixelsPerDip) {
            if (string.IsNullOrEmpty(text)) {
                return;
            }

            // Text that is not an existing file is drawn as ordinary text.
            if (!File.Exists(text)) {
                DrawText(ctx, yPos, text, alignment, pixelsPerDip);
                return;
            }

            FormattedText formattedText = new FormattedText(
                    text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    m_Typeface, 12, Brushes.Black, pixelsPerDip);

            double textWidth = formattedText.Width;

            double maxWidth = m_PageSize.Width * 2 / 3;

            if (textWidth < maxWidth) {
                ctx.DrawText(formattedText, new Point(m_Margins.Left, yPos));
                return;
            }

            // Too long: the path is split so the file name stays readable and the directory part
            // takes the ellipsis.
            string dirName = Path.GetDirectoryName(text);
            string fileName = "\\" + Path.GetFileName(text);

            formattedText = new FormattedText(
                    fileName, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    m_Typeface, 12, Brushes.Black, pixelsPerDip);
            // The file name is measured first, capped 100 units below the limit, so that room is
            // kept for at least part of the directory.
            formattedText.MaxTextWidth = maxWidth - 100;
            formattedText.MaxTextHeight = 16;
            formattedText.Trimming = TextTrimming.WordEllipsis;

            textWidth = formattedText.Width;

            formattedText = new FormattedText(
                    dirName, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    m_Typeface, 12, Brushes.Black, pixelsPerDip);

            // The directory gets whatever width is left. For example, with maxWidth 400 and a file
            // name 80 wide, the directory gets 320.
            formattedText.MaxTextWidth = maxWidth - textWidth;
            formattedText.MaxTextHeight = 16;
            formattedText.Trimming = TextTrimming.WordEllipsis;

            ctx.DrawText(formattedText, new Point(m_Margins.Left, yPos));
            textWidth = formattedText.Width;

            formattedText = new FormattedText(
                    fileName, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    m_Typeface, 12, Brushes.Black, pixelsPerDip);

            formattedText.MaxTextWidth = maxWidth - textWidth;
            formattedText.MaxTextHeight = 16;
            formattedText.Trimming = TextTrimming.WordEllipsis;

            // The file name is drawn right after the directory's trimmed width. If the directory
            // ends up 310 wide, the name starts at left+310 with up to 90 units.
            ctx.DrawText(formattedText, new Point(m_Margins.Left + textWidth, yPos));
        }

        protected void DrawLine(DrawingContext ctx, double yPos, double thickness) {
            // The line spans from the left margin to the right margin, and a new pen is created on
            // each call.
            ctx.DrawLine(new Pen(new SolidColorBrush(Colors.Black), thickness), new Point(m_Margins.Left, yPos), new Point(m_PageSize.Width - m_Margins.Right, yPos));
        }
    }
}
