/*
 * Supplies a maximum line length together with a character encoding.
 */
using System.Text;

namespace Jalvador.SharedLibrary
{
    public interface IMaxCharsPerLineProvider
    {
        int MaxCharsPerLine { get; }
        Encoding CharEncoding { get; }
    }
}
