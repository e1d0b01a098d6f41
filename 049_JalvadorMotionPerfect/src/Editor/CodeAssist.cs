/*
 * Declares three small editor contracts: splitting long lines to a width taken from a provider,
 * filtering code-line elements, and supplying that maximum width.
 */
namespace Jalvador.MotionPerfect.Editor
{
    using System.Windows;
    using System.Windows.Controls;
    using ICSharpCode.AvalonEdit;
    using ICSharpCode.AvalonEdit.Document;
    using ICSharpCode.AvalonEdit.CodeCompletion;
    using Jalvador.UI;
    using ICSharpCode.AvalonEdit.Rendering;
    using Jalvador.SharedLibrary;

    public interface ILineSplitter
    {
        /// <summary>
        /// Returns the split text and reports through lineCount how many lines it holds.
        /// </summary>
        string SplitLongLines(string line, IMaxCharsPerLineProvider maxCharsPerLine, out int lineCount);
    }

    public interface ICodeElementFilter 
    {
        bool FilterElement(CodeLineElement element);
    }

    public interface IMaxCharsPerLineProvider
    {
        int MaxCharsPerLine { get; }
    }

}
