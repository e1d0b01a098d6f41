/*
 * Models one numbered output of a block view. Its visual row stacks below the block by the heights
 * of the destinations of lower-indexed outputs, the same rule the base class applies to block
 * inputs.
 */
using System.Linq;

namespace Jalvador.LadderEditorCore
{
	internal class BlockConnectionPoint : BaseConnectionPoint
	{
		int _index = 0;
		public override int Index
		{
			get
			{
				return _index;
			}
		}

		public override int VisualRow
		{
			get
			{
				int rowOffset = 0;
				foreach (var cellViews in SourceView.OutputConnectionPoints.Where(x => x.Index < _index).ToList())
				{
					if (cellViews.DestinationView == null)
					{
						rowOffset += 1;
					}
					else
					{
                        ((CellView)cellViews.DestinationView).CalculateHeight();
						rowOffset += cellViews.DestinationView.VisualHeight;
					}
				}
				return SourceView.VisualRow + rowOffset;
			}
		}

		public override int Row
		{
			get
			{
				// Output 0 is one logical row below the block, whatever the heights.
				return SourceView.LogicalRow + _index + 1;
			}
		}

		public override int GetVisualRow()
		{
			return VisualRow;
		}

		public override int GetLogicalRow()
		{
			return Row;
		}

		public BlockConnectionPoint(CellView currentView, CellView connectedView, int index) : base(currentView, connectedView)
		{
			_index = index;
		}
	}
}
