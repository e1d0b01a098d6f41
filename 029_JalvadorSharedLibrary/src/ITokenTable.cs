/*
 * Declares a token table: its tokens, tokens grouped by name in a read-only dictionary, a lookup
 * of a modifier mask by name, and of a modifier name by index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Pesents a token table
    /// </summary>
    public interface ITokenTable
    {
        IEnumerable<TokenBase_t> Tokens
        {
            get;
        }

        uint GetModifierMask(string modifierName);

        string GetModifierName(uint modifierIdx);

        ReadOnlyDictionary<string, IEnumerable<TokenBase_t>> TokenGroups
        {
            get;
        }

    }
}
