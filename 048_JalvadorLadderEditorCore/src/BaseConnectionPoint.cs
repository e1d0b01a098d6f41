/*
 * Connects a source cell view to a destination cell view in the ladder editor, and works out the
 * connection's index, row and column from the views at either end. The rule it uses depends on
 * whether the destination is a block or a branch. For block inputs, the rows stack up from the
 * heights of the earlier inputs' sources, and each height is recalculated first. ReDrawCore draws
 * the add button, in green when the network is in branch mode and BranchModePathExists is set.
 * Subclasses override these position rules for block outputs and branch outputs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.LadderEditorCore
{
	internal class BaseConnectionPoint : IBaseConnectionPoint
	{
		protected CellView _sourceView;
		protected CellView _destinationView;

		public Interfaces.ICellView	CellViewNode
		{
			get
			{
				return DestinationView;
			}
		}

		public virtual int Index
		{
			get
			{
				if (DestinationView is BlockView || DestinationView is BranchView)
				{
                    return _destinationView.IndexOfInput(this);
				}
				return 0;
			}
		}

		public virtual int VisualRow
		{
			get
			{
				if (DestinationView is BlockView)
				{
					int rowOffset = 0;
					// Adds up the visual heights of the sources of every input with a lower index,
					// and an empty input counts as one row. For example, input 2 below inputs of
					// heights 2 and 1 sits 3 rows under the block's row.
					foreach (var cellView in DestinationView.InputConnectionPoints.Where(x => x.Index < Index).ToList())
					{
						if (cellView.SourceView != null)
						{
							((CellView)cellView.SourceView).CalculateHeight();
							rowOffset += cellView.SourceView.VisualHeight;
						}
						else
						{
							rowOffset += 1;
						}
					}
					return DestinationView.VisualRow + rowOffset;
				}
				return SourceView?.VisualRow ?? 0;
			}
		}

		public int VisualColumn
		{
			get
			{
				return SourceView?.VisualColumn ?? 0;
			}
		}

		public virtual int	Row
		{
			get
			{
				if (DestinationView is BlockView)
				{
					// The logical row ignores heights: input 0 is one row below the block's
					// logical row, and input 1 is two rows below.
					return DestinationView.LogicalRow + Index + 1;
				}
				return SourceView?.LogicalRow ?? 0;
			}
		}

		internal virtual int VisualHeight { get; set; }
		internal virtual int LogicalHeight { get; set; }

		public Interfaces.ICellView DestinationView
		{
			get
			{
				return _destinationView;
			}
		}

		public Interfaces.ICellView SourceView
		{
			get
			{
				return _sourceView;
			}
		}

		protected System.Windows.Media.ImageSource	_addButtonImage = ImageHelper.LoadCurrentImageFromResources(IconSet.Add8_Overlay);
		protected System.Windows.Media.ImageSource	_addGreenButtonImage = ImageHelper.LoadCurrentImageFromResources(IconSet.AddGreen8_Overlay);

		internal BaseConnectionPoint(CellView currentView, CellView connecteView = null)
		{
			_sourceView = currentView;
			_destinationView = connecteView;
		}

		public virtual int GetVisualRow()
		{
			if (DestinationView is BranchView)
			{
				return SourceView.VisualRow + 1;
			}
			return SourceView.VisualRow;
		}

		public virtual int GetNextVisualColumn()
		{
			if (DestinationView is BranchView)
			{
				// A branch destination shares the source's last column, so the next column is one
				// less than for an ordinary link.
				return SourceView.VisualColumn + SourceView.VisualWidth - 1;
			}
			return SourceView.VisualColumn + SourceView.VisualWidth;
		}

		public int CalculateHeight(Interfaces.ICellView view)
		{
			if (view == null || view.IsVerticalElement)
			{
				return 0;
			}
			((CellView)view).CalculateHeight();
			// Follows the first input of each view back along the chain and returns the greatest
			// visual height. A null view or a vertical element counts as zero and ends the
			// recursion.
			return Math.Max(view.VisualHeight, CalculateHeight(view.InputConnectionPoints.FirstOrDefault()?.SourceView));
		}

		public virtual int GetLogicalRow()
		{
			if (DestinationView is BranchView)
			{
				return SourceView.LogicalRow + 1;
			}
			if (DestinationView is BlockView)
			{
				return SourceView.LogicalRow - 1;
			}

			return SourceView.LogicalRow;
		}

		public virtual int GetNextLogicalColumn()
		{
			if (DestinationView is BranchView)
			{
				return SourceView.LogicalColumn;
			}
			return SourceView.LogicalColumn + 1;
		}

		internal bool BranchModePathExists { get; set; }

		public virtual int GetPreviousVisualColumn()
		{
			return DestinationView.VisualColumn - SourceView.VisualWidth;
		}

		public virtual int GetPreviousLogicalColumn()
		{
			return DestinationView.LogicalColumn - 1;
		}

		public void ReDrawCore(DrawingContext dc, Size imageSize, double x, double y)
		{
			// In branch mode, only points with BranchModePathExists get the green button and all
			// others draw nothing. For a vertical source the image goes to the right of x,
			// otherwise to its left, and it is centred vertically on y.
			if ((SourceView != null) && (SourceView.NetworkView as NetworkView).IsInBranchMode && BranchModePathExists)
			{
				if (SourceView.IsVerticalElement)
				{
					dc.DrawImage(_addGreenButtonImage, new Rect(x, y - imageSize.Height / 2, imageSize.Width, imageSize.Height));
				}
				else
				{
					dc.DrawImage(_addGreenButtonImage, new Rect(x - imageSize.Width, y - imageSize.Height / 2, imageSize.Width, imageSize.Height));
				}

				return;
			}
			else if (SourceView == null || !(SourceView.NetworkView as NetworkView).IsInBranchMode)
			{
				if ((SourceView != null) && SourceView.IsVerticalElement)
				{
					dc.DrawImage(_addButtonImage, new Rect(x, y - imageSize.Height / 2, imageSize.Width, imageSize.Height));
				}
				else
				{
					dc.DrawImage(_addButtonImage, new Rect(x - imageSize.Width, y - imageSize.Height / 2, imageSize.Width, imageSize.Height));
				}
			}
		}
		/// <summary>
		/// Because of the cast, a view that is not a CellView is stored as null.
		/// </summary>
		public virtual void SetSourceView(Interfaces.ICellView sourceView)
		{
			_sourceView = sourceView as CellView;
		}

		public virtual void SetDestinationView(Interfaces.ICellView destinationView)
		{
			_destinationView = destinationView as CellView;
		}
	}

}
