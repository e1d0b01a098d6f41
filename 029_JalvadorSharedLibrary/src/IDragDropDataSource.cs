using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The returned effects are the only operations the target may carry out.
    /// </summary>
    public interface IDragDropDataSource
    {
        /// <summary>
        /// Fill data into the dataObject, indicate what operations are available from this data source
        /// </summary>
        DragDropEffects FillDragData(IDataObject dataObject);
    }
}
