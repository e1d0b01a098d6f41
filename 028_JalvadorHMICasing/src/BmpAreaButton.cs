/*
 * Draws image-only buttons that show their parent's background through themselves and overlay a
 * bitmap chosen from the hover and pressed state. The base class turns mouse enter, leave, press,
 * release, move and capture changes into the _isHover and _isPressed flags, then calls the
 * abstract UpdateImage. UpdateImage picks one of the bitmaps cut out by CaseFormBase.LoadImagePart
 * and passes it to SetImage, which repaints only when the choice changes. A positive CornerRadius
 * clips the control to a rounded rectangle, and that region is rebuilt whenever the size or the
 * radius changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Reflection;

namespace Jalvador.HMI.Casing
{
    internal abstract class BmpAreaButtonBase : ButtonBase
    {
        /// <summary>
        /// Holds the parent's non-public OnPaintBackground, looked up by reflection on first paint.
        /// OnParentChanged clears it when the new parent has a different type.
        /// </summary>
        MethodInfo _miOnPaintBackground;

        /// <summary>
        /// This is the bitmap now drawn over the background; null shows the parent background
        /// alone.
        /// </summary>
        Bitmap _img;
        protected Bitmap _imgHover;
        protected Bitmap _imgPressed;
        /// <summary>
        /// This is set on mouse down and kept while a press holds capture. Mouse moves re-evaluate
        /// _isHover only while it is set.
        /// </summary>
        protected bool _trackingMouse;
        protected bool _isPressed;
        protected bool _isHover;

        protected abstract void UpdateImage();

        protected void SetImage(Bitmap img)
        {
            // The comparison is by reference, so passing the bitmap already shown causes no
            // repaint.
            if (_img != img)
            {
                _img = img;
                this.Invalidate();
            }
        }

        public void SetHoverImage(Image image, Rectangle location)
        {
            _imgHover = CaseFormBase.LoadImagePart(image, location);
        }

        public void SetPressedImage(Image image, Rectangle location)
        {
            _imgPressed = CaseFormBase.LoadImagePart(image, location);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Control parent = this.Parent;
            if (parent != null)
            {
                if (_miOnPaintBackground == null)
                {
                    _miOnPaintBackground = parent.GetType().GetMethod("OnPaintBackground", BindingFlags.Instance | BindingFlags.NonPublic);
                }
                if (_miOnPaintBackground != null)
                {
                    Matrix transOld = pevent.Graphics.Transform;
                    // Shifting by -Left,-Top lets the parent paint in its own coordinates while
                    // the part behind this control lands at the client origin. For example, with
                    // the button at (40,10), parent point (40,10) is drawn at (0,0). The saved
                    // transform is restored so the bitmap below uses client coordinates.
                    pevent.Graphics.TranslateTransform(-this.Left, -this.Top);
                    _miOnPaintBackground.Invoke(parent, new object[] { pevent });
                    pevent.Graphics.Transform = transOld;
                }
            }

            if (this.DesignMode)
            {
                Rectangle rect = this.ClientRectangle;
                // Shrinking by one pixel keeps the dashed outline's right and bottom edges inside
                // the client area.
                rect.Width--;
                rect.Height--;
                using (Pen p = new Pen(SystemColors.MenuHighlight) { DashStyle = DashStyle.Dash })
                {
                    if (_regionPath == null)
                    {
                        pevent.Graphics.DrawRectangle(p, rect);
                    }
                    else
                    {
                        pevent.Graphics.DrawPath(p, _regionPath);
                    }
                }
            }
            else
            {
                Bitmap img = _img;
                if (img != null)
                {
                    Rectangle clientRect = this.ClientRectangle;
                    // The bitmap is centred without scaling: a client 50 wide and an image 40 wide
                    // give x = 5. A larger image gets a negative offset and is clipped on both
                    // sides.
                    pevent.Graphics.DrawImageUnscaled(img, (clientRect.Width - img.Width) / 2, (clientRect.Height - img.Height) / 2);
                }
            }
        }

        /// <summary>
        /// This is left empty so the default background fill does not cover what OnPaint copies
        /// from the parent.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // A parent of the same type keeps the cached method, because the lookup depends only
            // on the type.
            if (_miOnPaintBackground != null && 
                (this.Parent == null || _miOnPaintBackground.ReflectedType != this.Parent.GetType()))
                _miOnPaintBackground = null;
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
            base.OnMouseUp(mevent);
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            if (_trackingMouse)
            {
                // If the pointer is dragged off while pressed, _isHover becomes false, so
                // UpdateImage stops showing the pressed bitmap until the pointer returns.
                _isHover = this.ClientRectangle.Contains(mevent.Location);
                UpdateImage();
            }
            base.OnMouseMove(mevent);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // On gaining capture, tracking continues only if a press is under way. On losing
            // capture, tracking stops and the image is refreshed.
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

        protected override void OnSizeChanged(EventArgs e)
        {
            UpdateRegion();
            base.OnSizeChanged(e);
        }

        int _cornerRadius = 0;
        public int CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                // A negative radius is stored as 0, which removes the rounding.
                int r = Math.Max(0, value);
                if (_cornerRadius != r)
                {
                    _cornerRadius = r;
                    UpdateRegion();
                    this.Invalidate();
                }
            }
        }

        private GraphicsPath _regionPath;
        protected void UpdateRegion()
        {
            // GetRoundRectPath returns null when the effective radius is 0. Setting Region to null
            // then restores the plain rectangle.
            _regionPath = GetRoundRectPath(this.ClientRectangle, _cornerRadius);
            if (_regionPath != null)
            {
                this.Region = new System.Drawing.Region(_regionPath);
            }
            else
            {
                this.Region = null;
            }
        }

        static GraphicsPath GetRoundRectPath(Rectangle rect, int rad)
        {
            // The radius is clamped to half of each side. For a 30x20 control with radius 15, the
            // offset is min(15,15) = 15, then min(10,15) = 10, so each arc box is 20 across.
            int offset = Math.Min(rect.Width / 2, rad);
            offset = Math.Min(rect.Height / 2, offset);
            if (offset == 0)
                return null;

            // The end coordinates are Right-1 and Bottom-1 so the arcs stay within the last pixel
            // column and row.
            float spX = rect.X, spY = rect.Y, epX = rect.Right - 1, epY = rect.Bottom - 1;
            float d = offset * 2;
            GraphicsPath gp = new GraphicsPath();
            // The arcs run clockwise from the top-left corner, starting at 180, 270, 0 and 90
            // degrees with 90-degree sweeps. CloseFigure adds the final straight edge.
            gp.AddArc(spX, spY, d, d, 180, 90);
            gp.AddArc(epX - d, spY, d, d, 270, 90);
            gp.AddArc(epX - d, epY - d, d, d, 0, 90);
            gp.AddArc(spX, epY - d, d, d, 90, 90);
            gp.CloseFigure();

            return gp;
        }
    }

    internal class BmpAreaButton : BmpAreaButtonBase
    {
        protected override void UpdateImage()
        {
            // The pressed bitmap shows only while the pointer is still over the button. Otherwise
            // null leaves just the background.
            SetImage(_isPressed ? (_isHover ? _imgPressed : null) : (_isHover ? _imgHover : null));
        }
    }
}
