using System;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Every member except FunctionBlocks carries the 16 bit, so any of them passed alone also sets
    /// Symbols; test categories with HasFlag or a mask, not equality.
    /// </summary>
    [Flags]
    public enum IntellisenseComponents
    {
        Symbols = 16,
        /// <summary>
        /// 17 is 16 | 1, so Variables is a subset of Symbols with its own bit 1.
        /// </summary>
        Variables = 17,
        Functions = 18,
        Keywords = 20,
        Constants = 24,
        /// <summary>
        /// 31 is 16 | 1 | 2 | 4 | 8, the union of the members above; FunctionBlocks (32) is not
        /// part of it and must be combined explicitly.
        /// </summary>
        AllSymbols = 31,
        FunctionBlocks = 32,
        /// <summary>Every symbol and the function blocks (this build's own combination).</summary>
        All = AllSymbols | FunctionBlocks,
    }
}
