/*
 * Abstract CellView layer with no members of its own; its constructor forwards every argument
 * unchanged.
 */
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore
{
    internal abstract class VerticalCellView : CellView
    {
        protected VerticalCellView(Cell model, NetworkView networkTopologyView, string id) : base(model, networkTopologyView, id)
        {
        }
    }
}
