/*
 * Program item type whose constructor passes everything to the base Program.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class Program_TempFIFO : Program
    {
        public Program_TempFIFO(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
        }

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes
        {
            get
            {
                // Returns null rather than a scope collection, so code reading
                // SupportedContentScopes must allow for null with this type.
                return null;
            }
        }
    }
}
