/*
 * Shows a bitmap selected by an integer state over the parent's background, painting that
 * background by reflection as the area buttons do. BmpAreaIndicator maps state values to bitmaps
 * cut by CaseFormBase.LoadImagePart, repaints and raises StateChanged when State changes.
 * BmpAreaKeyControl splits that indicator into three equal vertical areas and overlays a hover or
 * pressed bitmap on the area under the pointer. Releasing the mouse while still over the control
 * sets State to that area's index, 0 to 2. BmpAreaToggleButton builds on BmpAreaButtonBase and
 * flips a checked flag on each release inside its bounds.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Jalvador.HMI.Casing
{
    public class BmpAreaIndicator : Control
    {
        MethodInfo _miOnPaintBackground;

        /// <summary>
        /// The state starts at -1. Unless a bitmap is registered for -1, only the background is
        /// drawn.
        /// </summary>
        int _state = -1;
        /// <summary>
        /// Bitmaps are keyed by state value; a state without an entry draws nothing over the
        /// background.
        /// </summary>
        Dictionary<int, Bitmap> _imgs = new Dictionary<int, Bitmap>(2);

        public BmpAreaIndicator()
        {
            this.DoubleBuffered = true;
        }

        public int State
        {
            get { return _state; }
            set
            {
                // Assigning the current value neither repaints nor raises StateChanged.
                if (_state != value)
                {
                    _state = value;
                    this.Invalidate();
                    // The handler is copied to a local before the null check, so an unsubscribe
                    // between the check and the call cannot turn it null.
                    var handler = StateChanged;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler StateChanged;

        public void SetImage(int state, Image image, Rectangle location)
        {
            // This replaces any bitmap already stored for the same state. It does not trigger a
            // repaint.
            _imgs[state] = CaseFormBase.LoadImagePart(image, location);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Control parent = this.Parent;
            if (parent != null)
            {
                if (_miOnPaintBackground == null)
                {
                    // As in BmpAreaButtonBase, the method is cached per parent type and reset in
                    // OnParentChanged.
                    _miOnPaintBackground = parent.GetType().GetMethod("OnPaintBackground", BindingFlags.Instance | BindingFlags.NonPublic);
                }
                if (_miOnPaintBackground != null)
                {
                    Matrix transOld = pevent.Graphics.Transform;
                    pevent.Graphics.TranslateTransform(-this.Left, -this.Top);
                    _miOnPaintBackground.Invoke(parent, new object[] { pevent });
                    pevent.Graphics.Transform = transOld;
                }
            }

            if (this.DesignMode)
            {
                Rectangle rect = this.ClientRectangle;
                rect.Width--;
                rect.Height--;
                using (Pen p = new Pen(Color.YellowGreen) { DashStyle = DashStyle.Dash})
                {
                    pevent.Graphics.DrawRectangle(p, rect);
                }
            }
            else
            {
                Bitmap img = GetImage();
                if (img != null)
                {
                    Rectangle clientRect = this.ClientRectangle;
                    pevent.Graphics.DrawImageUnscaled(img, (clientRect.Width - img.Width) / 2, (clientRect.Height - img.Height) / 2);
                }
            }
        }

        Bitmap GetImage()
        {
            Bitmap img;
            // A state with no registered bitmap yields null, so OnPaint skips drawing it.
            if (_imgs.TryGetValue(_state, out img))
            {
                return img;
            }
            else
            {
                return null;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            if (_miOnPaintBackground != null && 
                (this.Parent == null || _miOnPaintBackground.ReflectedType != this.Parent.GetType()))
                _miOnPaintBackground = null;
        }
    }

    class BmpAreaKeyControl : BmpAreaIndicator
    {
        /// <summary>
        /// This is the index of the area under the pointer, or -1 until first computed. A release
        /// while hovering copies it into State.
        /// </summary>
        int _key = -1;
        Bitmap _img;
        Bitmap _imgPressed;
        Bitmap _imgHover;
        /// <summary>
        /// This is the client-area rectangle of the current key; only this region of the overlay
        /// bitmap is drawn.
        /// </summary>
        Rectangle _activeRect;
        bool _trackingMouse;
        bool _isHover;
        bool _isPressed;

        public void SetBtnsPressedImage(Image image, Rectangle location)
        {
            _imgPressed = CaseFormBase.LoadImagePart(image, location);
        }

        public void SetBtnsHoverImage(Image image, Rectangle location)
        {
            _imgHover = CaseFormBase.LoadImagePart(image, location);
        }

        protected void SetImage(Bitmap img)
        {
            if (_img != img)
            {
                _img = img;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            // The base draws the background and the bitmap for the current State first, so the
            // hover or pressed overlay lies on top.
            base.OnPaint(pevent);

            if (this.DesignMode)
            {
                Rectangle rect = this.ClientRectangle;
                using (Pen p = new Pen(Color.YellowGreen) { DashStyle = DashStyle.Dash })
                {
                    // Two dashed lines at one and two thirds of the width show the three key areas
                    // in the designer.
                    int w = Width / 3;
                    pevent.Graphics.DrawLine(p, w, 0, w, Height);
                    w *= 2;
                    pevent.Graphics.DrawLine(p, w, 0, w, Height);
                }
            }
            else
            {
                if (_img != null)
                {
                    Rectangle clientRect = this.ClientRectangle;
                    // The source and destination rectangles are the same, so the overlay region is
                    // copied from the same position in the bitmap that it takes on the control.
                    pevent.Graphics.DrawImage(_img, _activeRect, _activeRect, GraphicsUnit.Pixel);
                }
            }
        }

        private void UpdateImage()
        {
            // The active area is recomputed before the bitmap is chosen, so the overlay follows
            // the key under the pointer.
            UpdateActiveRect();
            SetImage(_isPressed ? (_isHover ? _imgPressed : null) : (_isHover ? _imgHover : null));
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isHover = true;
            UpdateImage();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isHover = false;
            UpdateImage();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            _trackingMouse = true;
            _isPressed = true;
            UpdateImage();
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            _isPressed = false;
            UpdateImage();
            // Only a release with the pointer still over the control selects a key. Dragging off
            // while pressed clears _isHover. Setting State raises StateChanged only when the key
            // differs from the current state.
            if (_isHover)
            {
                this.State = _key;
            }
            base.OnMouseUp(mevent);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            if (_trackingMouse)
            {
                _isHover = this.ClientRectangle.Contains(mevent.Location);
            }
            // Unlike BmpAreaButtonBase, this refreshes on every move and not only while tracking,
            // so the highlighted area follows the pointer while merely hovering.
            UpdateImage();
            base.OnMouseMove(mevent);
        }

        private void UpdateActiveRect()
        {
            // The current cursor position is read instead of event coordinates, so this also works
            // from the enter, leave and capture handlers, which carry no location. Outside the
            // control's width, the previous key and rectangle are kept.
            Point pt = PointToClient(Control.MousePosition);
            if (pt.X >= 0 && pt.X < Width)
            {
                // Integer division: with a width of 100, w is 33 and x=99 would give index 3, so the
                // last pixel columns are kept in the third area.
                int w = Width / 3;
                int activeKey = Math.Min(pt.X / w, 2);
                if (_key != activeKey)
                {
                    _key = activeKey;
                    // The control is invalidated only when the key changes; moves within one area
                    // repaint only through SetImage.
                    _activeRect = new Rectangle(activeKey * w, 0, w, Height);
                    Invalidate();
                }
            }
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (this.Capture)
            {
                _trackingMouse = _isPressed;
            }
            else
            {
                _trackingMouse = false;
                UpdateImage();
            }

            base.OnMouseCaptureChanged(e);
        }
    }

    class BmpAreaToggleButton : BmpAreaButtonBase
    {
        bool _isChecked;
        protected Bitmap _imgHoverOn;

        /// <summary>
        /// Setting Checked from code refreshes the image but does not raise CheckedChanged.
        /// </summary>
        public bool Checked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    UpdateImage();
                }
            }
        }

        public void SetHoverOnImage(Image image, Rectangle location)
        {
            _imgHoverOn = CaseFormBase.LoadImagePart(image, location);
        }

        protected override void UpdateImage()
        {
            // When checked, the pressed bitmap is shown, or the hover-on bitmap while hovered.
            // When unchecked, only hover shows anything.
            SetImage(_isChecked ? (_isHover ? _imgHoverOn : _imgPressed) : (_isHover ? _imgHover : null));
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // The flag is flipped before base.OnMouseUp runs, because the base clears _isPressed
            // and calls UpdateImage, which then already reflects the new checked state. A release
            // outside the bounds changes nothing.
            if (this.ClientRectangle.Contains(mevent.Location))
            {
                _isChecked = !_isChecked;
                var handler = CheckedChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
            base.OnMouseUp(mevent);
        }
        public event EventHandler CheckedChanged;
    }
}
