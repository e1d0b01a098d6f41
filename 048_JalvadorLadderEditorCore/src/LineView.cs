/*
 * A plain horizontal wire cell in a ladder network view. It draws a line across the middle of the
 * cell. While debugging, the line switches to the excited pen when either side's runtime value
 * parses as true. When not debugging and not feeding a block, it shows an add-element button at
 * its right end and enlarges the button on the hovered row. A single click on that button raises
 * an add request carrying the mask of elements allowed there. When ConnectedToBlock returns a
 * view, that view's mask is used instead.
 */
namespace Jalvador.LadderEditorCore
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using Jalvador.LadderEditorCore.Interfaces;
	using Jalvador.LadderEditorCore.Models;

	internal class LineView : CellView
	{
		private Line          _line;
		private int           _mouseOverRow;

		internal override bool HasNextElementsOnSameRow { get { return true; } }

		internal override bool HasPreviousElementsOnSameRow { get { return true; } }

		public override AddElementMask ElementMaskValue { get { return AddElementMask.Line; } }

		public LineView(Line line, NetworkView networkTopologyView, string id) : base(line, networkTopologyView, id)
		{
			this._line = line;

			// The single output connection point is where the add button is drawn, and it is the
			// index 0 that Click reports.
			_outputConnectionPoints.Add(new BaseConnectionPoint(this, null));
		}

		protected override void ReDrawCore(DrawingContext dc, Size availableSize)
		{
			base.ReDrawCore(dc, availableSize);

			Pen pen = this.IsSelected ? Palette.PenSelected : Palette.PenNormal;

			if (this.IsDebugging)
			{
				var out1 = false;
				// The left value is checked first. If it is missing or does not parse, out1 stays
				// false and the right value is tried, so left "False" with right "True" still
				// gives the excited pen.
				if (_leftValue != null && !String.IsNullOrEmpty(_leftValue.RuntimeValue) && Boolean.TryParse(_leftValue.RuntimeValue, out out1))
				{
					pen = out1 == true ? (this.IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited) : (this.IsSelected ? Palette.PenSelected : Palette.PenNormal);
				}

				if (out1 == false)
				{
					var out2 = false;
					if (_rightValue != null && !String.IsNullOrEmpty(_rightValue.RuntimeValue) && Boolean.TryParse(_rightValue.RuntimeValue, out out2))
					{
						pen = out2 == true ? (this.IsSelected ? Palette.PenExcitedSelected : Palette.PenExcited) : (this.IsSelected ? Palette.PenSelected : Palette.PenNormal);
					}
				}
			}

			// The wire runs at half the available height from Left to Right, and the paddings are
			// drawn on both sides with the same pen.
			dc.DrawLine(pen, new Point(this.Left, this.Top + 0.5f * availableSize.Height), new Point(this.Right, this.Top + 0.5f * availableSize.Height));
			this.DrawPaddingLeft(dc, pen, availableSize);
			this.DrawPaddingRight(dc, pen, availableSize);
		}

		protected override void CreateValueProviders(System.Collections.Generic.IList<Jalvador.SharedLibrary.IProcessVariable> valueProviders)
		{
			base.CreateValueProviders(valueProviders);
			this.CreateLeftValueProvider(valueProviders, ProgramElement);
			this.CreateRightValueProvider(valueProviders, ProgramElement);
		}
		
		protected override void ReDrawOverlayCore(DrawingContext dc, Size availableSize)
		{
			if (!this.IsDebugging && this.ConnectedToBlock() == null)
			{
				var sizeAddImageIcon = this.GetAddImageButtonSize(this._mouseOverRow);

				foreach (var item in this.OutputConnectionPoints)
				{
					if (item != null)
					{
						// A point with a destination sizes its button by that destination's row;
						// otherwise it uses the size for the row under the mouse.
						var size = item.DestinationView != null ? GetAddImageButtonSize(item.DestinationView.VisualRow) : sizeAddImageIcon;
						item.ReDrawCore(dc, size, this.GetRightWithPadding(), (this.Top + 0.5f * availableSize.Height));
					}
				}
			}

		}

		#region Mouse
		internal override void MouseOver(Double x, Double y)
		{
			var preferredSize   = this.GetPreferredSize();
			var middle          = this.Top + this.VisualHeight * preferredSize.Height * 0.5;
			// The row is found by dividing y by the preferred cell height, e.g. y = 45 with height
			// 20 gives row 2.
			this._mouseOverRow  = (int)(y / preferredSize.Height);
			var addImageSize    = this.GetAddImageButtonSize(this._mouseOverRow);

			var cellView = this.ConnectedToBlock();
			// The hit box is the current button size widened by 5 on every side, centred on the
			// right padding edge at the cell's vertical middle.
			this.IsMouseOverAddElement = cellView == null && x >= this.GetRightWithPadding() - addImageSize.Width / 2 - 5 && x <= this.GetRightWithPadding() + addImageSize.Width / 2 + 5 && y >= middle - addImageSize.Height / 2 - 5 && y <= middle + addImageSize.Height / 2 + 5;

			this.IsMouseOverVariable = false;
			base.MouseOver(x, y);
		}

		private Size GetAddImageButtonSize(int i)
		{
			// Enlargement applies only to the row that is both hovered and over the button.
			var isMouseOver = this.IsMouseOverAddElement && this._mouseOverRow == i;
			var w = (isMouseOver ? this._addButtonImageSize.Width  * this._scaleAddButtonImageSize.Width : this._addButtonImageSize.Width);
			var h = (isMouseOver ? this._addButtonImageSize.Height * this._scaleAddButtonImageSize.Height : this._addButtonImageSize.Height);

			return new Size(w, h);
		}

		internal override bool Click(int clickCount, MouseButtonEventArgs e)
		{
			var findUderTheMouse = false;

			if (clickCount == 1 && !this.IsDebugging && this.IsMouseOverAddElement)
			{
				var args = new AddCellArgs()
				{
					Mask = this.GetAddElementMask(),
					ConnectionPointIndex = 0,
				};

				this.OnAddButtonClicked(this, args);

				findUderTheMouse = true;
			}
			// The base handler still runs, and either one handling the click makes the result
			// true.
			return base.Click(clickCount, e) || findUderTheMouse;
		}

		internal override AddElementMask GetAddElementMask()
		{
			var cellView = this.ConnectedToBlock();
            if (cellView == null)
			{
				var connectionPoint = this.OutputConnectionPoints.FirstOrDefault();
				var connectionPoint2 = this.ConnectedToBlockRecursively(connectionPoint);

				var mask =  AddElementMask.Contact | AddElementMask.Coil | AddElementMask.RemoveAfter;
				mask |= AddElementMask.Branch | AddElementMask.PasteFromClipboard;

				// Blocks are offered only when no connection point is found recursively, or the
				// one found has index 0.
				if (connectionPoint2 == null || connectionPoint2.Index == 0)
				{
					mask |= AddElementMask.Block | AddElementMask.ExecuteBlock;
				}

				// Jump and return are offered only when the output leads nowhere or into a rail.
				if (connectionPoint == null || connectionPoint.DestinationView == null || connectionPoint.DestinationView is RailView)
				{
					mask |= AddElementMask.Jump | AddElementMask.Return;
				}


				return mask;
			}
			else
			{
				return cellView.GetAddElementMask();
			}
		}

        internal override bool IsReplacableBy(CellView cellView)
        {
			// Only contacts and coils may take this wire's place.
			return cellView is ContactView || cellView is CoilView;
        }
        #endregion

        #region Visitor
        public override bool CouldAddToLeftSide(ICellView cellView, int index)
		{
			return true;
		}

		public override bool CouldAddToRightSide(ICellView cellView, int index)
		{
			var mask = this.GetAddElementMask();
			// A cell fits on the right only when every bit of its mask is in the allowed mask.
			return ((cellView.ElementMaskValue & mask) == cellView.ElementMaskValue); 
		}
		
		public override T AcceptVisitor<T>(ICellViewVisitor<T> visitor)
		{
			return visitor.VisitLineView(this);
		}
		#endregion
	}
}
