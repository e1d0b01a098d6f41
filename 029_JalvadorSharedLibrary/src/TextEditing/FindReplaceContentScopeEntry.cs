/*
 * Named, described content scopes for find/replace, created once as static instances with
 * localized texts. The private constructor makes these seven fields the only entries. Several
 * entries share one scope value: Code, Text and Data all carry FindReplaceContentScope.Code, while
 * CodeAndComments and AllText both carry Everywhere. Entries that share a value therefore differ
 * to the user only by name and description, while the search receives the same scope.
 */
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.TextEditing
{
  public class FindReplaceContentScopeEntry : INameAndDescription, IFindReplaceScopeEntry<FindReplaceContentScope>
  {
    private FindReplaceContentScopeEntry(FindReplaceContentScope scope, string name, string description)
    {
      Scope = scope;
      Name = name;
      Description = description;
    }

    public FindReplaceContentScope Scope { get; }
    public string Name { get; }
    public string Description { get; }

    public static readonly FindReplaceContentScopeEntry Code = new FindReplaceContentScopeEntry(FindReplaceContentScope.Code,
                                                                       Localizable.StrCodeOnly, Localizable.StrCodeOnlyDescription);
    public static readonly FindReplaceContentScopeEntry Comments = new FindReplaceContentScopeEntry(FindReplaceContentScope.Comments,
                                                                       Localizable.StrCommentsOnly, Localizable.StrCommentsOnlyDescription);
    public static readonly FindReplaceContentScopeEntry CodeAndComments = new FindReplaceContentScopeEntry(FindReplaceContentScope.Everywhere,
                                                                       Localizable.StrCodeAndComments, Localizable.StrCodeAndCommentsDescription);
    /// <summary>
    /// Text and Data reuse the Code scope value and differ only in the texts they show.
    /// </summary>
    public static readonly FindReplaceContentScopeEntry Text = new FindReplaceContentScopeEntry(FindReplaceContentScope.Code, Localizable.StrText, Localizable.StrSearchInTextOnly);
    public static readonly FindReplaceContentScopeEntry Data = new FindReplaceContentScopeEntry(FindReplaceContentScope.Code,
                                                                       Localizable.StrData, Localizable.StrSearchInXMLData);
    public static readonly FindReplaceContentScopeEntry Tags = new FindReplaceContentScopeEntry(FindReplaceContentScope.Tags,
                                                                       Localizable.StrTagNames, Localizable.StrSearchInXMLTagNamesOnly);

    public static readonly FindReplaceContentScopeEntry AllText = new FindReplaceContentScopeEntry(FindReplaceContentScope.Everywhere,
                                                                       Localizable.StrAllText, Localizable.StrSearchInAllText);
  }
}
