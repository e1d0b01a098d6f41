/*
 * Draws a rounded rectangle with a triangular pointer at one corner around a single child, and
 * lays the child out inside that body. GetBodyRect reserves a strip of PointerLength on one side
 * of the available size, chosen by PointerOrientation and PointerPosition. MeasureOverride adds
 * that strip and twice the border to the child's size, and ArrangeOverride places the child in the
 * body minus the border. OnRender fills and strokes the outline that CreateBalloonGeometry builds
 * from the same body rectangle. All seven properties carry AffectsRender, so changing any of them
 * redraws the balloon.
 */
namespace Jalvador.SharedLibrary
{
	public class BalloonDecorator : System.Windows.Controls.Decorator
	{
		#region Fields
		/// <summary>
		/// For each pointer position, holds a pair of indices into the eight outline points of
		/// CreateBalloonGeometry, read at 2 * position: first the point on the horizontal edge next
		/// to that corner, then the point on the vertical edge. For TopRight (1) the pair is 1, 2,
		/// which is the right end of the top edge and the top end of the right edge.
		/// </summary>
		private static int[] _indxMap = new int[] { 0, 7, 1, 2, 5, 6, 4, 3 };

		public static readonly System.Windows.DependencyProperty BackgroundProperty =
			System.Windows.DependencyProperty.Register("Background",
			typeof(System.Windows.Media.Brush), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(null,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty BorderBrushProperty =
			System.Windows.DependencyProperty.Register("BorderBrush", 
			typeof(System.Windows.Media.Brush), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(null,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty BorderThicknessProperty =
			System.Windows.DependencyProperty.Register("BorderThickness",
			typeof(double), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(1.0,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty PointerLengthProperty =
			System.Windows.DependencyProperty.Register("PointerLength",
			typeof(double), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(10.0,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty CornerRadiusProperty =
			System.Windows.DependencyProperty.Register("CornerRadius",
			typeof(double), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(10.0,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty PointerPositionProperty =
			System.Windows.DependencyProperty.Register("PointerPosition",
			typeof(BalloonPointerPosition), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(BalloonPointerPosition.TopLeft,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender) );

		public static readonly System.Windows.DependencyProperty PointerOrientationProperty =
			System.Windows.DependencyProperty.Register("PointerOrientation",
			typeof(System.Windows.Controls.Orientation), typeof(BalloonDecorator),
			new System.Windows.FrameworkPropertyMetadata(System.Windows.Controls.Orientation.Vertical,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange |
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
		#endregion

		#region Properties

		public System.Windows.Media.Brush Background 
		{
			get { return (System.Windows.Media.Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}

		public System.Windows.Media.Brush BorderBrush 
		{
			get { return (System.Windows.Media.Brush)GetValue(BorderBrushProperty); }
			set { SetValue(BorderBrushProperty, value); }
		}

		public double BorderThickness 
		{
			get { return (double)GetValue(BorderThicknessProperty); }
			set { SetValue(BorderThicknessProperty, value); }
		}
		
		public double PointerLength 
		{
			get { return (double)GetValue(PointerLengthProperty); }
			set { SetValue(PointerLengthProperty, value); } 
		}

		public double CornerRadius 
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public BalloonPointerPosition PointerPosition
		{
			get { return (BalloonPointerPosition)GetValue(PointerPositionProperty); }
			set { SetValue(PointerPositionProperty, value); }
		}

		public System.Windows.Controls.Orientation PointerOrientation
		{
			get { return (System.Windows.Controls.Orientation)GetValue(PointerOrientationProperty); }
			set { SetValue(PointerOrientationProperty, value); }
		}
		#endregion
		

		#region Methods
		/// <summary>
		/// Bit 1 (TopRight) marks the right side and bit 2 (BottomLeft) marks the bottom, so
		/// BottomRight (3) has both bits set; GetBodyRect and CreateBalloonGeometry test these bits
		/// with masks instead of comparing whole values.
		/// </summary>
		public enum BalloonPointerPosition : byte 
		{ 
			TopLeft = 0, 
			TopRight, 
			BottomLeft, 
			BottomRight 
		}
		
		/// <summary>
		/// Returns the part of size left for the body after reserving PointerLength for the
		/// pointer: a Vertical pointer takes a strip on the left or right, a Horizontal one takes a
		/// strip on the top or bottom. For 100x50 with length 10, Vertical and TopRight, the result
		/// is (0, 0, 90, 50); with TopLeft it is (10, 0, 90, 50). Width and height never go below
		/// zero.
		/// </summary>
		private System.Windows.Rect GetBodyRect(System.Windows.Size size)
		{
			double pointerLength = this.PointerLength;
			BalloonPointerPosition ePointerPos = this.PointerPosition;
			System.Windows.Controls.Orientation eOrientation = this.PointerOrientation;

			double spaceLeft = 0, spaceRight = 0, spaceTop = 0, spaceBottom = 0;
			if (eOrientation == System.Windows.Controls.Orientation.Vertical)
			{
				if ((ePointerPos & BalloonPointerPosition.TopRight) == 0)
					 spaceLeft  = pointerLength;
				else spaceRight = pointerLength;
			}
			else
			{
				if ((ePointerPos & BalloonPointerPosition.BottomLeft) == 0)
					 spaceTop    = pointerLength;
				else spaceBottom = pointerLength;
			}
			return new System.Windows.Rect(
				spaceLeft, spaceTop,
				System.Math.Max( 0, size.Width  - ( spaceLeft + spaceRight  )),
				System.Math.Max( 0, size.Height - ( spaceTop  + spaceBottom )));
		}
        #endregion
        
		#region System.Windows.Controls.Decorator Members

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            System.Windows.UIElement child = this.Child;
			double borderThickness = BorderThickness;
						
			if (child != null)
			{
                // The child gets the body shrunk by the full border thickness on every side, which
                // matches the 2 * BorderThickness that MeasureOverride adds, so the child sits
                // inside the stroke.
                System.Windows.Rect arrangeRect = GetBodyRect(arrangeSize);
				arrangeRect.Inflate(-borderThickness, -borderThickness);
				child.Arrange(arrangeRect);
			}
            return arrangeSize;
        }

		/// <summary>
		/// Mirrors GetBodyRect: the child is measured against the constraint minus the pointer
		/// strip and the border, and the desired size adds them back. For a child wanting 80x30,
		/// BorderThickness 1 and a Vertical pointer of 10, the result is 92x32. Without a child,
		/// only the padding and border are reported.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
			double horizontalPadding = 0, verticalPadding = 0;
			
			if (PointerOrientation == System.Windows.Controls.Orientation.Vertical)
				horizontalPadding = PointerLength;
			else
				verticalPadding = PointerLength;

			System.Windows.Size desired = new System.Windows.Size();
			System.Windows.UIElement child = this.Child;
			if( child != null )
			{
				child.Measure(new System.Windows.Size(
					System.Math.Max(0, constraint.Width - ((2 * BorderThickness) + horizontalPadding)),
					System.Math.Max(0, constraint.Height - ((2 * BorderThickness) + verticalPadding))));
				desired.Width += child.DesiredSize.Width;
				desired.Height += child.DesiredSize.Height;
			}

			double borderThickness = BorderThickness;
			desired.Width += (2 * borderThickness) + horizontalPadding;
			desired.Height += (2 * borderThickness) + verticalPadding;
			return desired;
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
		{
			// The outline is built from the full render size. The clip keeps anything that reaches
			// past that size from drawing outside the element, and Pop removes the clip again.
			System.Windows.Rect rect = new System.Windows.Rect(0, 0, RenderSize.Width, RenderSize.Height);
			dc.PushClip(new System.Windows.Media.RectangleGeometry(rect));
			dc.DrawGeometry(Background, new System.Windows.Media.Pen(BorderBrush, BorderThickness), CreateBalloonGeometry(rect));
			dc.Pop();
		}

        #endregion
        
		#region Methods
		/// <summary>
		/// Builds the outline clockwise from eight points, two per edge, where each rounded corner
		/// starts and ends; straight edges and arcs of CornerRadius join them. The two points next
		/// to the pointer corner are first moved onto that corner. One of them then becomes the
		/// tip, pushed PointerLength out into the reserved strip, and the other slides back along
		/// its edge to form the base of the pointer.
		/// </summary>
		private System.Windows.Media.StreamGeometry CreateBalloonGeometry(System.Windows.Rect rect)
		{
			double cornerRadius = this.CornerRadius;
			BalloonPointerPosition pointerPosition = this.PointerPosition;
			System.Windows.Controls.Orientation pointerOrientation = this.PointerOrientation;
			double pointerLength = this.PointerLength;
			double borderThickness = this.BorderThickness;
			
			System.Windows.Rect bodyRect = GetBodyRect(rect.Size);
			// The pen is centred on the path, so shrinking the body by half the border keeps the
			// whole stroke inside the body rectangle.
			bodyRect.Inflate(-borderThickness / 2, -borderThickness / 2);
			// The radius is capped at half the body width and height so opposite arcs never overlap.
			cornerRadius = System.Math.Min(cornerRadius, bodyRect.Width/2);
			cornerRadius = System.Math.Min(cornerRadius, bodyRect.Height/2);
            // Points run clockwise from the left end of the top edge: 0 and 1 lie on the top edge,
            // 2 and 3 on the right, 4 and 5 on the bottom, and 6 and 7 on the left.
            System.Windows.Point[] pnts = new System.Windows.Point[] {
				new System.Windows.Point(bodyRect.Left + cornerRadius,  bodyRect.Top),
				new System.Windows.Point(bodyRect.Right - cornerRadius, bodyRect.Top),
				new System.Windows.Point(bodyRect.Right,                cornerRadius + bodyRect.Top),
				new System.Windows.Point(bodyRect.Right,                bodyRect.Bottom - cornerRadius),
				new System.Windows.Point(bodyRect.Right - cornerRadius, bodyRect.Bottom),
				new System.Windows.Point(bodyRect.Left + cornerRadius,  bodyRect.Bottom),
				new System.Windows.Point(bodyRect.Left,                 bodyRect.Bottom - cornerRadius),
				new System.Windows.Point(bodyRect.Left,                 bodyRect.Top + cornerRadius),
			};

			int secondPointIdx, firstPointIdx;
			int indxMapKey = 2 * (byte)pointerPosition;
			double dxFirstPnt = 0, dyFirstPnt = 0, dxSecondPnt = 0, dyScondPnt = 0;

			// Vertical: the horizontal-edge point becomes the tip and moves sideways, and the
			// vertical-edge point moves along the side by at most half the body height. With size
			// 100x50, length 10, border 1 and TopLeft, the body is (10.5, 0.5, 89, 49); point 0
			// becomes the tip at (0.5, 0.5) and point 7 ends at (10.5, 10.5).
			if (pointerOrientation == System.Windows.Controls.Orientation.Vertical)
			{
				dyFirstPnt = System.Math.Min(pointerLength, bodyRect.Height / 2);
				firstPointIdx  = _indxMap[indxMapKey];
				secondPointIdx = _indxMap[indxMapKey + 1];
				pnts[firstPointIdx].X = pnts[secondPointIdx].X;
				pnts[secondPointIdx].Y = pnts[firstPointIdx].Y;
				dxSecondPnt = pointerLength;
			}
			else
			{
				// Horizontal: the roles swap, so the vertical-edge point becomes the tip, pushed
				// up or down by PointerLength, and the horizontal-edge point moves along the top
				// or bottom edge by at most half the body width.
				dxFirstPnt = System.Math.Min(pointerLength, bodyRect.Width / 2);
				firstPointIdx  = _indxMap[indxMapKey+1];
				secondPointIdx = _indxMap[indxMapKey];
				pnts[firstPointIdx].Y = pnts[secondPointIdx].Y;
				pnts[secondPointIdx].X = pnts[firstPointIdx].X;
				dyScondPnt = pointerLength;
			}

			// The bit tests pick the signs. On the left side the tip moves left; otherwise the
			// base point moves left, back from the right corner. On the top the tip moves up;
			// otherwise the base point moves up from the bottom corner. Negating the offset that
			// is zero for this orientation has no effect.
			if ((pointerPosition & BalloonPointerPosition.TopRight) == 0)
				 dxSecondPnt = -dxSecondPnt;
			else dxFirstPnt  = -dxFirstPnt;
			
			if ((pointerPosition & BalloonPointerPosition.BottomLeft) == 0)
				 dyScondPnt = -dyScondPnt;
			else dyFirstPnt  = -dyFirstPnt;

			// Both points already sit on the corner, so these additions move the tip outward and
			// the base point inward from that corner.
			pnts[firstPointIdx].X += dxSecondPnt;
			pnts[firstPointIdx].Y += dyScondPnt;
			pnts[secondPointIdx].X += dxFirstPnt;
			pnts[secondPointIdx].Y += dyFirstPnt;
			
			// The capped radius is used for every arc, and the arcs sweep clockwise to match the
			// point order.
			System.Windows.Size arcSize = new System.Windows.Size(cornerRadius, cornerRadius);
			
			System.Windows.Media.StreamGeometry region = new System.Windows.Media.StreamGeometry();

			region.FillRule = System.Windows.Media.FillRule.Nonzero;
			using(System.Windows.Media.StreamGeometryContext context = region.Open())
			{
				context.BeginFigure(pnts[0], true, true);
				// Each pass draws one edge with LineTo to its odd point, then the corner to the
				// next even point. Each index pair holds exactly one even index, so only the
				// pointer corner is drawn as a straight line, forming one side of the pointer; the
				// adjacent edge line forms the other side. The figure is closed, so the last
				// segment returns to point 0.
				for(int i = 1; i < 8; i += 2)
				{
					int j = (i + 1) % 8;
					context.LineTo(pnts[i], true, false);
					if(j == firstPointIdx || j == secondPointIdx)
						context.LineTo(pnts[j], true, false);
					else
						context.ArcTo(pnts[j], arcSize, 0, false, System.Windows.Media.SweepDirection.Clockwise, true, false);
				}
			}
			return region;
		}
		#endregion
	}
}
