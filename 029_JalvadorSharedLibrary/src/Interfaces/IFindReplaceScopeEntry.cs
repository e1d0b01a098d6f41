/*
 * A named, described scope entry carrying a scope value of any type, and a collection of such
 * entries with one marked as the default.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface IFindReplaceScopeEntry<TFindReplaceScope> : INameAndDescription
  {
    TFindReplaceScope Scope { get; }
  }

  public interface IFindReplaceScopeEntryCollection<TFindReplaceScope>
  {
    IFindReplaceScopeEntry<TFindReplaceScope> DefaultScope { get; }
    IEnumerable<IFindReplaceScopeEntry<TFindReplaceScope>> Scopes { get; }
  }
}
