// Stands in for Aga.Controls' TreeList (Aga.Controls.Tree): the tree list view. A plain stand-in control; the
// program names only its type (the About box lists its assembly).
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeList : ListView
    {
    }
}
