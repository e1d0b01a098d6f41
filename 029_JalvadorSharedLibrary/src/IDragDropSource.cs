/*
 * Starts a drag-and-drop operation from the given WPF dependency object.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IDragDropSource
    {
        void DoDragDrop(DependencyObject source);
    }
}
