/*
 * Contract for targets that handle WPF drag-over and drop events.
 */
namespace Jalvador.SharedLibrary
{
    using System.Windows;

    public interface IDragDropTarger
    {
        void DoDragOver(DragEventArgs e);
        void DoDrop(DragEventArgs e);
    }
}
