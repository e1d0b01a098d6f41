/*
 * Pairs a default find/replace scope with the scopes offered to choose from. It provides three
 * fixed sets: document or selection, document only, and window or selection. Each set defaults to
 * the first entry of its list.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class EditorFindReplaceScopeEntryCollection : IFindReplaceScopeEntryCollection<FindReplaceScope>
  {
    /// <summary>
    /// Both arguments are stored as given, and neither is checked for null.
    /// </summary>
    public EditorFindReplaceScopeEntryCollection(EditorFindReplaceScopeEntry defaultScope, IEnumerable<EditorFindReplaceScopeEntry> supportedScopes)
    {
      DefaultScope = defaultScope;
      Scopes = supportedScopes;
    }

    public IFindReplaceScopeEntry<FindReplaceScope> DefaultScope { get; }
    public IEnumerable<IFindReplaceScopeEntry<FindReplaceScope>> Scopes { get; }

    public static readonly EditorFindReplaceScopeEntryCollection AllScopes = new EditorFindReplaceScopeEntryCollection(
      EditorFindReplaceScopeEntry.Document,
      new[] { EditorFindReplaceScopeEntry.Document, EditorFindReplaceScopeEntry.Selection });

    public static readonly EditorFindReplaceScopeEntryCollection DocumentOnly = new EditorFindReplaceScopeEntryCollection(
      EditorFindReplaceScopeEntry.Document,
      new[] { EditorFindReplaceScopeEntry.Document });


    public static readonly EditorFindReplaceScopeEntryCollection AllScopesWindow = new EditorFindReplaceScopeEntryCollection(
      EditorFindReplaceScopeEntry.Window,
      new[] { EditorFindReplaceScopeEntry.Window, EditorFindReplaceScopeEntry.Selection });

  }
}
