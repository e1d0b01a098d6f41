/*
 * Splits an overlong line against a width limit and reports the resulting line count.
 */
namespace Jalvador.SharedLibrary
{
    public interface ILineSplitter
    {
        string SplitLongLines(string line, IMaxCharsPerLineProvider maxCharsPerLine, out int lineCount);
    }
}
