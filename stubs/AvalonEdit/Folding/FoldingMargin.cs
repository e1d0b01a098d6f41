// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Folding): the margin with the folding markers; it keeps its
// brushes and draws nothing.
using System.Windows.Media;

using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingMargin : AbstractMargin
    {
        internal FoldingManager FoldingManager { get; set; }
        public Brush FoldingMarkerBrush { get; set; }
        public Brush FoldingMarkerBackgroundBrush { get; set; }
        public Brush SelectedFoldingMarkerBrush { get; set; }
        public Brush SelectedFoldingMarkerBackgroundBrush { get; set; }
    }
}
