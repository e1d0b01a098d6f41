/*
 * Program item type that adds nothing beyond limiting find-and-replace to the text scopes; its
 * constructor passes everything to the base Program.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class Program_TEMP : Program
    {
        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = TextEditing.FindReplaceContentScopeEntryCollection.AllScopesText;

        public Program_TEMP(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
        }
    }
}
