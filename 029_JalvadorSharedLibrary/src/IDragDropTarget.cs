using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// DoDrop must check the effects again, because the data may have changed since DoDragOver ran.
    /// </summary>
    public interface IDragDropTarget
    {
        /// <summary>
        /// Query DragDropEffect from e.Data and set e.Effect accordingly
        /// </summary>
        void DoDragOver(DragEventArgs e);

        /// <summary>
        /// e.Data contains data copied from the data source. Redo the DragDropEffect mask check and only take actions in the Effect that intersects with target DragDropEffect
        /// </summary>
        void DoDrop(DragEventArgs e);
    }
}
