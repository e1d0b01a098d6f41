/*
 * Plain text program item type that offers the text-only find-and-replace scopes. Its static
 * constructor runs once, before the type is first used, and registers the type with the
 * drag-and-drop manager under the root container group.
 */
using Jalvador.BaseLib;
using Pelrorix.Windows;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public class Program_TEXT : Program
    {
        static Program_TEXT()
        {
            DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(Program_TEXT));
        }

        public override IFindReplaceScopeEntryCollection<FindReplaceContentScope> SupportedContentScopes { get; } = TextEditing.FindReplaceContentScopeEntryCollection.AllScopesText;

        public Program_TEXT(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
        }
    }
}
