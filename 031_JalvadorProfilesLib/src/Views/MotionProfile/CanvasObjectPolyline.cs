/*
 * Draws one curve as a group of child canvas objects that share its colors and line style. Its
 * colors come from the view settings under a named color property, and its dash style, dash
 * pattern and width are pushed down to every child line. Hit testing checks control points before
 * the rest, so a click can pick a single point or the whole curve. Drawing goes through a
 * PolylineRenderer created for this object.
 */
using System.Drawing.Drawing2D;
using System.Linq;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    internal class CanvasObjectPolyline : CanvasObjectContainerBase
    {
        PolylineRenderer _renderer;
        string _sourceColorPropertyName = string.Empty;
        DashStyle _dashStyle;
        float[] _dashPattern;
        float _lineWidth = 1;

        public CanvasObjectPolyline(uint id, string sourceColorPropertyName, ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            // Runs before the renderer and the color name are set; since the field starts at 1,
            // setting 1.5 always raises a LineWidth change notice.
            LineWidth = 1.5f;
            _renderer = new PolylineRenderer(this);
            _sourceColorPropertyName = sourceColorPropertyName;
            ApplyColorScheme();
            ID = id;
        }

        /// <summary>
        /// Colors are only replaced when a color property name was given; with an empty name the
        /// base scheme is kept and children are left alone.
        /// </summary>
        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();

            if (!string.IsNullOrEmpty(_sourceColorPropertyName))
            {
                ForegroundColor = ViewSettings.GetColor(_sourceColorPropertyName);

                foreach (var child in Children)
                {
                    child.ForegroundColor = ForegroundColor;
                    child.SelectedColor = SelectedColor;
                }
            }
        }

        /// <summary>
        /// Works in two passes. Control points are tried first and the hit point itself is
        /// returned, which lets callers pick one point to drag. Only if no point was hit is any
        /// child tried, and a hit there returns this whole polyline. Hidden or non-hit-testable
        /// objects are skipped in both passes.
        /// </summary>
        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0;
            if (!IsVisible || !IsHitTestVisible) return null;

            foreach (var child in Children.OfType<CanvasObjectControlPoint>())
            {
                if (child.IsVisible && child.IsHitTestVisible)
                {
                    var hitObj = child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY);
                    if (hitObj != null) return hitObj;
                }
            }

            foreach (var child in Children)
            {
                if (child.IsVisible && child.IsHitTestVisible && child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null) return this;
            }

            return null;
        }

        public override ICanvasObjectRenderer Renderer
        {
            get { return _renderer; }
        }

        public DashStyle DashStyle
        {
            get { return _dashStyle; }
            set
            {
                if (_dashStyle != value)
                {
                    _dashStyle = value;
                    NotifyPropertyChanged("DashStyle");
                    foreach (var c in Children)
                        if (c is CanvasObjectLine) (c as CanvasObjectLine).DashStyle = value;
                }
            }
        }

        /// <summary>
        /// The setter compares array references, so changing elements of the current array in place
        /// neither notifies nor reaches the child lines.
        /// </summary>
        public float[] DashPattern
        {
            get { return _dashPattern; }
            set
            {
                if (_dashPattern != value)
                {
                    _dashPattern = value;
                    NotifyPropertyChanged("DashPattern");
                    foreach (var c in Children)
                        if (c is CanvasObjectLine) (c as CanvasObjectLine).DashPattern = value;
                }
            }
        }

        public float LineWidth
        {
            get { return _lineWidth; }
            set
            {
                if (_lineWidth != value)
                {
                    _lineWidth = value;
                    NotifyPropertyChanged("LineWidth");
                    foreach (var c in Children)
                        if (c is CanvasObjectLine) (c as CanvasObjectLine).LineWidth = value;
                }
            }
        }

        /// <summary>
        /// Only the colors are copied to the new child; dash style, dash pattern and width reach
        /// children only when those properties change later.
        /// </summary>
        public override void AddChild(ICanvasObject child)
        {
            base.AddChild(child);
            child.ForegroundColor = ForegroundColor;
            child.SelectedColor = SelectedColor;
        }
    }
}
