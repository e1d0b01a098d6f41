/*
 * Pairs a FindReplaceScope value with a display name and description taken from the Localizable
 * resources, for offering find-and-replace scope choices. Three shared read-only instances cover
 * selection, whole document and current window. Their texts are read once, when the type is first
 * initialized, and stay fixed after that. Other entries can be built with the public constructor.
 */
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class EditorFindReplaceScopeEntry : IFindReplaceScopeEntry<FindReplaceScope>
    {
        public static readonly EditorFindReplaceScopeEntry Selection = new EditorFindReplaceScopeEntry(FindReplaceScope.Selection, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeSelection, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeSelectionDesc);
        public static readonly EditorFindReplaceScopeEntry Document = new EditorFindReplaceScopeEntry(FindReplaceScope.Document, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeDocument, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeDocumentDesc);
        /// <summary>
        /// Window takes the general current-window strings, where the other two entries use
        /// scope-specific ones.
        /// </summary>
        public static readonly EditorFindReplaceScopeEntry Window = new EditorFindReplaceScopeEntry(FindReplaceScope.Window, Jalvador.SharedLibrary.Properties.Localizable.StrCurrentWindow, Jalvador.SharedLibrary.Properties.Localizable.StrSearchInCurrentWindow);

        public EditorFindReplaceScopeEntry(FindReplaceScope scope, string name, string description)
        {
            Scope = scope;
            Name = name;
            Description = description;
        }

        public FindReplaceScope Scope { get; }
        public string Name { get; }
        public string Description { get; }
    }
}
