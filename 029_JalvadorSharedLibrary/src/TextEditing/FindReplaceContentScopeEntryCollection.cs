/*
 * Fixed sets of content-scope choices for code, plain text, XML and a combined set; each set is a
 * default entry plus the entries offered. The private constructor limits the sets to these four
 * static fields.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class FindReplaceContentScopeEntryCollection : IFindReplaceScopeEntryCollection<FindReplaceContentScope>
  {
    private FindReplaceContentScopeEntryCollection(FindReplaceContentScopeEntry defaultScope, IEnumerable<FindReplaceContentScopeEntry> supportedScopes)
    {
      DefaultScope = defaultScope;
      Scopes = supportedScopes;
    }

    public IFindReplaceScopeEntry<FindReplaceContentScope> DefaultScope { get; }
    public IEnumerable<IFindReplaceScopeEntry<FindReplaceContentScope>> Scopes { get; }

    /// <summary>
    /// Code documents default to code and comments together and also offer either one alone.
    /// </summary>
    public static readonly FindReplaceContentScopeEntryCollection AllScopesCode = new FindReplaceContentScopeEntryCollection(
      FindReplaceContentScopeEntry.CodeAndComments,
      new[] { FindReplaceContentScopeEntry.CodeAndComments, FindReplaceContentScopeEntry.Code, FindReplaceContentScopeEntry.Comments });

    /// <summary>
    /// Scopes is null here, not an empty list, so anyone enumerating Scopes must handle null; only
    /// the default AllText entry applies.
    /// </summary>
    public static readonly FindReplaceContentScopeEntryCollection AllScopesText = new FindReplaceContentScopeEntryCollection(
       defaultScope: FindReplaceContentScopeEntry.AllText,
       supportedScopes: null);

    /// <summary>
    /// The XML default is Data, which is not the first entry in the list.
    /// </summary>
    public static readonly FindReplaceContentScopeEntryCollection AllScopesXML = new FindReplaceContentScopeEntryCollection(
       defaultScope: FindReplaceContentScopeEntry.Data,
       supportedScopes: new[] { FindReplaceContentScopeEntry.AllText, FindReplaceContentScopeEntry.Comments, FindReplaceContentScopeEntry.Data, FindReplaceContentScopeEntry.Tags });

    /// <summary>
    /// Lists six of the seven entries; every one except CodeAndComments, with AllText as the
    /// default.
    /// </summary>
    public static readonly FindReplaceContentScopeEntryCollection AllScopes = new FindReplaceContentScopeEntryCollection(
      FindReplaceContentScopeEntry.AllText,
      new[] { FindReplaceContentScopeEntry.AllText,
              FindReplaceContentScopeEntry.Code,
              FindReplaceContentScopeEntry.Comments,
              FindReplaceContentScopeEntry.Text,
              FindReplaceContentScopeEntry.Data,
              FindReplaceContentScopeEntry.Tags });

  }
}
