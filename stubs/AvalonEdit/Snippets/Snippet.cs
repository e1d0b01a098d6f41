// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Snippets). Callers only name the namespace (a `using`); this
// empty snippet type is what makes the namespace exist.
namespace ICSharpCode.AvalonEdit.Snippets
{
    public class Snippet
    {
    }
}
