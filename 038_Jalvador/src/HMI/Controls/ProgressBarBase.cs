/*
 * Holds the state of a WinForms progress bar (value range, orientation, padding, border, corner
 * radius, images and custom style) and keeps its visual settings in the shared `_paint` object
 * that the renderer reads. Property setters change that state, then call `UpdateLayout` to
 * recompute the track rectangle and invalidate the control. A value change repaints only the strip
 * between the old and new fill positions, found through `ValueToSize`. Assigned images are turned
 * into GDI bitmap handles, and handles the control created itself are released on replacement and
 * in `Dispose`.
 */
namespace Jalvador.HMI.Controls
{
	public class ProgressBarBase: System.Windows.Forms.Control, IStylable
	{
		#region Construction/destruction
		public ProgressBarBase()
		{
			// The chained assignments give the control's `BackColor` and `ForeColor` the same
			// defaults as the paint parameters.
			_paint.NonProgressColor = this.BackColor = System.Drawing.SystemColors.Control;
			_paint.BorderColor = System.Drawing.SystemColors.ControlDark;

			_paint.ProgressColor = this.ForeColor = System.Drawing.Color.DarkBlue;
        }

		protected override void OnResize(System.EventArgs e)
		{
			// Layout is recomputed on every resize, but repainting happens only when the size
			// differs from the last cached size, so repeated notifications at one size do not
			// redraw.
			UpdateLayout();
			System.Drawing.Size siz = this.Size;
			if (_lastKnownSize.Width != siz.Width || _lastKnownSize.Height != siz.Height)
			{
				Invalidate();
				_lastKnownSize = siz;
			}

			base.OnResize(e);
		}

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
			// Only in designer mode and with a translucent fore or back color, the parent paints
			// its background into this control's graphics. The negative offsets line up the
			// parent's pixels with this control's area.
			if (Jalvador.HMIClient.Program.DesignerMode && NeedsAlphaBlending())
			{
				try
				{
					_pc.Initialize(e.Graphics);
					_pc.InvokeEraseBackground(this.Parent, -this.Left, -this.Top);
				}
				finally {
					// Runs in `finally` so the paint context is released even if the parent's
					// erase throws.
					_pc.Dismiss();
				}
			}
			else
			{
				base.OnPaintBackground(e);
			}
		} // OnPaintBackground

		protected virtual bool NeedsAlphaBlending()
		{
			System.Drawing.Color clr = this.ForeColor;
			// Any alpha below 255 in either color counts as translucent, so the parent background
			// has to show through.
			if (clr.A < 255) return true;

			clr = this.BackColor;
			if (clr.A < 255) return true;

			return false;
		} // NeedsAlphaBlending

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Call the OnPaint method of the base class.
			base.OnPaint(e);
		}

		protected int ClampValue(int value)
		{
			// Setters keep `_minimum <= _maximum`, so the result is always in range: with 0..100,
			// 150 becomes 100 and -5 becomes 0.
			if (value < _minimum) return _minimum;
			if (value > _maximum) return _maximum;
			return value;
		}
		#endregion // Construction/destruction

		#region Regular Properties and Events
		[System.ComponentModel.Category("ProgressBar")]
		public int Value
		{
			get {
                return _value;
            }
			set {
				int v = _value; // save
				_value = ClampValue(value);

				// The comparison uses the clamped value, so assigning 150 when the value is
				// already 100 (max 100) repaints nothing and raises no event.
				if (v != _value)
				{
					// The partial repaint is queued before handlers run, so they see the control
					// already scheduled for redraw.
					InvalidateValueChange(v, _value);
					OnValueChanged(this, System.EventArgs.Empty);
				}
			}
		}

		protected int _value = 40;

		protected virtual void OnValueChanged(object sender, System.EventArgs e)
		{
			System.EventHandler h = ValueChanged;
			if (h != null) h(sender, e);
		}

		[System.ComponentModel.Description("Raised when Value property changed")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public event System.EventHandler ValueChanged;

		[System.ComponentModel.Category("ProgressBar")]
		public int Maximum
		{
			get {
                return _maximum;
            }
			set {
				if (_maximum != value)
				{
					_maximum = value;
					// Lowering the maximum below the minimum drags the minimum down with it.
					// Example: min 50, max 100, value 60, set Maximum to 30, and then min and
					// value both become 30.
					if (_minimum > _maximum)
						_minimum = value;
					// Goes through the `Value` setter, so a clamped value also triggers its
					// partial invalidation and `ValueChanged`.
					this.Value = ClampValue(_value);
                    Invalidate();
				}
			}
		}

		protected int _maximum = 100;

		[System.ComponentModel.Category("ProgressBar")]
		public int Minimum
		{
			get {
                return _minimum;
            }
			set {
				if (_minimum != value)
				{
					_minimum = value;
					// Mirror of `Maximum`: a minimum above the maximum raises the maximum to
					// match.
					if (_maximum < _minimum)
						_maximum = _minimum;
					this.Value = ClampValue(_value);
					Invalidate();
				}
			}
		}
		protected int _minimum;

		[System.ComponentModel.Category("ProgressBar")]
		public System.Windows.Forms.Orientation Orientation
		{
			get {
                return _paint.Orientation;
            }
			set {
				if (_paint.Orientation != value)
				{
					_paint.Orientation = value;
					Invalidate();
					UpdateLayout();
					OnOrientationChanged(this, System.EventArgs.Empty);
				}
			}
        }

		protected virtual void OnOrientationChanged(object sender, System.EventArgs e)
		{
			System.EventHandler h = OrientationChanged;
			if (h != null) h(sender, e);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when Orientation property changed")]
		public event System.EventHandler OrientationChanged;

		[System.ComponentModel.Category("ProgressBar")]
		public int Padding
		{
			get {
				return _paint.Padding;
			}
			set {
				if (_paint.Padding != value)
				{
					// Padding takes space from the track on every side, so the layout must be
					// recomputed before the repaint.
					_paint.Padding = value;
					UpdateLayout();
					Invalidate();
				}
			}
		}

		[System.ComponentModel.Category("Appearance")]
		public int BorderThickness
		{
			get {
				return _paint.BorderThickness;
            }
			set {
				if (_paint.BorderThickness != value)
				{
					_paint.BorderThickness = value;
					UpdateLayout();
					Invalidate();
				}
			}
		}

		[System.ComponentModel.Category("Appearance")]
		public Jalvador.HMI.Controls.Rendering.RenderingStyle BorderStyle
		{
			get {
				return _paint.BorderStyle;
            }
			set {
				if (_paint.BorderStyle != value)
				{
					_paint.BorderStyle = value;
					Invalidate();
				}
			}
		}

		[System.ComponentModel.Category("Appearance")]
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "ControlDark")]
		public System.Drawing.Color BorderColor
		{
			get {
				return _paint.BorderColor;
			}
			set {
				if (_paint.BorderColor != value)
				{
					_paint.BorderColor = value;
					Invalidate();
				}
			}
        }

		/// <summary>
		/// True when the current `hProgressImage` was created here and must be deleted here.
		/// </summary>
		private bool _ownProgressImage;
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get progress indicator Image")]
		[System.ComponentModel.Browsable(true)]
		public System.Drawing.Image ProgressImage
		{
			get {
				return _paint.ProgressImage;
			}
			set {
				if (value != _paint.ProgressImage)
				{
					_paint.ProgressImage = value;
					if (_ownProgressImage)
						UnloadHBITMAP(ref _paint.hProgressImage);
					// Each new image first asks the provider for a handle. A handle returned by
					// the provider is not owned and is never deleted by this control.
					_paint.hProgressImage = Jalvador.HMI.Support.ImageProvider.GetHBitmap(_paint.ProgressImage, false, out _paint.ProgressImageHasAlpha);
					// Ownership is taken only when the provider returned no handle. In that case a
					// bitmap image is converted below into a handle that this control must later
					// delete.
					_ownProgressImage = (_paint.hProgressImage == System.IntPtr.Zero);
					if (_paint.hProgressImage == System.IntPtr.Zero && _paint.ProgressImage is System.Drawing.Bitmap)
					{
						_paint.hProgressImage = Jalvador.HMI.Support.ImageProvider.CreateHbitmap((System.Drawing.Bitmap)_paint.ProgressImage, ref _paint.ProgressImageHasAlpha);
					}

					UpdateLayout();
					Invalidate();
				}
			}
		} // ProgressImage

		/// <summary>
		/// The handle is cleared only when `DeleteObject` succeeds, so a failed delete leaves it
		/// non-zero.
		/// </summary>
		protected static void UnloadHBITMAP(ref nint hBmp)
		{
			if (hBmp != System.IntPtr.Zero)
			{
				if (Jalvador.HMI.Support.Win32.DeleteObject(hBmp)) hBmp = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Same ownership rule as `_ownProgressImage`, applied to `hTrackImage`.
		/// </summary>
		private bool _ownTrackImage;
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get progress indicator track Image")]
		public System.Drawing.Image TrackImage
		{
			get {
				return _paint.TrackImage;
            }
			set {
				if (value != _paint.TrackImage)
				{
					_paint.TrackImage = value;
					if (_ownTrackImage)
						UnloadHBITMAP(ref _paint.hTrackImage);
					_paint.hTrackImage = Jalvador.HMI.Support.ImageProvider.GetHBitmap(_paint.TrackImage, false, out _paint.TrackImageHasAlpha);
					_ownTrackImage = (_paint.hTrackImage == System.IntPtr.Zero);
					if (_paint.hTrackImage == System.IntPtr.Zero && _paint.TrackImage is System.Drawing.Bitmap)
					{
						_paint.hTrackImage = Jalvador.HMI.Support.ImageProvider.CreateHbitmap((System.Drawing.Bitmap)_paint.TrackImage, ref _paint.TrackImageHasAlpha);
					}

					Invalidate();
				}
			}
		} // TrackImage

		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Set/get progress end display type")]
		public bool EndCap
		{
			get {
				return _paint.EndCap;
			}
			set {
				if (value != _paint.EndCap)
				{
					_paint.EndCap = value;
					Invalidate();
				}
			}
        }

		/// <summary>
		/// Get/set corner radius in pixels. THIS IS BORDER'S OUTER CORNER RADIUS
		/// </summary>
		[System.ComponentModel.Description("Border corner radius")]
		[System.ComponentModel.Category("Appearance")]
		public int CornerRadius
		{
			get {
				return _paint.CornerRadius;
			}
			set {
				// Negative radii are stored as 0.
				int v = System.Math.Max(value, 0);
				if (_paint.CornerRadius != v)
				{
					_paint.CornerRadius = v;
					UpdateLayout();
					Invalidate();
				}
			}
		}
		#endregion // Regular Properties and Events

		#region Public IStylable properties
		[System.ComponentModel.Description("Set/get the custom style ID.")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		public virtual string CustomStyle
		{
			get {
                return _customStyle;
            }
			set {
				// A new style ID is applied through the provider before the repaint and the
				// `CustomStyleChanged` event.
				if (_customStyle != value)
				{
					_customStyle = value;
					ApplyStyle();
					Invalidate();
					OnCustomStyleChanged(value);
				}
			}
        }

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Description("Raised when CustomStyle property changed")]
		public event System.EventHandler CustomStyleChanged;

		protected virtual void OnCustomStyleChanged(string style)
		{
			System.EventHandler h = this.CustomStyleChanged;
			if (h != null) h(this, System.EventArgs.Empty);
		}
		#endregion // Public IStylable properties

		#region IStylable implementation
		private string _customStyle;

		public void SetStyleProvider2(StyleProviderDelegate2 styleProvider)
		{
			if (_styleProvider != styleProvider)
			{
				_styleProvider = styleProvider;
				// Changing the provider reapplies the style only when a custom style ID is already
				// set.
				if (_customStyle != null)
					ApplyStyle();
			}
		}
		private StyleProviderDelegate2 _styleProvider;

		public StyleProviderDelegate2 StyleProvider
		{
			get {
				return _styleProvider;
			}
        }
		#endregion IStylable implementation

        private ulong _styledProperties = 0;
		private void ApplyStyle()
		{
			if (_styleProvider != null)
			{
				// Stores the bit mask the provider returns. The third argument is always 0 here.
				_styledProperties = _styleProvider(this, _customStyle, 0);
			}
		}
        #region Protected properties
        /// <summary>
        /// `_pc` is used here only for the designer-mode parent background erase.
        /// </summary>
        internal Rendering.PaintContext	_pc			= new Jalvador.HMI.Controls.Rendering.PaintContext();
		/// <summary>
		/// A single paint-parameter object, shared by reference, that every appearance property
		/// reads and writes.
		/// </summary>
		internal Rendering.Renderer.ProgressPaintParams	_paint	= new Jalvador.HMI.Controls.Rendering.Renderer.ProgressPaintParams();

		protected System.Drawing.Size _lastKnownSize = System.Drawing.Size.Empty;

		protected System.Drawing.Rectangle	_rectSlider = System.Drawing.Rectangle.Empty;
		protected System.Drawing.Rectangle	_rectTrack	= System.Drawing.Rectangle.Empty;

		/// <summary>
		/// `_rectSlider` is the whole client area, and `_rectTrack` is that area inset on each side
		/// by border plus padding. Example: 100x20 with border 1 and padding 2 gives a 94x14 track
		/// at (3,3).
		/// </summary>
		protected virtual void UpdateLayout()
		{
			_rectSlider = this.ClientRectangle;

			_rectTrack = _rectSlider;
			_rectTrack.Inflate(-_paint.BorderThickness - _paint.Padding, -_paint.BorderThickness - _paint.Padding);
			// A control smaller than twice the inset would produce a negative size, so sizes are
			// floored at 0.
			if (_rectTrack.Width < 0) _rectTrack.Width = 0;
			if (_rectTrack.Height < 0) _rectTrack.Height = 0;
		}

		protected virtual void InvalidateValueChange(int oldValue, int newValue)
		{
			System.Drawing.Rectangle rect = this._rectTrack;
			// An empty track has nothing to repaint.
			if (rect.Width == 0 || rect.Height == 0) return;

			Jalvador.HMI.Controls.Rendering.Renderer.SpanT span = Jalvador.HMI.Controls.Rendering.Renderer.SpanT.FromRect(ref rect, _paint.Orientation);
			// Both values become pixel offsets along the track. Example: a 94-pixel track, range
			// 0..100, value 40→60 gives o=38, n=56, so a horizontal bar invalidates 19 pixels
			// starting 38 pixels into the track.
			int o = this.ValueToSize(oldValue, span.Length);
			int n = this.ValueToSize(newValue, span.Length);
			if (o > n)
			{
				// The +1 also covers the boundary pixel on the far side of the changed band.
				span.Start += n; span.Length = o - n + 1;
			}
			else
			{
				span.Start += o; span.Length = n - o + 1;
			}
			if (_paint.hProgressImage != System.IntPtr.Zero)
			{
				int half;
				switch (_paint.Orientation)
				{
					case System.Windows.Forms.Orientation.Horizontal:
						// An image-drawn indicator reaches beyond the fill edge, so the band is
						// widened by half the image's height plus one pixel on both sides.
						half = (_paint.ProgressImage.Height >> 1) + 1;
						span.Length += half << 1; span.Start -= half;
						break;
					case System.Windows.Forms.Orientation.Vertical:
						half = (_paint.ProgressImage.Width >> 1) + 1;
						span.Length += half << 1;
						// In vertical orientation the start is recomputed from the track's extent
						// minus the larger offset, with the extra half-image margin subtracted as
						// well.
						span.Start = rect.X + rect.Height - System.Math.Max(o, n) - half;
						break;
				}
			}
			else
			{
				if (_paint.Orientation == System.Windows.Forms.Orientation.Vertical)
					span.Start = rect.X + rect.Height - System.Math.Max(o, n);
			}

			// Only the coordinate along the orientation axis changes. The band keeps the track's
			// full thickness across.
			span.ApplyTo(ref rect, _paint.Orientation);
			Invalidate(rect);
		}

		protected int ValueToSize(int value, int maxSize) {
			// An empty or inverted range maps every value to 0, which also avoids dividing by
			// zero.
			if (_maximum > _minimum)
			{
				double v = (double)(value - _minimum) / (double)(_maximum - _minimum);
				// Adding 0.5 before truncating rounds to the nearest pixel for non-negative
				// results: 94 × 0.4 = 37.6 gives 38.
				return (int)(maxSize * v + 0.5);
			}
			return 0;
		}
		#endregion Protected properties
		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// Owned handles are deleted whatever the `disposing` flag. Handles from the provider
			// and the images themselves are only dropped, never disposed.
			if (_ownProgressImage)
			{
				UnloadHBITMAP(ref _paint.hProgressImage);
				_ownProgressImage = false;
			}
			_paint.hProgressImage = System.IntPtr.Zero;
			_paint.ProgressImage = null;

			if (_ownTrackImage)
			{
				UnloadHBITMAP(ref _paint.hTrackImage);
				_ownTrackImage = false;
			}
			_paint.hTrackImage = System.IntPtr.Zero;
			_paint.TrackImage = null;

			base.Dispose(disposing);
        }
		#endregion // Dispose
	}
}
