using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Jalvador.HMI.Support;
using static Jalvador.HMI.Support.Win32;

namespace Jalvador.HMI.Controls
{
	public class TVBTrackBar : ProgressBarBase, IGridCell
	{
		public const int MinThumbWidth = 13;
		public const int MinThumbHeight = 15;	// Thumb dimenstions used when in image-less, horizontal mode.

		/// <summary>
		/// Returned by DefaultSize, so changing it in a subclass changes the initial size of new
		/// controls.
		/// </summary>
		protected Size _DefaultSize = new Size(150, 38);

		private CellLocation _gridCell;
		private Support.Padding _margins;

		private int _tickFrequency = 1;

		private const int SliderGap = 4;

		private int _largeChange = 1;

		private int _smallChange = 1;

		/// <summary>
		/// The picture displayed on the thumb.
		/// </summary>
		protected Image _thumbImage;
		protected bool _thumbImageHasAlpha;
		protected bool _ownThumbImage;
		protected IntPtr _hThumbImage = IntPtr.Zero;

		/// <summary>
		/// The ticks position on the slider/track.
		/// </summary>
		private TickStyle _tickStyle = TickStyle.BottomRight;

		/// <summary>
		/// The thumb position. Only useful when Slider and Thumb have different sizes.
		/// </summary>
		private int _thumbOffset = 0;

		private Size _thumbSize = new Size(13, 25);

		protected ShapeOutlook _thumbShape = ShapeOutlook.Standard;
		protected Color _thumbColor = SystemColors.Control;
		protected int _trackThickness = 5;
		protected bool _showProgress = false;

		// These tracking_* predefined enumerations are for internal use only.
		private const int Tracking_Thumb = 1;
		private const int Tracking_Gap_Dec = 2;
		private const int Tracking_Gap_Inc = 3;
		private Win32.POINT[]	_poly = null;				// Shape of the thumb, if needed
		private int				_trackingMouse = 0;			// 0: not selected, 1: dragging thumb, 2: Gap_Dec, 3: Gap_Inc
		private Point			_mouseGripOffset;			// The position of the cursor when the user presses the left mouse button, in thumb coordinates instead of client area coordinates
		private Timer			_repeatTimer;
		private const int		TickSize = 3, EndTickSize = 4, TickOffset = 2;

		public TVBTrackBar()
		{
			this._paint.NonProgressColor = Utilities.GetDarkerColor(0.02f, SystemColors.Control);
			this._paint.BorderThickness = 1;
			this._paint.Padding = 0;

			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			this.BackColor = Color.Transparent;

			this.TabStop = true;

			UpdateLayout();
		}

		#region Properties

		[Category("TrackBar")]
		protected override Size DefaultSize
		{
			get { return this._DefaultSize; }
		}

		[Category("TrackBar")]
		[Description("Gets or sets a value that specifies the delta between ticks drawn on the control.")]
		[DefaultValue(1)]
		public int TickFrequency
		{
			get { return this._tickFrequency; }
			set
			{
				if (this._tickFrequency != value)
				{
					this._tickFrequency = value;
					if (this._tickStyle != TickStyle.None)
						this.Invalidate();
				}
			}
		}

		[Category("TrackBar")]
		[Description("Gets or sets a value that specifies the number of positions the slider changes in response to mouse clicks or PAGE_UP and PAGE_DOWN keys.")]
		[DefaultValue(1)]
		public int LargeChange
		{
			get { return this._largeChange; }
			set
			{
				if (this._largeChange != value)
				{
					this._largeChange = value;
				}
			}
		}

		[Category("TrackBar")]
		[Description("Gets or sets a value that specifies the number of positions the slider changes in response to keyboard input (ARROW keys).")]
		[DefaultValue(1)]
		public int SmallChange
		{
			get { return this._smallChange; }
			set
			{
				if (this._smallChange != value)
				{
					this._smallChange = value;
				}
			}
		}

		[Category("TrackBar")]
		[Description("Gets or sets a value indicating how to display the tick marks on the track the bar.")]
		[DefaultValue(typeof(int), "1")]
		public TickStyle TickStyle
		{
			get { return this._tickStyle; }
			set
			{
				// This accepts only values from None through Both, which are the values the layout
				// and tick code handle.
				if (value < TickStyle.None || value > TickStyle.Both)
					throw new InvalidEnumArgumentException("TickStyle");

				if (this._tickStyle != value)
				{
					this._tickStyle = value;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Description("Set/get thumb Image")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public Image ThumbImage
		{
			get { return this._thumbImage; }
			set
			{
				if (value != this._thumbImage)
				{
					this._thumbImage = value;
					// The old handle is released only when this control created it, and only
					// before the new handle replaces it.
					if (this._ownThumbImage)
						UnloadHBITMAP(ref this._hThumbImage);
					this._hThumbImage = ImageProvider.GetHBitmap(this._thumbImage, false, out this._thumbImageHasAlpha);
					// Ownership is decided before the fallback below runs. If ImageProvider
					// returns no handle, the handle made by CreateHbitmap is owned and released
					// here and in Dispose; a handle from ImageProvider is not released.
					this._ownThumbImage = this._hThumbImage == IntPtr.Zero;
					if (this._hThumbImage == IntPtr.Zero && this._thumbImage is Bitmap)
						this._hThumbImage = ImageProvider.CreateHbitmap((Bitmap)this._thumbImage, ref this._thumbImageHasAlpha);

					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("TrackBar")]
		public int ThumbWidth
		{
			get { return this._thumbSize.Width; }
			set
			{
				var s = ClampThumbSize(value, this._thumbSize.Height).Width;
				if (this._thumbSize.Width != s)
				{
					this._thumbSize.Width = s;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("TrackBar")]
		public int ThumbHeight
		{
			get { return this._thumbSize.Height; }
			set
			{
				var s = ClampThumbSize(this._thumbSize.Width, value).Height;
				if (this._thumbSize.Height != s)
				{
					this._thumbSize.Height = s;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("TrackBar")]
		public int ThumbOffset
		{
			get { return this._thumbOffset; }
			set
			{
				if (this._thumbOffset != value)
				{
					this._thumbOffset = value;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("TrackBar")]
		[DefaultValue(typeof(Color), "Control")]
		public Color ThumbColor
		{
			get { return this._thumbColor; }
			set
			{
				if (this._thumbColor != value)
				{
					this._thumbColor = value;
					this.Invalidate(this.GetThumbArea());
				}
			}
		}

		[Category("TrackBar")]
		[DefaultValue(typeof(ShapeOutlook), "Standard")]
		public ShapeOutlook ThumbShape
		{
			get { return this._thumbShape; }
			set
			{
				if (this._thumbShape != value)
				{
					this._thumbShape = value;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(5)]
		public int TrackThickness
		{
			get { return this._trackThickness; }
			set
			{
				// A negative thickness is stored as 0, so the layout arithmetic never works with a
				// negative track size.
				int new_val = value <= 0 ? 0 : value;
				if (this._trackThickness != new_val)
				{
					this._trackThickness = new_val;
					this.UpdateLayout();
					this.Invalidate();
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(typeof(Color), "Control")]
		public Color TrackColor
		{
			get { return this._paint.NonProgressColor; }
			set
			{
				if (this._paint.NonProgressColor != value)
				{
					this._paint.NonProgressColor = value;
					this.Invalidate(this._rectTrack);
				}
			}
		}

		[Category("Appearance")]
		[DefaultValue(false)]
		public bool ShowProgress
		{
			get { return this._showProgress; }
			set
			{
				if (this._showProgress != value)
				{
					this._showProgress = value;
					this.Invalidate(this._rectTrack);
				}
			}
		}
		#endregion Properties

		#region IGridCell Members
		
		/// <remarks>The setter should be coded as follows:
		///  if (!((x != null) ? x.Equals(value) : x == value))
		///  {
		///     x = value;
		///     if (GridCellChanged != null)
		///         GridCellChanged(this, EventArgs.Empty);
		///     ControlHelper.InvalidateParentLayout(this);
		///  }
		/// </remarks>
		[Category("Layout")]
		[DefaultValue(typeof(CellLocation), "0,0,0,0")]
		[Description("Set/get the grid cell setting of this element. Used with GridLayout.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public CellLocation GridCell
		{
			get { return this._gridCell; }
			set
			{
				if (!this._gridCell.Equals(value))
				{
					this._gridCell = value;

					if (GridCellChanged != null)
						GridCellChanged(this, EventArgs.Empty);

					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		
		public event EventHandler GridCellChanged;
		
		[Category("Layout")]
		[DefaultValue(typeof(Support.Padding), "0,0,0,0")]
		[Description("Set/get the magins within a grid cell. Used with GridLayout.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public Support.Padding Margins
		{
			get { return this._margins; }
			set
			{
				if (!this._margins.Equals(value))
				{
					this._margins = value;

					if (MarginsChanged != null)
						MarginsChanged(this, EventArgs.Empty);
	
					ControlHelper.InvalidateParentLayout(this);
				}
			}
		}
		
		public event EventHandler MarginsChanged;

		public Size BaseSize { get; set; }
		#endregion IGridCell Members

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			// A resize caused by the parent's grid layout leaves BaseSize alone, so BaseSize only
			// follows sizes set directly.
			if (!ControlHelper.IsParentPerformingLayout(this))
				this.BaseSize = this.Size;
		}


		protected override void OnOrientationChanged(object sender, EventArgs e)
		{
			// Only the drawn thumb is transposed, because an image keeps its own pixel dimensions
			// in either orientation.
			if (this._hThumbImage == IntPtr.Zero)
			{
				// If there's no thumb image, transpose the thumb size dimensions
				int v = this._thumbSize.Width;
				this._thumbSize.Width = this._thumbSize.Height;
				this._thumbSize.Height = v;
			}

			base.OnOrientationChanged(sender, e);
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			// The control size
			Rectangle cr = this.ClientRectangle;
			if (cr.Width <= 0 || cr.Height <= 0)
				return;

			// Adjust the control bounds by the clip rectangle
			cr.X -= e.ClipRectangle.X;
			cr.Y -= e.ClipRectangle.Y;

			// Adjust the clip rect to be at the origin
			Rectangle rcClip = e.ClipRectangle;
			rcClip.X = rcClip.Y = 0;
			// A clip with a zero size falls back to the whole client size, so the canvas is never
			// zero-sized.
			if (rcClip.Width == 0)
				rcClip.Width = cr.Width;
			if (rcClip.Height == 0)
				rcClip.Height = cr.Height;

			// Get a canvas
			var canvas = CanvasCache.GetCanvas(rcClip.Width, rcClip.Height);

			// Get canvas graphics
			var clipped_graphics = canvas.GetGraphics();
			clipped_graphics.Clip = new Region(rcClip);

			// Draw into canvas
			try
			{
				clipped_graphics.Clear(this.BackColor);

				// Initialize the Paint Canvas 
				_pc.Initialize(clipped_graphics);

				// Adjust the rectangles
				Rectangle rSlider = this._rectSlider;
				rSlider.X -= e.ClipRectangle.X;
				rSlider.Y -= e.ClipRectangle.Y;

				Rectangle rTrack = this._rectTrack;
				rTrack.X -= e.ClipRectangle.X;
				rTrack.Y -= e.ClipRectangle.Y;

				if (rSlider.Width > 0 && rSlider.Height > 0)
				{
					// The fill length is the slider length along the orientation minus the border
					// and padding on both sides, so it matches _rectTrack.
					int size = (int)this._paint.Orientation == (int)Orientation.Horizontal ? rSlider.Width : rSlider.Height;
					if (this._paint.BorderThickness > 0)
						size -= this._paint.BorderThickness * 2;
					if (this._paint.Padding > 0)
						size -= this._paint.Padding * 2;

					int progressValue = ValueToSize(Math.Min(this._value, this._maximum), size);
					this._paint.ProgressColor = this.ForeColor;
					if (this._showProgress)
					{
						_pc.dcDrawProgressBar(rSlider, rcClip, 0, progressValue, _paint);
					}
					else
					{
						// Draw border only when non-progressive
						if (this._paint.BorderThickness > 0)
						{
							if (this._paint.BorderStyle == Rendering.RenderingStyle.Classic3D)
							{
								if (this._paint.CornerRadius > 0)
									_pc.dcDrawRounded3DFrame(rSlider, this._paint.CornerRadius, true, this._paint.BorderColor, Color.Empty);
								else
									_pc.dcDrawRect3DFrame(rSlider, this._paint.BorderThickness, true, this._paint.BorderColor, 0.4f, 0.7f);
							}
							else
							{
								// Frame only. No fill!
								if (this._paint.CornerRadius > 0)
									_pc.dcDrawFrame(rSlider, this._paint.BorderThickness, this._paint.CornerRadius, this._paint.BorderColor, Color.Empty, Color.Empty);
								else
									_pc.dcDrawRectFrame(rSlider, this._paint.BorderThickness, this._paint.BorderColor);
							}
						}

						if (rTrack.Width > 0 && rTrack.Height > 0)
						{
							//If we got a track image, use that
							if (this._paint.hTrackImage != IntPtr.Zero)
							{
								int srcSize = (int)this._paint.Orientation == (int)Orientation.Horizontal ? rTrack.Width : rTrack.Height;
								_pc.dcSpanProgressImage(this._paint.hTrackImage, this._paint.TrackImageHasAlpha, this._paint.TrackImage.Width, this._paint.TrackImage.Height, this._paint.Orientation, srcSize, true, rTrack, rcClip);
							}
							else
							{
								// Otherwise use NonProgressColor color or zero alpha
								if (this._paint.NonProgressColor.A > 0)
								{
									// The inner radius shrinks by the border and padding so the
									// fill follows the outer rounded corner. A radius that is zero
									// or below falls back to a plain rectangle.
									int cornerRadius = this._paint.CornerRadius != 0 ? this._paint.CornerRadius - this._paint.BorderThickness - this._paint.Padding : 0;
									if (cornerRadius <= 0)
									{
										_pc.dcFillRect(rTrack.X, rTrack.Y, rTrack.Width, rTrack.Height, this._paint.NonProgressColor);
									}
									else
									{
										// Not sure why +1, but otherwise there appears to be error in GDI+ rendering
										Rectangle rt = rTrack;
										rt.Width += 1;
										rt.Height += 1;
										_pc.dcDrawFrame(rt, 0, cornerRadius, Color.Empty, this._paint.NonProgressColor, Color.Empty);
									}
								}
							}
						}
					}
				}

				Rectangle rThumb = GetThumbArea();
				rThumb.X -= e.ClipRectangle.X;
				rThumb.Y -= e.ClipRectangle.Y;

				// Draw ticks
				DrawTicks(_pc, this._paint.BorderColor, ref rSlider, ref rThumb, ref rTrack, ref rcClip);


				if (this._thumbImage != null)
				{
					// Draw thumb image
					Rectangle rc = Rectangle.Empty;
					rc.Width = this._thumbImage.Width;
					rc.Height = this._thumbImage.Height;
					if (rc.Width != 0 && rc.Height != 0)
					{
						_pc.dcDrawImageAlphaBlend(
							this._hThumbImage
							, this._thumbImageHasAlpha
							, ref rThumb
							, ref rc
							, Color.Empty	// Leave empty if the image has alpha values
						);
					}
				}
				else
				{
					// Draw thumb shape
					if (this._poly == null)
						this._poly = new Win32.POINT[6];

					// Need to used a distinguishable color for the thumb if the user is moving the thumb
					Color colorThumb;
					if (this._trackingMouse == Tracking_Thumb)
						colorThumb = Support.Utilities.GetDestinguishableColor(0.2f, 0.9f, this._thumbColor);
					else
						colorThumb = this._thumbColor;

					Color colorThumbDark = Utilities.GetDarkerColor(0.7f, colorThumb);
					Color colorThumbLight = Utilities.GetLighterColor(0.2f, colorThumb);
					Color colorTrackDark = Utilities.GetDarkerColor(0.3f, colorThumb);

					if (this._thumbShape == ShapeOutlook.Standard)
						_pc.dcDrawStdThumbBar(rThumb, colorTrackDark, colorThumbDark, colorThumbLight, colorThumb, this._tickStyle, this._paint.Orientation, this._poly);
					else
						_pc.dcDrawOvalThumbBar(rThumb, colorTrackDark, colorThumbDark, colorThumb);
				}

				// Dismiss
				_pc.Dismiss();

				// The graphics are disposed before the canvas is copied out. Setting the variable
				// to null stops the finally block from disposing them a second time.
				clipped_graphics.Dispose();
				clipped_graphics = null;

				// Draw into the Canvas to the paint event's graphics
				Rectangle src = e.ClipRectangle;
				canvas.DrawTo(e.Graphics, src.X, src.Y, src.Width, src.Height);
			}
			finally
			{
				// Dismiss runs again in finally so the paint context is released even if drawing
				// throws part way through.
				_pc.Dismiss();
				
				if (clipped_graphics != null)
					clipped_graphics.Dispose();

				if (canvas != null)
					CanvasCache.ReturnCanvas(canvas);
			}
		}


		protected override bool NeedsAlphaBlending()
		{
			var colorThumb = this.ThumbColor;

			// Check slider
			return (colorThumb.A < 255 && this.CornerRadius > 0) || this.TrackColor.A < 255
				// Check thumb
				// No need to check ThumbImage as it can be asummed always Alpha blend capable
				|| this.ThumbColor.A < 255
				|| base.NeedsAlphaBlending();
		}


		#region Position Support

		protected override void InvalidateValueChange(int oldValue, int newValue)
		{
			// The repaint covers both the old and the new thumb positions. It is then stretched
			// across the slider's cross-axis so the track between them is redrawn too.
			Rectangle ri = Rectangle.Union(this.GetThumbArea(oldValue), this.GetThumbArea(newValue));
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				if (ri.Bottom < this._rectSlider.Bottom)
					ri.Height += this._rectSlider.Bottom - ri.Bottom;
				if (ri.Y > this._rectSlider.Y)
				{
					ri.Height += ri.Y - this._rectSlider.Y;
					ri.Y = this._rectSlider.Y;
				}
			}
			else
			{
				if (ri.Right < this._rectSlider.Right)
					ri.Width += this._rectSlider.Right - ri.Right;
				if (ri.X > this._rectSlider.X)
				{
					ri.Width += ri.X - this._rectSlider.X;
					ri.X = this._rectSlider.X;
				}
			}

			Invalidate(ri);
		}


		protected override void UpdateLayout()
		{
			//	   |--tickOff--[tick]--tickOff--|
			//	 __|___________________________|___________________________
			//	|  |                           |                           |
			//	|  |     ------------------    |                           |
			//	|--*-----*                |-*--|--------------------*      |
			//	|  |  <--* trackWidth -->*   <--* thumbWidth -->  |      |
			//	|  |               ------------------     Slider |      |
			//	|  |                           |                           |
			//	 --|---------------------------|---------------------------
			//	   |-tickOff-[tick]-tickOff--|
			//	        <-- trackThickness -->

			// Maximum space between the left/top border of slider and the left/top border of client rectangle
			// as well as the distance between right/bottom border of client rectangle and right/bottom border of slider
			// space between tick and track
			const int space = (SliderGap >= TickSize ? SliderGap : TickSize) + TickOffset;

			// The client area
			this._rectSlider = this.ClientRectangle;

			// Determine the dimension thumb's side that will be exposed to the client area
			int exposeSide = (int)this._paint.Orientation == (int)Orientation.Horizontal ? this.GetThumbHeight() : this.GetThumbWidth();

			// Set two positions: leftOrTop, rightOrBottom which are distances to left/top and right/bottom borders
			// of the client area. The track area is the space in between.
			// From the positions of thumb, calculate the left pos (negative value) and the right pos (positive value)
			// which are the distances from the center line of the track.
			// Negative value of thumb offset keep the tumb toward the left/top;
			// Positive value of offset keep the thumb toward the right/bottom of the control.
			// If offset = 0 then the thumb will appear at the middle of the area between left/top
			// border and right border of the client area.
			int leftOrTop = Math.Min(-exposeSide / 2 + this._thumbOffset, -this._trackThickness / 2);
			// The thumb and the track are split around the centre line. The larger half goes to
			// right/bottom when the size is odd; for example, a thickness of 5 gives -2 and +3.
			// Taking the min and max makes the slider band cover whichever of the thumb or the
			// track reaches further.
			int rightOrBottom = Math.Max((exposeSide - exposeSide / 2 + this._thumbOffset), this._trackThickness - this._trackThickness / 2);
			int hSlider = rightOrBottom - leftOrTop;

			// Is there enough space (hSlider) for a slider with edges (ceiling and floor) and a track area?
			bool hasEnoughSpaceForSlider = (hSlider - this._trackThickness - exposeSide >= space);

			// Determine the pos left (upper) and right(lower) border of the tick marks area.
			if ((this._tickStyle & TickStyle.TopLeft) != TickStyle.None)
			{
				// The empty branch keeps the top/left tick space from being added when the thumb
				// is pushed toward the bottom/right and there is room. In every other case the
				// space is reserved.
				if (this._thumbOffset > 0 && hasEnoughSpaceForSlider)
					// Consider this two cases:
					// 1. thumbOffset < 0 means that the thumb stays to the left or upper of the track and so we have
					// enough space for drawing tickmark
					// 2. hasEnoughSpaceForSlider set to false means we don't have enough space between the left and right
					// borders of the track and thumb if we let thumb stay right at the center so the whole thing looks better
					// if we left the thumb at left position.
				{ }
				else
					leftOrTop -= space;
			}
			if ((this._tickStyle & TickStyle.BottomRight) != TickStyle.None)
			{
				// This mirrors the top/left case: with a negative offset and enough room, no extra
				// bottom/right tick space is reserved.
				if (this._thumbOffset < 0 && hasEnoughSpaceForSlider)
				{ }
				else
					rightOrBottom += space;
			}

			hSlider = rightOrBottom - leftOrTop;
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				// This centres the slider band inside the client area, then moves _rectSlider from
				// the band's top to the track's top edge. After this, _rectSlider holds only the
				// track thickness.
				int di = (this._rectSlider.Height - hSlider) / 2 - leftOrTop - this._trackThickness / 2;
				this._rectSlider.Y += di;
				this._rectSlider.Height = this._trackThickness;
				int thumbWidth = this.GetThumbWidth();
				// Half a thumb is trimmed from each end so a thumb centred on the minimum or
				// maximum still fits inside the client area.
				this._rectSlider.Width -= thumbWidth;
				this._rectSlider.X += thumbWidth / 2;
			}
			else
			{
				int di = (this._rectSlider.Width - hSlider) / 2 - leftOrTop - this._trackThickness / 2;
				this._rectSlider.X += di;
				this._rectSlider.Width = this._trackThickness;
				int thumbHeight = this.GetThumbHeight();
				this._rectSlider.Height -= thumbHeight;
				this._rectSlider.Y += thumbHeight / 2;
			}
			// The track is the slider minus its border and padding. The progress fill and the
			// value mapping use _rectTrack, not _rectSlider.
			this._rectTrack = this._rectSlider;
			if (this._paint.BorderThickness > 0)
				this._rectTrack.Inflate(-this._paint.BorderThickness, -this._paint.BorderThickness);
			if (this._paint.Padding > 0)
				this._rectTrack.Inflate(-this._paint.Padding, -this._paint.Padding);
		}


		protected int GetThumbWidth()
		{
			if (this._thumbImage == null)
				return this._thumbSize.Width;
			return this._thumbImage.Width;
		}


		protected int GetThumbHeight()
		{
			if (this._thumbImage == null)
				return this._thumbSize.Height;
			return this._thumbImage.Height;
		}


		#region Mouse and key utilities

		protected Rectangle GetThumbArea()
		{
			return GetThumbArea(this._value);
		}

		/// <summary>
		/// Get the area occupied by the thumb in the client area coordinate
		/// given a value of the control.
		/// </summary>
		protected Rectangle GetThumbArea(int value)
		{
			// Get the rectangle right on the track
			Rectangle rectThumb = this.ClientRectangle;			// thumb size | thumb bounds
			if (this._thumbImage != null)
			{
				rectThumb.Width = this._thumbImage.Width;
				rectThumb.Height = this._thumbImage.Height;
			}
			else
			{
				if (this._thumbShape == ShapeOutlook.Oval)
				{
					// An oval thumb swaps its stored width and height to match the orientation.
					// Vertical mode uses Height as the width, and horizontal mode uses Width as
					// the height, which makes the result square along both axes.
					rectThumb.Width = this._paint.Orientation == Orientation.Vertical ? this._thumbSize.Height : this._thumbSize.Width;
					rectThumb.Height = (int)this._paint.Orientation == (int)Orientation.Horizontal ? this._thumbSize.Width : this._thumbSize.Height;
				}
				else
				{
					rectThumb.Width = this._thumbSize.Width;
					rectThumb.Height = this._thumbSize.Height;
				}
				// The drawn thumb is held to the minimum sizes for the current orientation and
				// shape even if _thumbSize is smaller. Images keep their own size.
				rectThumb.Size = this.ClampThumbSize(rectThumb.Width, rectThumb.Height);
			}

			int pos;
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				// The value is capped at _maximum before mapping, so the thumb never goes past the
				// track end. The size is reduced by one so the last value maps onto the last pixel
				// instead of one past it.
				pos = ValueToSize(Math.Min(value, this._maximum), this._rectTrack.Width - 1);	// -1 since valueToPos return zero-based value
				rectThumb.X = this._rectTrack.X - rectThumb.Width / 2 + pos;
				rectThumb.Y = this._rectTrack.Y + this._rectTrack.Height / 2 - rectThumb.Height / 2 + this._thumbOffset;
			}
			else
			{
				pos = ValueToSize(Math.Min(value, this._maximum), this._rectTrack.Height - 1);	// -1 since valueToPos return zero-based value
				rectThumb.X = this._rectTrack.X + this._rectTrack.Width / 2 - rectThumb.Width / 2 + this._thumbOffset;
				// Vertical mode measures pos from the bottom, so the minimum sits at the bottom of
				// the track and the maximum at the top.
				rectThumb.Y = this._rectTrack.Y - rectThumb.Height / 2 + (this._rectTrack.Height - pos);
			}

			return rectThumb;
		}

		/// <summary>
		/// Get the area OCCUPIED by the slider and thumb appeared on screen 
		/// including the edges but excluding the rightOrBottom area of the client area.
		/// </summary>
		protected Rectangle GetSliderMouseArea()
		{
			Rectangle rl = this.GetThumbArea();
			Rectangle rt = this._rectSlider;
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				rt.Y = Math.Min(rt.Y, rl.Y);
				rt.Height = Math.Max(rt.Bottom, rl.Bottom) - rt.Y;
			}
			else
			{
				rt.X = Math.Min(rt.X, rl.X);
				rt.Width = Math.Max(rt.Right, rl.Right) - rt.X;
			}

			return rt;
		}


		/// <summary>
		/// Occurs when the left mouse button is clicked.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Any tracking left over from an earlier press, including its repeat timer, is cleared
			// before a new press is handled.
			this.EndTracking();
			Focus();

			if (e.Button == MouseButtons.Left)
			{
				// See if mouse is right on the thumb area
				Rectangle rThumb = this.GetThumbArea();
				if (rThumb.Contains(e.X, e.Y))
				{
					// Keep the mouse offset to the thumb to maintain 
					StartTracking(Tracking_Thumb, e.X - rThumb.X, e.Y - rThumb.Y);
				}
				else
				{
					// Calculate the area OCCUPIED by the slider including the edges but excluding the rightOrBottom area of the client area
					Rectangle rl = this.GetSliderMouseArea();

					if (rl.Contains(e.X, e.Y))
					{
						// Check if clicking on a gap - this is when one of x or y mouse position is
						// greater or less than the the thumb position respectively.
						// Which x or y depends on the Control's Orientation
						int cmd;
						if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
							cmd = rThumb.X > e.X ? Tracking_Gap_Dec : Tracking_Gap_Inc;
						else
							cmd = rThumb.Y > e.Y ? Tracking_Gap_Inc : Tracking_Gap_Dec;

						// Not on the thumb, but on the track; start tracking, using the repeat timer to scroll continuously
						StartTracking(cmd, 0, 0);
						// The first step is applied at once. The timer then repeats it every 500
						// ms until release. Each step reads the current mouse position and stops
						// moving once the thumb has passed the cursor.
						this.Value = LargeChangeFromMouse(e.X, e.Y, ref rThumb);
						if (this._repeatTimer == null)
						{
							this._repeatTimer = new Timer();
							this._repeatTimer.Interval = 500;
							this._repeatTimer.Tick += (s, e1) =>
							{
								var rt = GetThumbArea();
								Point pt = this.PointToClient(Control.MousePosition);
								this.Value = LargeChangeFromMouse(pt.X, pt.Y, ref rt);
							};
							this._repeatTimer.Enabled = true;
						}
					}
				}
			}
			base.OnMouseDown(e);
		}


		private void EndTracking()
		{
			// Calling this invalidate here to remove the color highlighted on the thumb after
			// the user raised the left mouse button.
			// Only necessary if we are using Shape (non-image) thumb
			if (this._trackingMouse == Tracking_Thumb && this._thumbImage == null)
				Invalidate(this.GetThumbArea());

			this._trackingMouse = 0;
			if (this._repeatTimer != null)
			{
				this._repeatTimer.Enabled = false;
				this._repeatTimer.Dispose();
				this._repeatTimer = null;
			}
		}


		private void StartTracking(int type, int gripOffsetX, int gripOffsetY)
		{
			this._trackingMouse = type;

			if (this._trackingMouse == Tracking_Thumb && this._thumbImage == null)
				Invalidate(this.GetThumbArea());

			this._mouseGripOffset.X = gripOffsetX;
			this._mouseGripOffset.Y = gripOffsetY;
		}


		/// <summary>
		/// Occurs when the left mouse button is released.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			EndTracking();
			base.OnMouseUp(e);
		}


		/// <summary>
		/// Occurs when the mouse is moved over the control.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Either Slider or Thumb object is being dragged
			if (this._trackingMouse != 0)
				TrackTo(e.X, e.Y);

			base.OnMouseMove(e);
		}


		private void TrackTo(int x, int y)
		{
			// Do we need to process this?
			if (this._maximum <= this._minimum || this._trackingMouse == 0)
				return;

			int v = this._value;
			Rectangle rThumb = this.GetThumbArea();

			if (this._trackingMouse == Tracking_Thumb)
			{
				// Can we track this? Track thumb with mouse if possible
				if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
				{
					if (this._rectTrack.Width > 0)
					{
						// The scale is in value units per pixel. The early return above ensures
						// the range is positive, and the width check prevents a division by zero.
						double scale = (this._maximum - this._minimum) / (double)this._rectTrack.Width;

						// Work with the offsets on the mouse down, for thumb offset 0, the position half of width
						int d = x - rThumb.X - this._mouseGripOffset.X;
						// Both the mouse delta and the thumb position are relative to the current
						// value, so the result is an offset from _value. Rounding away from zero
						// by 0.5 makes a drag of half a step or more count as a step. For example,
						// with range 100 over a 200-pixel track, scale is 0.5, so d = 3 gives
						// (int)(1.5 + 0.5) = 2 added to the value.
						v = (int)(d * scale + (d > 0 ? +0.5 : -0.5)) + this._value;
					}
				}
				else
				{
					if (this._rectTrack.Height > 0)
					{
						double scale = (this._maximum - this._minimum) / (double)this._rectTrack.Height;

						// Work with the offsets on the mouse down, for thumb offset 0, the position half of width
						int d = rThumb.Y + this._mouseGripOffset.Y - y;
						v = (int)(d * scale + (d > 0 ? +0.5 : -0.5)) + this._value;
					}
				}
				v = ClampValue(v);

			}
			else
				v = LargeChangeFromMouse(x, y, ref rThumb);

			if (v != this._value)
				Value = v;
		}


		/// <summary>
		/// How big the single jump upon a large change triggered by clicking on the track slider
		/// </summary>
		private int LargeChangeFromMouse(int mouseX, int mouseY, ref Rectangle rectThumb)
		{
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				if (this._trackingMouse == Tracking_Gap_Dec)
				{
					// clicking on the left
					if (mouseX < rectThumb.X) return ClampValue(this.Value - this.LargeChange);
				}
				else if (this._trackingMouse == Tracking_Gap_Inc)
				{
					// Clicking on the right
					if (mouseX > rectThumb.Right) return ClampValue(this.Value + this.LargeChange);
				}
			}
			else
			{
				if (this._trackingMouse == Tracking_Gap_Dec)
				{
					// clicking on the bottom
					if (mouseY > rectThumb.Bottom) return ClampValue(this.Value - this.LargeChange);
				}
				else if (this._trackingMouse == Tracking_Gap_Inc)
				{
					// Clicking on the top
					if (mouseY < rectThumb.Y) return ClampValue(this.Value + this.LargeChange);
				}
			}
			return this.Value;
		}


		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			// Losing capture without a mouse-up, for example through a focus change, still stops
			// tracking and the timer.
			if (!Capture)
				this.EndTracking();

			base.OnMouseCaptureChanged(e);
		}


		private Size ClampThumbSize(int sizeX, int sizeY)
		{
			int szX = sizeX, szY = sizeY;
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				// The horizontal standard thumb needs at least 13 by 15. The oval needs 13 on both
				// axes. Vertical mode swaps the axes.
				int min_height = this._thumbShape == ShapeOutlook.Oval ? MinThumbWidth : MinThumbHeight;
				if (szX < MinThumbWidth)
					szX = MinThumbWidth;
				if (szY < min_height)
					szY = min_height;
			}
			else
			{
				int min_width = this._thumbShape == ShapeOutlook.Oval ? MinThumbWidth : MinThumbHeight;
				if (szX < min_width)
					szX = min_width;
				if (szY < MinThumbWidth)
					szY = MinThumbWidth;
			}
			return new Size(szX, szY);
		}

		#endregion Mouse and key utilities

		#endregion Position Support

		#region Unloading support

		protected override void Dispose(bool disposing)
		{
			// This stops the repeat timer so its Tick cannot touch the control after disposal.
			EndTracking();

			base.Dispose(disposing);

			// The base is disposed first, then the handle is released only if this control created
			// it. Clearing the flag prevents a second release on a repeated Dispose.
			if (this._ownThumbImage)
			{
				UnloadHBITMAP(ref this._hThumbImage);
				this._ownThumbImage = false;
			}

		}

		#endregion Unloading support

		#region Trackbar render

		private void DrawTicks(Rendering.PaintContext pc, Color color, ref Rectangle rectSliderArea, ref Rectangle rectThumb, ref Rectangle rectTrack, ref Rectangle clip)
		{
			if (this._tickStyle == TickStyle.None || this._maximum <= this._minimum) return;

			int range = this._maximum - this._minimum;
			bool bot_right_ticks = (this._tickStyle & TickStyle.BottomRight) != TickStyle.None;
			bool top_left_ticks = (this._tickStyle & TickStyle.TopLeft) != TickStyle.None;

			// Outside the client area: considering the orientation of our slider control
			if ((int)this._paint.Orientation == (int)Orientation.Horizontal)
			{
				// Ususal case, tick marks on the top and bottom of the control
				int ybot = 0;

				if (bot_right_ticks)
				{
					ybot = Math.Max(rectSliderArea.Bottom, rectThumb.Bottom) + TickOffset;
					// When the thumb lies wholly above the track with more than 6 pixels between
					// them, the bottom ticks hug the thumb instead of the track.
					if ((rectSliderArea.Top - rectThumb.Bottom) > 6)
						ybot = rectThumb.Bottom + TickOffset;
				}

				int yTop = 0;
				if (top_left_ticks)
				{
					yTop = Math.Min(rectSliderArea.Y, rectThumb.Y) - TickOffset - 1;
					if ((rectThumb.Top - rectSliderArea.Bottom) > 6)
						yTop = rectThumb.Top - TickOffset - 1;
				}
				// Draw top and bottom tick marks
				pc.dcDrawTicks(rectTrack.Left, rectTrack.Right - 1, range, this._tickFrequency, top_left_ticks, yTop, bot_right_ticks, ybot, color, ref clip, _paint.Orientation, TickSize, EndTickSize);
			}
			else
			{
				int xrig = 0;
				if (bot_right_ticks)
				{
					xrig = Math.Max(rectSliderArea.Right, rectThumb.Right) + TickOffset;
					if ((rectSliderArea.X - rectThumb.Right) > 6)
						xrig = rectThumb.Right + TickOffset;

				}

				int xlef = 0;
				if (top_left_ticks)
				{
					xlef = Math.Min(rectSliderArea.X, rectThumb.X) - TickOffset - 1;
					if ((rectThumb.X - rectSliderArea.Right) > 6)
						xlef = rectThumb.X - TickOffset - 1;
				}

				// Draw left and right tick marks
				pc.dcDrawTicks(rectTrack.Y, rectTrack.Bottom - 1, range, this._tickFrequency, bot_right_ticks, xrig, top_left_ticks, xlef, color, ref clip, _paint.Orientation, TickSize, EndTickSize);


			}
		}

		#endregion Trackbar render

		#region Event handlers & delegate

		protected override void OnValueChanged(object sender, EventArgs e)
		{
			base.OnValueChanged(sender, e);
			// Update repaints the invalidated thumb area at once, so the thumb follows the drag
			// without waiting for the message queue.
			this.Update();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Left:
				case Keys.Up:
					// Left and Up lower the value and Right and Down raise it, so on a vertical
					// bar, where the maximum is at the top, Up moves the thumb down. PageUp and
					// PageDown follow the same pattern.
					this.Value -= this._smallChange;
					break;
				case Keys.Right:
				case Keys.Down:
					this.Value += this._smallChange;
					break;
				case Keys.PageUp:
					this.Value -= this._largeChange;
					break;
				case Keys.PageDown:
					this.Value += this._largeChange;
					break;
			}
			base.OnKeyDown(e);
		}

		#endregion Event handlers & delegate
	}
}
