/*
 * Draws and drives a scroll bar that lives inside a host control instead of being a window of its
 * own. The host passes it paint, mouse-down, mouse-move and mouse-up calls, and each handler
 * reports whether it consumed the event. AdjustPosition places the bar inside a given space.
 * UpdateScrollParts then turns the bounds, range and page size into button length, thumb length
 * and thumb offset, which drawing, hit testing and dragging all share. Value changes pass through
 * SetScroll, which clamps the value, moves the thumb and raises ScrollChanged. Holding a button or
 * a track area starts a timer that repeats the step at the system keyboard delay and rate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Support;

namespace Jalvador.HMI.Controls {
    /// <summary>
    /// The caller must call AdjustPosition before the bar can draw or be hit, since its bounds
    /// start empty.
    /// </summary>
    public class ScrollBarArea {
        /// <summary>
        /// Raised by FireScrollChanged only after the value has actually changed; a handler that
        /// sets Scroll while it runs is ignored by SetScroll.
        /// </summary>
        public EventHandler ScrollChanged;

        private enum HitArea {
            None, Thumb, DecBtn, IncBtn, DecArea, IncArea,
        }

        /// <summary>
        /// Empty until AdjustPosition sets it; Draw returns early and mouse presses miss while it
        /// has no width or height.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 0, 0);
        private Control _host;
        /// <summary>
        /// Shared brush whose Color Draw overwrites with the system scroll bar colour before each
        /// fill.
        /// </summary>
        private SolidBrush _workBrush;

        volatile private bool _visible = true;
        /// <summary>
        /// Thickness of the bar across its direction; AdjustPosition does nothing while it is zero.
        /// </summary>
        volatile private int _size = 0;
        volatile private bool _isVertical = true;
        private int _minThumbSize = 16;
        private int _maxScroll = 100;
        private int _scroll = 0;
        private int _lineSize = 1;
        private int _pageSize = 16;

        /// <summary>
        /// Cached layout from UpdateScrollParts: button length, thumb position measured from the
        /// end of the decrement button, and thumb length, where a zero thumb length means the track
        /// is too short for a thumb.
        /// </summary>
        private int _btnSize = 0;
        private int _thumbOffset = 0;
        private int _thumbSize = 0;
        /// <summary>
        /// Cleared by each setting that changes layout; only UpdateScrollParts and DoScrollToPixel
        /// set it again.
        /// </summary>
        private bool _scrollPartsValid = false;

        /// <summary>
        /// True only when this instance turned mouse capture on, so OnMouseUp releases capture it
        /// took and leaves any other capture alone.
        /// </summary>
        private bool _myCapture;
        /// <summary>
        /// Distance from the thumb's leading edge to the point where it was grabbed, so a drag
        /// keeps that same spot of the thumb under the pointer.
        /// </summary>
        private int _gripOffset;

        private Timer _timerAutoRepeat;
        /// <summary>
        /// True while the timer waits out the initial delay; the first tick switches it to the
        /// repeat rate.
        /// </summary>
        private bool _timerAutoRepeatWaiting;
        /// <summary>
        /// Part pressed by the current mouse-down, or None when no press is in progress; Draw shows
        /// the pressed part with DFCS_PUSHED.
        /// </summary>
        private HitArea _hit;

        public Rectangle Bounds {
            get { return _bounds; }
        }

        public bool Visible {
            get { return _visible; }
            set {
                if (_visible != value) {
                    _visible = value;
                    InvalidateRect(_bounds);
                }
            }
        }

        public int Size {
            get { return _size; }
            set {
                if (_size != value && value >= 0) {
                    _size = value;
                    _scrollPartsValid = false;
                }
            }
        }

        public bool Vertical {
            get { return _isVertical; }
            set {
                if (_isVertical != value) {
                    _isVertical = value;
                    _scrollPartsValid = false;
                }
            }
        }

        public int MinThumbSize {
            get { return _minThumbSize; }
            set {
                // Values below 4 are raised to 4.
                int v = (value < 4) ? (4) : (value);
                if (_minThumbSize != v) {
                    _minThumbSize = v;
                    _scrollPartsValid = false;
                }
            }
        }

        public int MaxScroll {
            get { return _maxScroll; }
            set {
                int v = (value >= 0) ? (value) : (0);
                if (_maxScroll != v) {
                    _maxScroll = v;
                    _scrollPartsValid = false;
                    // Shrinking the range pulls the value in, e.g. Scroll 80 with MaxScroll set to
                    // 50 becomes 50 and fires ScrollChanged.
                    if (_maxScroll < Scroll) {
                        Scroll = _maxScroll;
                    }
                }
            }
        }

        public int Scroll {
            get { return _scroll; }
            // Clamps to 0..MaxScroll and moves the thumb to match.
            set { SetScroll((value >= 0) ? (Math.Min(value, _maxScroll)) : (0), true); }
        }

        public int LineSize {
            get { return _lineSize; }
            set {
                // A negative step becomes zero, which makes the buttons leave the value unchanged.
                int v = (value >= 0) ? (value) : (0);
                if (_lineSize != v) {
                    _lineSize = v;
                }
            }
        }

        public int PageSize {
            get { return _pageSize; }
            set {
                // A negative page becomes zero; the new page also feeds the thumb length the next
                // time UpdateScrollParts recomputes.
                int v = (value >= 0) ? (value) : (0);
                if (_pageSize != v) {
                    _pageSize = v;
                }
            }
        }

		/// <summary>
		/// find speed where the individual key can be distinguished from the contineous press
		/// </summary>
		private int GetKeyboardSpeed() {
			return SystemInformation.KeyboardSpeed;
		}
		/// <summary>
		/// find delay skipping and individual key is pressed 
		/// </summary>
		private int GetKeyboardDelay() {
			return SystemInformation.KeyboardDelay;
		}

		public ScrollBarArea(SolidBrush workBrush, Control host) {
            _workBrush = workBrush;
            _host = host;

            // One timer serves both button and track auto-repeat; OnRepeatTick reads _hit to know
            // which step to repeat.
            _timerAutoRepeat = new Timer();
            _timerAutoRepeat.Tick += OnRepeatTick;

            // Goes through the setter, so the initial thickness is 32 and the layout is marked
            // stale.
            Size = 32;
        }

        private void UpdateScrollParts() {
            // Does nothing while the cached layout is still valid.
            if (!_scrollPartsValid) {
                _thumbSize = _minThumbSize;
                int size;
                if (Vertical) {
                    int h = _bounds.Height;
                    // Buttons are square and as long as the bar is thick, but each shrinks to half
                    // the length when two full buttons would not fit; size is then the track left
                    // between them.
                    _btnSize = _bounds.Width;
                    if (h < 2 * _btnSize) {
                        _btnSize = h / 2;
                    }
                    size = h - 2 * _btnSize;
                } else {
                    int w = _bounds.Width;
                    _btnSize = _bounds.Height;
                    if (w < 2 * _btnSize) {
                        _btnSize = w / 2;
                    }
                    size = w - 2 * _btnSize;
                }
                // A track no longer than the minimum thumb gets no thumb; otherwise the thumb
                // takes the page's share of the track. A 200-pixel tall, 16-wide bar gives
                // 16-pixel buttons and a 168 track, so with PageSize 16 and MaxScroll 100 the
                // thumb is 16*168/116 = 23 pixels. With MaxScroll 0 the thumb keeps the minimum
                // length.
                if (size <= MinThumbSize) {
                    _thumbSize = 0;
                } else if (_maxScroll > 0) {
                    _thumbSize = Math.Max(_minThumbSize, _pageSize * size / (_maxScroll + _pageSize));
                }
                // Without a thumb the offset is parked at the track end. The thumb length must be
                // set before ToOffset runs, because ToOffset subtracts it.
                if (_thumbSize == 0) {
                    _thumbOffset = size;
                } else {
                    _thumbOffset = ToOffset(_scroll);
                }
                _scrollPartsValid = true;
            }
        }

        public void Draw(Graphics g, Rectangle clipRect) {
            // Skips painting when hidden, when the clip misses the bar, or when the bar has no
            // area.
            if (!Visible || clipRect.IsEmpty || !clipRect.IntersectsWith(_bounds)) {
                return;
            }
            if (_bounds.Height == 0 || _bounds.Width == 0) {
                return;
            }

            // Length of the track not covered by the thumb; with no thumb it is the whole track
            // between the buttons.
            int all = GetScrollArea() + _thumbSize;

            if (Vertical) {
                // Buttons and thumb are drawn with the native frame-control call on the device
                // context. That context must be released in finally before the GDI+ fills below
                // can use the Graphics again.
                IntPtr hdc = g.GetHdc();
                try {
                    // Starts from the full bounds narrowed to the top button, then moves the same
                    // rectangle to the bottom button.
                    Win32.RECT rInVert = new Win32.RECT(_bounds);
                    rInVert.Height = _btnSize;
                    if (clipRect.IntersectsWith(rInVert)) {
                        Win32.DrawFrameControl(hdc, ref rInVert, Win32.DrawFrameControlTypes.DFC_SCROLL,
                            Win32.DrawFrameControlStates.DFCS_SCROLLUP |
                            (_hit == HitArea.DecBtn ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                        );
                    }
                    rInVert.Y = _bounds.Bottom - _btnSize;
                    if (clipRect.IntersectsWith(rInVert)) {
                        Win32.DrawFrameControl(hdc, ref rInVert, Win32.DrawFrameControlTypes.DFC_SCROLL,
                            Win32.DrawFrameControlStates.DFCS_SCROLLDOWN |
                            (_hit == HitArea.IncBtn ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                        );
                    }
                    if (_thumbSize > 0) {
                        Win32.RECT rInThumb = new Win32.RECT(_bounds);
                        rInThumb.Y = _bounds.Y + _btnSize + _thumbOffset;
                        rInThumb.Height = _thumbSize;
                        if (clipRect.IntersectsWith(rInThumb)) {
                            Win32.DrawFrameControl(hdc, ref rInThumb, Win32.DrawFrameControlTypes.DFC_BUTTON,
                                Win32.DrawFrameControlStates.DFCS_BUTTONPUSH |
                                (_hit == HitArea.Thumb ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                            );
                        }
                    }
                } finally {
                    g.ReleaseHdc(hdc);
                }

                // Fills the track either whole, or as two pieces before and after the thumb so the
                // thumb is not painted over.
                _workBrush.Color = SystemColors.ScrollBar;
                if (_thumbSize == 0) {
                    if (all > 0) {
                        g.FillRectangle(_workBrush, _bounds.X, _bounds.Y + _btnSize, _bounds.Width, all);
                    }
                } else {
                    if (_thumbOffset > 0) {
                        g.FillRectangle(_workBrush, _bounds.X, _bounds.Y + _btnSize, _bounds.Width, _thumbOffset);
                    }
                    if (_thumbOffset < all - _thumbSize) {
                        g.FillRectangle(_workBrush,
                            _bounds.X, _bounds.Y + _btnSize + _thumbOffset + _thumbSize, _bounds.Width, all - _thumbOffset - _thumbSize
                        );
                    }
                }
            } else {
                // Same drawing as the vertical branch, with X and width taking the place of Y and
                // height.
                IntPtr hdc = g.GetHdc();
                try {
                    Win32.RECT rInVert = new Win32.RECT(_bounds);
                    rInVert.Width = _btnSize;
                    if (clipRect.IntersectsWith(rInVert)) {
                        Win32.DrawFrameControl(hdc, ref rInVert, Win32.DrawFrameControlTypes.DFC_SCROLL,
                            Win32.DrawFrameControlStates.DFCS_SCROLLLEFT |
                            (_hit == HitArea.DecBtn ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                        );
                    }
                    rInVert.X = _bounds.Right - _btnSize;
                    if (clipRect.IntersectsWith(rInVert)) {
                        Win32.DrawFrameControl(hdc, ref rInVert, Win32.DrawFrameControlTypes.DFC_SCROLL,
                            Win32.DrawFrameControlStates.DFCS_SCROLLRIGHT |
                            (_hit == HitArea.IncBtn ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                        );
                    }
                    if (_thumbSize > 0) {
                        Win32.RECT rInThumb = new Win32.RECT(_bounds);
                        rInThumb.X = _bounds.X + _btnSize + _thumbOffset;
                        rInThumb.Width = _thumbSize;
                        if (clipRect.IntersectsWith(rInThumb)) {
                            Win32.DrawFrameControl(hdc, ref rInThumb, Win32.DrawFrameControlTypes.DFC_BUTTON,
                                Win32.DrawFrameControlStates.DFCS_BUTTONPUSH |
                                (_hit == HitArea.Thumb ? Win32.DrawFrameControlStates.DFCS_PUSHED : 0)
                            );
                        }
                    }
                } finally {
                    g.ReleaseHdc(hdc);
                }

                _workBrush.Color = SystemColors.ScrollBar;
                if (_thumbSize == 0) {
                    if (all > 0) {
                        g.FillRectangle(_workBrush, _bounds.X + _btnSize, _bounds.Y, all, _bounds.Height);
                    }
                } else {
                    if (_thumbOffset > 0) {
                        g.FillRectangle(_workBrush, _bounds.X + _btnSize, _bounds.Y, _thumbOffset, _bounds.Height);
                    }
                    if (_thumbOffset < all - _thumbSize) {
                        g.FillRectangle(_workBrush,
                            _bounds.X + _btnSize + _thumbOffset + _thumbSize, _bounds.Y, all - _thumbOffset - _thumbSize, _bounds.Height
                        );
                    }
                }
            }
        }

        public bool OnMouseDown(object sender, MouseEventArgs e) {
            // Returns true for any press inside the bounds, even one that hits no part, so the
            // host treats the press as consumed.
            if (_bounds.Contains(e.X, e.Y)) {
                _hit = HitArea.None;
                if (Vertical) {
                    // Points before y1 hit the decrement button and points after y2 hit the
                    // increment button. The track between them is split by the thumb into
                    // page-back, thumb and page-forward areas. With no thumb, a press on the track
                    // hits nothing.
                    int y1 = _bounds.Y + _btnSize;
                    int y2 = _bounds.Bottom - _btnSize;
                    if (e.Y < y1) {
                        _hit = HitArea.DecBtn;
                    } else if (e.Y > y2) {
                        _hit = HitArea.IncBtn;
                    } else if (_thumbSize > 0) {
                        if (_thumbOffset > 0 && e.Y >= y1 && e.Y < y1 + _thumbOffset) {
                            _hit = HitArea.DecArea;
                        } else if (e.Y >= y1 + _thumbOffset + _thumbSize) {
                            _hit = HitArea.IncArea;
                        } else {
                            _hit = HitArea.Thumb;
                            _gripOffset = e.Y - (_bounds.Y + _btnSize + _thumbOffset);
                        }
                    }
                } else {
                    // The horizontal hit test mirrors the vertical one along X.
                    int x1 = _bounds.X + _btnSize;
                    int x2 = _bounds.Right - _btnSize;
                    if (e.X < x1) {
                        _hit = HitArea.DecBtn;
                    } else if (e.X > x2) {
                        _hit = HitArea.IncBtn;
                    } else if (_thumbSize > 0) {
                        if (_thumbOffset > 0 && e.X >= x1 && e.X < x1 + _thumbOffset) {
                            _hit = HitArea.DecArea;
                        } else if (e.X >= x1 + _thumbOffset + _thumbSize) {
                            _hit = HitArea.IncArea;
                        } else {
                            _hit = HitArea.Thumb;
                            _gripOffset = e.X - (_bounds.X + _btnSize + _thumbOffset);
                        }
                    }
                }
                if (_hit != HitArea.None) {
                    // Only buttons and track areas auto-repeat, while the thumb is dragged
                    // instead. KeyboardDelay runs 0 to 3, so the first repeat waits 250 to 1000
                    // ms.
                    if (_hit != HitArea.Thumb) {
						//0.5 second
						_timerAutoRepeat.Interval = 250 + GetKeyboardDelay() * 250;
						_timerAutoRepeatWaiting = true;
                        _timerAutoRepeat.Enabled = true;
                    }
                    // Capture keeps mouse-move and mouse-up events coming to the host while the
                    // pointer leaves the bar.
                    StartMouseCapture((Control) sender);
                }
                Invalidate(_hit);
                return true;
            }
            return false;
        }

        private void InvalidateRect(Rectangle r) {
            _host.Invalidate(r);
        }

        /// <summary>
        /// Repaints only the pressed part so its pushed look appears or clears.
        /// </summary>
        private void Invalidate(HitArea area) {
            if (Vertical) {
                if (area == HitArea.DecBtn) {
                    InvalidateRect(new Rectangle(_bounds.X, _bounds.Y, _bounds.Width, _btnSize));
                } else if (_hit == HitArea.IncBtn) {
                    InvalidateRect(new Rectangle(_bounds.X, _bounds.Bottom - _btnSize, _bounds.Width, _btnSize));
                } else if (_hit == HitArea.Thumb) {
                    InvalidateRect(new Rectangle(_bounds.X, _bounds.Y + _btnSize + _thumbOffset, _bounds.Width, _thumbSize));
                }
            } else {
                if (area == HitArea.DecBtn) {
                    InvalidateRect(new Rectangle(_bounds.X, _bounds.Y, _btnSize, _bounds.Height));
                } else if (_hit == HitArea.IncBtn) {
                    InvalidateRect(new Rectangle(_bounds.Right - _btnSize, _bounds.Y, _btnSize, _bounds.Height));
                } else if (_hit == HitArea.Thumb) {
                    InvalidateRect(new Rectangle(_bounds.X + _btnSize + _thumbOffset, _bounds.Y, _thumbSize, _bounds.Height));
                }
            }
        }

        public void Invalidate() {
            InvalidateRect(_bounds);
        }

        private void StartMouseCapture(Control control) {
            if (!control.Capture) {
                control.Capture = true;
                _myCapture = control.Capture; // just in case of bad OS, etc.
            }
        }

        private void OnRepeatTick(object sender, EventArgs e) {
			// The first tick ends the initial delay and switches to the repeat rate. KeyboardSpeed
			// 0 to 31 maps to 2.5 to 30 repeats per second, so 0 gives 1000/2.5 = 400 ms and 31
			// gives 1000/30, about 33 ms. Every tick, the first included, applies one step.
			if (_timerAutoRepeatWaiting) {
				_timerAutoRepeat.Enabled = false;
				_timerAutoRepeat.Interval = (int)(1000f / (2.5f + (25f + 2.5f) * GetKeyboardSpeed() / 31));
				_timerAutoRepeat.Enabled = true;
				_timerAutoRepeatWaiting = false;
			}
            DoScroll(_hit);
        }

        public bool OnMouseUp(object sender, MouseEventArgs e) {
            if (_hit == HitArea.None) {
                return false;
            }
            // Stops repeating first, then releases capture only if this instance took it.
            _timerAutoRepeat.Enabled = false;
			Control host = (Control) sender;
			if (host.Capture && _myCapture) {
				host.Capture = _myCapture = false;
			}

            // Applies a final step on release, so a quick click moves one line or page even before
            // the timer fires; for the thumb, DoScroll leaves the value unchanged.
            DoScroll(_hit);
            Invalidate(_hit);
            _hit = HitArea.None;
            return true;
        }

        public bool OnMouseMove(object sender, MouseEventArgs e) {
            // Reads the host's capture, so a drag keeps going while the pointer is outside the
            // bounds.
            bool captured = _host.Capture; // from HMIScreenCanvas
            if (_bounds.Contains(e.X, e.Y) || captured) {
                if (_hit != HitArea.None) {
                    if (_hit == HitArea.Thumb) {
                        int thumbPos;
                        if (Vertical) {
                            // New thumb offset relative to the track start, keeping the grab point
                            // under the pointer; DoScrollToPixel clamps it to the track.
                            thumbPos = e.Y - _gripOffset - _bounds.Y - _btnSize;
                        } else {
                            thumbPos = e.X - _gripOffset - _bounds.X - _btnSize;
                        }
                        int oldThumbOffset = _thumbOffset;
                        DoScrollToPixel(thumbPos);
                        // The value is derived from the moved thumb and set with moveThumb false,
                        // since the thumb is already where the pointer put it.
                        if (oldThumbOffset != _thumbOffset) {
                            SetScroll(ToValue(_thumbOffset), false);
                        }
                    }
                    return true;
                }
            }
            // When the pointer is outside the bar without capture, the press is dropped and the
            // part's pushed look is cleared.
            if (!captured && _hit != HitArea.None) {
                if (_hit != HitArea.Thumb) {
                    Invalidate(_hit);
                }
                _hit = HitArea.None;
            }
            return false;
        }

        private void DoScroll(HitArea hit) {
            // Steps by a line or a page from the current value; any other part leaves the value as
            // is, so SetScroll does nothing. SetScroll clamps overshoot, e.g. Scroll 5 minus
            // PageSize 16 becomes 0.
            int value = _scroll;
            switch (hit)
            {
                case HitArea.DecBtn: value -= _lineSize; break;
                case HitArea.IncBtn: value += _lineSize; break;
                case HitArea.DecArea: value -= _pageSize; break;
                case HitArea.IncArea: value += _pageSize; break;
            }
            SetScroll(value, true);
        }

        private int ToOffset(int scroll) {
            // Maps a value to a thumb offset across the free track, rounding up. A 200-pixel bar
            // with 16-pixel buttons and a 23-pixel thumb has a free track of 145, so value 50 of
            // 100 gives ceil(72.5) = 73. A zero range puts the thumb at 0.
            int size = Vertical ? _bounds.Height : _bounds.Width;
            return (_maxScroll == 0) ? (0) : ((int)Math.Ceiling(
                scroll * (size - 2.0f * _btnSize - _thumbSize) / _maxScroll
            ));
        }

        /// <summary>
        /// The inverse of ToOffset, also rounding up: offset 73 of 145 with range 100 gives
        /// ceil(50.34) = 51.
        /// </summary>
        private int ToValue(int offset) {
            int size = Vertical ? _bounds.Height : _bounds.Width;
            return (int) Math.Ceiling(
                offset * _maxScroll / (size - 2.0f * _btnSize - _thumbSize)
            );
        }

        #region Scroll

        /// <summary>
        /// Set only while ScrollChanged handlers run.
        /// </summary>
        private bool _inSetScrollFire;

        private void SetScroll(int scroll, bool moveThumb) {
            // Any SetScroll during a ScrollChanged handler, including through the Scroll setter,
            // is dropped rather than deferred.
            if (_inSetScrollFire) { // protect from rogue InvaliteRect's and inner SetScroll's
                return;
            }
            if (scroll < 0) {
                scroll = 0;
            } else if (scroll > _maxScroll) {
                scroll = _maxScroll;
            }
            // Unchanged values fire nothing. The thumb moves only when the rounded offset differs,
            // and _scroll is updated before the event so handlers read the new value.
            if (_scroll != scroll) {
                _scrollPartsValid = false;
                if (moveThumb) {
                    int newOffset;
                    if ((newOffset = ToOffset(scroll)) != ToOffset(_scroll)) {
                        DoScrollToPixel(newOffset);
                    }
                }
                _scroll = scroll;
                FireScrollChanged();
            }
        }

        private void FireScrollChanged() {
            // The flag is cleared in finally so a throwing handler does not block later changes.
            if (ScrollChanged != null) {
                try {
                    _inSetScrollFire = true;
                    ScrollChanged(this, EventArgs.Empty);
                } finally {
                    _inSetScrollFire = false;
                }
            }
        }

        private int GetScrollArea() {
            // Free track length the thumb can travel, used as the upper bound for its offset.
            return (Vertical ? _bounds.Height : _bounds.Width) - 2 * _btnSize - _thumbSize;
        }

        private void DoScrollToPixel(int thumbOffset) {
            // Clamps the offset to 0..free track, then repaints the span covering both the old and
            // the new thumb; moving a 23-pixel thumb from 10 to 30 repaints 43 pixels starting at
            // 10.
            int offset = thumbOffset;
            if (thumbOffset < 0) {
                offset = 0;
            }
            int size = GetScrollArea();
            if (offset > size) {
                offset = size;
            }
            if (offset != _thumbOffset) {
                int thumbOffsetMin = Math.Min(_thumbOffset, offset);
                int thumbOffsetMax = Math.Max(_thumbOffset, offset);
                _thumbOffset = offset;
                if (Vertical) {
                    InvalidateRect(new Rectangle(_bounds.X,
                        _bounds.Y + _btnSize + thumbOffsetMin, _bounds.Width, _thumbSize + thumbOffsetMax - thumbOffsetMin
                    ));
                } else {
                    InvalidateRect(new Rectangle(
                        _bounds.X + _btnSize + thumbOffsetMin, _bounds.Y, _thumbSize + thumbOffsetMax - thumbOffsetMin, _bounds.Height
                    ));
                }
                // Marks the layout valid again after SetScroll cleared it, since only the offset
                // moved.
                _scrollPartsValid = true;
            }
        }

        #endregion

        public void AdjustPosition(Rectangle space, bool switchSide) {
            // A zero Size leaves both the bounds and the layout untouched.
            if (Size > 0) {
                if (Vertical) {
                    // The bar hugs the right or bottom edge of the space, or the left or top edge
                    // when switchSide is set, and spans the full other dimension.
                    if (switchSide) {
                        _bounds = new Rectangle(space.X, space.Y, Size, space.Height);
                    } else {
                        _bounds = new Rectangle(space.Right - Size, space.Y, Size, space.Height);
                    }
                } else {
                    if (switchSide) {
                        _bounds = new Rectangle(space.X, space.Y, space.Width, Size);
                    } else {
                        _bounds = new Rectangle(space.X, space.Bottom - Size, space.Width, Size);
                    }
                }
                // Layout is recomputed only when a setting or SetScroll has marked it stale;
                // assigning new bounds here does not mark it.
                UpdateScrollParts();
            }
        }
    }
}
