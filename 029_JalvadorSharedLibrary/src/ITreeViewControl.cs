/*
 * Declares a tree view control that finds a node by name.
 */
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public interface ITreeViewControl
    {
        TreeViewItem GetNode(string name);
    }
}
