/*
 * Models an output of a branch or rail view, whose index is its position in the source's output
 * list. Each output sits one row below the destination of the output before it. Clearing its
 * destination removes it from the source.
 */
using System.Linq;

namespace Jalvador.LadderEditorCore
{
	internal class BranchConnectionPoint : BaseConnectionPoint
	{
		public override int Index
		{
			get
			{
                return ((CellView)SourceView).IndexOfOutput(this);
			}
		}

		public override int VisualRow
		{
			get
			{
                // The first output keeps a rail's row, or sits one visual row above any other
                // source. Later outputs follow the previous output's destination, so a previous
                // destination at row 4 gives row 5.
                IBaseConnectionPoint connectionPoint = SourceView.OutputConnectionPoints.Where(x => x.Index < Index).LastOrDefault();

                if (connectionPoint == null)
				{
					if (SourceView is RailView)
					{
						return SourceView.VisualRow;
					}
					return SourceView.VisualRow - 1;
				}
				return (connectionPoint.DestinationView?.VisualRow ?? 0) + 1;
			}
		}

		public override int Row
		{
			get
			{
                IBaseConnectionPoint connectionPoint = SourceView.OutputConnectionPoints.Where(x => x.Index < Index).LastOrDefault();
				if (connectionPoint == null)
				{
					if (SourceView is RailView)
					{
						return SourceView.LogicalRow + 1;
					}
					return SourceView.LogicalRow - 1;
				}
				return (connectionPoint.DestinationView?.LogicalRow ?? 0) + 1;
			}
		}

		public override int GetVisualRow()
		{
			return VisualRow;
		}

		public override int GetNextVisualColumn()
		{
			return SourceView.VisualColumn + SourceView.VisualWidth;
		}

		public override int GetNextLogicalColumn()
		{
			// Outputs of a rail start at logical column 0.
			if (SourceView is RailView)
			{
				return 0;
			}
			return SourceView.LogicalColumn + 1;
		}

		public override int GetLogicalRow()
		{
			return Row;
		}

		public override int GetPreviousVisualColumn()
		{
			return DestinationView.VisualColumn - 1;
		}

		public override int GetPreviousLogicalColumn()
		{
			return DestinationView.LogicalColumn - 1;
		}

		public override void SetDestinationView(Interfaces.ICellView destinationView)
		{
			base.SetDestinationView(destinationView);
			// Once it is removed, the indexes of the remaining outputs move down by one, because
			// Index is looked up from the source's output list.
			if (destinationView == null)
			{
                ((CellView)_sourceView).RemoveOutput(this);
			}
		}

		internal BranchConnectionPoint(CellView currentView, CellView connectedView) : base(currentView, connectedView)
		{
		}
	}
}
