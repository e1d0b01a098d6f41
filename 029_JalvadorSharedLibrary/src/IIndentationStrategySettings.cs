/*
 * Read-only editor formatting settings: three automatic indent and spacing switches and three
 * integer widths, released through Dispose.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IIndentationStrategySettings : IDisposable
    {
        bool AutoTabOnEnter { get; }
        bool AutoFormatWhiteSpaces { get; }
        bool AutoIndentWholeScope { get; }
        int MaxCharsPerLine { get; }
        int TabWidth { get; }
        int CodeStartColumn { get; }
    }
}
