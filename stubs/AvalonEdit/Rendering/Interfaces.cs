// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Rendering): the hooks renderers and colorizers implement.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>Draws behind (or over) the text of a TextView; never called here, since nothing is drawn.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>Changes the elements of a visual line (colours, fonts) while it is built.</summary>
    public interface IVisualLineTransformer
    {
        void Transform(ITextRunConstructionContext context, System.Collections.Generic.IList<VisualLineElement> elements);
    }

    /// <summary>What a colorizer sees while a line is built.</summary>
    public interface ITextRunConstructionContext
    {
        VisualLine VisualLine { get; }
    }

    public enum KnownLayer
    {
        Background,
        Selection,
        Text
    }

    public enum LayerInsertionPosition
    {
        Above
    }

    public enum VisualYPosition
    {
        LineTop,
        LineBottom,
        LineMiddle,
        Baseline
    }
}
