// Stands in for Aga.Controls' ITreeModel (Aga.Controls.Tree): what a tree view asks its model for.
using System.Collections;

namespace Aga.Controls.Tree
{
    public interface ITreeModel
    {
        /// <summary>
        /// The children of the given item; null asks for the top-level items.
        /// </summary>
        IEnumerable GetChildren(object parent);

        bool HasChildren(object parent);
    }
}
