using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// The find/replace scopes that reach beyond one editor: all open documents and the entire
    /// project.
    /// </summary>
    public class ProjectFindReplaceScopeEntry : EditorFindReplaceScopeEntry
    {
        public static readonly ProjectFindReplaceScopeEntry OpenDocuments = new ProjectFindReplaceScopeEntry(FindReplaceScope.OpenDocuments, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeAllOpenDocuments, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeAllOpenDocumentsDesc);
        public static readonly ProjectFindReplaceScopeEntry EntireProject = new ProjectFindReplaceScopeEntry(FindReplaceScope.EntireProject, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeEntireProject, Jalvador.SharedLibrary.Properties.Localizable.FindReplaceScopeEntireProjectDesc);

        public ProjectFindReplaceScopeEntry(FindReplaceScope scope, string name, string description)
            : base(scope, name, description)
        {
        }
    }
}
