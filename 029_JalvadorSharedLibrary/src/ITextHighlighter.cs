/*
 * Declares highlighting of a text range by start and length, and the background brush used.
 */
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public interface ITextHighlighter
    {
        void Highlight(int start, int length);

        Brush HighlightBackgroundBrush { get; }
    }
}
