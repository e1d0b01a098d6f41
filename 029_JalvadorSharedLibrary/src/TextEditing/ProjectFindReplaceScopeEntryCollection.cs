using System.Collections.Generic;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
  /// <summary>
  /// The scopes that the find dialog offers when searching in the project.
  /// </summary>
  public class ProjectFindReplaceScopeEntryCollection : IFindReplaceScopeEntryCollection<FindReplaceScope>
  {
    public ProjectFindReplaceScopeEntryCollection(IFindReplaceScopeEntry<FindReplaceScope> defaultScope, IEnumerable<IFindReplaceScopeEntry<FindReplaceScope>> supportedScopes)
    {
      DefaultScope = defaultScope;
      Scopes = supportedScopes;
    }

    public IFindReplaceScopeEntry<FindReplaceScope> DefaultScope { get; }
    public IEnumerable<IFindReplaceScopeEntry<FindReplaceScope>> Scopes { get; }

    /// <summary>
    /// Every scope, from the selection up to the entire project, which is the default.
    /// </summary>
    public static readonly ProjectFindReplaceScopeEntryCollection AllScopes = new ProjectFindReplaceScopeEntryCollection(
      ProjectFindReplaceScopeEntry.EntireProject,
      new IFindReplaceScopeEntry<FindReplaceScope>[] { EditorFindReplaceScopeEntry.Selection, EditorFindReplaceScopeEntry.Document, ProjectFindReplaceScopeEntry.OpenDocuments, ProjectFindReplaceScopeEntry.EntireProject });
  }
}
