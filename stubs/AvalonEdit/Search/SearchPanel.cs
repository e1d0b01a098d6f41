// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Search). Callers only name the namespace (a `using`); this
// plain search box, which draws nothing, is what makes the namespace exist.
namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchPanel : System.Windows.Controls.Control
    {
    }
}
