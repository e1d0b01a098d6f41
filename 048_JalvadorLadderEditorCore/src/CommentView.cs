/*
 * Shows free comment text as a cell that stays out of the rung wiring, with no neighbours on
 * either side. It draws two vertical marker lines near the left edge and sizes itself from the
 * text's line count and longest line. A change to the model's Text triggers a redraw.
 */
namespace Jalvador.LadderEditorCore
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Jalvador.LadderEditorCore.Interfaces;
    using Jalvador.LadderEditorCore.Models;

    internal class CommentView : CellView
    {
        private Comment _comment;

        internal override bool HasNextElementsOnSameRow => false;

        internal override bool HasPreviousElementsOnSameRow => false;

        public CommentView(Comment commnet, NetworkView networkTopologyView) : base(commnet, networkTopologyView)
        {
            _comment = commnet;
            _comment.PropertyChanged += _comment_PropertyChanged;
        }

        protected override void ReDrawCore(DrawingContext dc, Size availableSize)
        {
            base.ReDrawCore(dc, availableSize);

            // The markers sit at 5% and 10% of one unit's width. They run from 10% of one unit's
            // height down to 95% of the full VisualHeight.
            dc.DrawLine(this.Palette.PenComment, new Point(0.05 * availableSize.Width, 0.1 * availableSize.Height), new Point(0.05 * availableSize.Width, 0.95 * this.VisualHeight * availableSize.Height));
            dc.DrawLine(this.Palette.PenComment, new Point(0.1 * availableSize.Width, 0.1 * availableSize.Height), new Point(0.1 * availableSize.Width, 0.95 * this.VisualHeight * availableSize.Height));

            DrawPaddingLeft(dc, this.Palette.PenNormal, availableSize);

            DrawPaddingRight(dc, this.Palette.PenNormal, availableSize);
        }

        internal override bool Click(int clickCount, MouseButtonEventArgs e)
        {
            return base.Click(clickCount, e);
        }

        internal override void CalculateVisualWidth()
        {
            // Text is split on the platform newline and on the literal two-character sequence
            // backslash-n.
            var split = _comment.Text.Split(new string[] { Environment.NewLine, "\\n" }, StringSplitOptions.None);

            // Height is half the line count rounded away from zero, so 3 lines give 2 units and 1
            // line gives 1. Width is the longest line / 10 truncated, plus 1, so 25 characters
            // give 3. Empty text gives 1x1.
            VisualHeight = !string.IsNullOrEmpty(_comment.Text) ? (int)Math.Round(split.Length / 2.0, MidpointRounding.AwayFromZero) : 1;
            VisualWidth = !string.IsNullOrEmpty(_comment.Text) ? (int)(split.OrderByDescending(l => l.Length).First().Length / 10.0) + 1 : 1;
        }

        private void _comment_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(_comment.Text))
            {
                this.ReDraw(this.GetPreferredSize());
            }
        }

        public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
        {
            return visitor.VisitCommentView(this);
        }
    }
}
