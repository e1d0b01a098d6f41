/*
 * Shows a box next to a scope curve that reports cursor readings, and rebuilds the text whenever
 * one of the curve's cursor properties changes. The constructor subscribes to the parent curve's
 * PropertyChanged event and creates one bold text child. UpdateLabel fills that child with either
 * the two y-cursor values or the time span with the min and max found between the cursors. The
 * renderer calls SetPosition on each layout pass to store the text origin and frame size, and
 * GetPosition, HitTest and drawing read them back. Move switches the curve to manual placement and
 * shifts its stored position, and Dispose unsubscribes from the curve.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Component_Scope = Jalvador.DrivesLib.Models.Component_Scope;

namespace Jalvador.DrivesLib.Views.Scope
{
    internal class ScopeCursorLabelCanvasObject : CanvasObjectContainerBase, IMoveable
    {
        /// <summary>
        /// Gap in screen pixels between the frame edge and the text; SetPosition adds it and
        /// GetPosition subtracts it, so the two calls round-trip. MARGIN is the renderer's inset
        /// from the viewport corner.
        /// </summary>
        public const double PADDING = 3;
        public const double MARGIN = 5;


        public ScopeCursorLabelCanvasObject(ScopeCurveCanvasObject parent, ICoordTransform transform, IViewSettings settings)
            : base(transform, settings)
        {
            this.IsHitTestVisible = true;
            _parent = parent;
            // Must be undone in Dispose, otherwise the curve keeps this object reachable and keeps
            // calling UpdateLabel after disposal.
            _parent.Curve.PropertyChanged += new PropertyChangedEventHandler(OnCurvePropertyChanged);
            _renderer = new ScopeCursorLabelCanvasObjectRenderer(this);
            _text = new CanvasObjectLabel(0, 0, string.Empty, "CursorLabelForegroundColor", transform, settings);
            var font = string.Empty;
            var fontFamily = EnumSystemFonts.FixedPitchFontFamilyByNameOrDefault(font);
            // When no fixed-pitch family comes back, Courier New is used instead.
            if (fontFamily == null)
            {
                font = "Courier New";
            }
            else
            {
                font = fontFamily.Source;
            }
            // A fixed-pitch font keeps the space-padded columns of the vertical-mode text lined
            // up.
            _text.Font = new Font(font, 10, FontStyle.Bold);
            AddChild(_text);
            // Runs last because it needs both _parent and _text assigned.
            UpdateLabel();
        }


        public override void Dispose()
        {
            if (_parent != null)
            {
                // Removing a fresh delegate instance works because delegates compare equal by
                // target and method.
                _parent.Curve.PropertyChanged -= new PropertyChangedEventHandler(OnCurvePropertyChanged);
                _parent = null;
            }
            base.Dispose();
        }

        public override ProfilesLib.Views.ICanvasObjectRenderer Renderer
        {
            get { return _renderer; }
        }

        void OnCurvePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these four names trigger a rebuild; other changes, DisplayName included, leave
            // the text as it is until one of them fires.
            if ((e.PropertyName == "EnableCursor") ||
                (e.PropertyName == "CursorMode") ||
                (e.PropertyName == "Cursor1") ||
                (e.PropertyName == "Cursor2"))
            {
                UpdateLabel();
            }
        }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            if (_parent != null)
            {
                // The label takes the curve's colors and pushes them to every child, so the text
                // is drawn in the curve's color.
                ForegroundColor = _parent.ForegroundColor;
                SelectedColor = _parent.SelectedColor;
                foreach (var item in Children)
                {
                    item.ForegroundColor = this.ForegroundColor;
                    item.SelectedColor = this.SelectedColor;
                }
                _text.ApplyColorScheme();
            }
        }

        /// <summary>
        /// Tests the stored frame rectangle in screen pixels first. On a hit, hitX and hitY are the
        /// frame's top-left converted to local units, not the pointer position. A hit on a child
        /// also returns this label, so a drag moves the whole label.
        /// </summary>
        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0;
            double left = 0, top = 0, width = 0, height = 0;
            GetPosition(localToScreenTransform, out left, out top, out width, out height);
            if (Jalvador.MathLib.GeomIntersections.PointInRect(screenX, screenY, left, top, width, height))
            {
                hitX = left;
                hitY = top;
                localToScreenTransform.ConvertBack(ref hitX, ref hitY);
                return this;
            }

            if (base.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Takes the frame's top-left in screen pixels, moves in by PADDING, and stores that point
        /// in local units as the text origin. Note the height-then-width parameter order.
        /// </summary>
        public void SetPosition(ICoordTransform localToScreenTransform, double leftPixels, double topPixels, int frameHeightPixels, int frameWidthPixels)
        {
            leftPixels += PADDING;
            topPixels += PADDING;
            localToScreenTransform.ConvertBack(ref leftPixels, ref topPixels);
            _text.Left = leftPixels;
            _text.Top = topPixels;
            _frameHeightPixels = frameHeightPixels;
            _frameWidthPixels = frameWidthPixels;
        }

        /// <summary>
        /// Inverse of SetPosition. Width and height are the frame size stored at the last layout,
        /// not a fresh measurement, and are 0 before the first layout.
        /// </summary>
        public void GetPosition(ICoordTransform localToScreenTransform, out double leftPixels, out double topPixels, out double widthPixels, out double heightPixels)
        {
            leftPixels = _text.Left;
            topPixels = _text.Top;
            localToScreenTransform.Convert(ref leftPixels, ref topPixels);
            leftPixels -= PADDING;
            topPixels -= PADDING;
            widthPixels = _frameWidthPixels;
            heightPixels = _frameHeightPixels;
        }

        public int FrameHeightPixels
        {
            get { return _frameHeightPixels; }
        }

        public int FrameWidthPixels
        {
            get { return _frameWidthPixels; }
            // The renderer sets this to widen earlier labels to a shared width.
            set { _frameWidthPixels = value; }
        }

        public string Text
        {
            get { return _text.Text; }
        }

        public Font Font
        {
            get { return _text.Font; }
        }

        public ScopeCurveCanvasObject Parent
        {
            get { return _parent; }
        }

        public bool IsAbsolute
        {
            get { return false; }
        }

        private void UpdateLabel()
        {
            // Both this object and its text child are hidden, so neither draws nor takes part in
            // stacking.
            if (!_parent.Curve.EnableCursor)
            {
                // hide label
                IsVisible = false;
                _text.IsVisible = false;
                return;
            }

            // show label
            IsVisible = true;
            _text.IsVisible = true;

            // If CursorMode is neither Horizontal nor Vertical, the previous text stays. Example:
            // Cursor1 2.5 and Cursor2 1.0 give y1 = 2.5000, y2 = 1.0000, Δy = 1.5000.
            if (_parent.Curve.CursorMode == Component_Scope.CursorMode.Horizontal)
            {
                // in horizontal mode, show both cursor values (and difference in y)
                _text.Text = string.Format("{0}\r\ny1 = {1:0.0000}\r\ny2 = {2:0.0000}\r\nΔy = {3:0.0000}", _parent.Curve.DisplayName, _parent.Curve.Cursor1, _parent.Curve.Cursor2, Math.Abs(_parent.Curve.Cursor1 - _parent.Curve.Cursor2));
            }
            else if (_parent.Curve.CursorMode == Component_Scope.CursorMode.Vertical)
            {
                // in vertical mode, show min, max values between cursors...
                double ymin = 0; 
                double ymax = 0;
                _parent.Curve.FindRanges(_parent.Curve.Cursor1, _parent.Curve.Cursor2, out ymin, out ymax);

                // ymin greater than ymax is taken to mean no data was found between the cursors,
                // and all four fields then show StrNA.
                string ymin_text = (ymin <= ymax) ? ymin.ToString("F4") : Localizable.StrNA;
                string ymax_text = (ymin <= ymax) ? ymax.ToString("F4") : Localizable.StrNA;
                string ydif_text = (ymin <= ymax) ? (ymax - ymin).ToString("F4") : Localizable.StrNA;
                // Example: ymin 1 and ymax 4 with cursors at 2 and 5 give 3 / 3 = 1.0000. Equal
                // cursors make Δt zero, which gives a double Infinity or NaN rather than an
                // exception.
                string ydif2_text = (ymin <= ymax) ? ((ymax - ymin) / Math.Abs(_parent.Curve.Cursor1 - _parent.Curve.Cursor2)).ToString("F4") : Localizable.StrNA;

                _text.Text = string.Format("{0}\r\nt1    = {1:0.0000}\r\nt2    = {2:0.0000}\r\nΔt    = {3:0.0000}\r\nYmin  = {4}\r\nYmax  = {5}\r\nΔY    = {6}\r\nΔY/Δt = {7}",
                                           _parent.Curve.DisplayName,
                                           _parent.Curve.Cursor1,
                                           _parent.Curve.Cursor2,
                                           Math.Abs(_parent.Curve.Cursor1 - _parent.Curve.Cursor2),
                                           ymin_text,
                                           ymax_text,
                                           ydif_text,
                                           ydif2_text);
            }
        }

        public void Move(ICoordTransform localToScreen, double x, double y)
        {
            // Turning automatic placement off first makes the renderer's Layout use
            // LabelPosX/LabelPosY, which it treats as screen pixels, instead of stacking the
            // label.
            _parent.Curve.AutoLabelPosition = false;
            _parent.Curve.LabelPosX += x;
            _parent.Curve.LabelPosY += y;
        }

        /// <summary>
        /// Frame size in screen pixels, written by SetPosition; the width can also be raised
        /// through FrameWidthPixels.
        /// </summary>
        private int _frameHeightPixels = 0;
        private int _frameWidthPixels = 0;
        private ScopeCurveCanvasObject _parent;
        private ScopeCursorLabelCanvasObjectRenderer _renderer;
        private CanvasObjectLabel _text;
    }
}
