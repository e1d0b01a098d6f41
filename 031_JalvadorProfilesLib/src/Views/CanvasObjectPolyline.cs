/*
 * Groups a curve's line segments and control points under one object that PolylineRenderer draws.
 * Its color comes from a named ViewSettings entry and is copied onto the children when the scheme
 * is applied and when a child is added. Changes to dash style, dash pattern and line width are
 * passed on to every CanvasObjectLine child. Hit testing checks control points first and returns
 * the point itself; a hit on any other child returns the polyline.
 */
using System.Drawing.Drawing2D;
using System.Linq;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views.MotionProfile;

namespace Jalvador.ProfilesLib.Views
{
    internal class CanvasObjectPolyline : CanvasObjectContainerBase
    {
        private PolylineRenderer _renderer;
        private DashStyle _dashStyle;
        private float[] _dashPattern;
        private float _lineWidth = 1;

        /// <summary>
        /// The name of the ViewSettings color. While it is empty, ApplyColorScheme keeps the base
        /// colors and does not recolor children.
        /// </summary>
        private string _sourceColorPropertyName = string.Empty;

        public CanvasObjectPolyline(uint id, string sourceColorPropertyName, ICoordTransform transform, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            // This is set before any child exists, so it changes only the field and raises the
            // change notification.
            LineWidth = 1.5f;
            _renderer = new PolylineRenderer(this);
            // The name must be stored before ApplyColorScheme runs, because that method skips the
            // lookup while the name is empty.
            _sourceColorPropertyName = sourceColorPropertyName;
            ApplyColorScheme();

            ID = id;
        }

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

        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = hitY = 0;

            // A hidden or non-hit-testable polyline also hides all of its children from hit
            // testing.
            if (!IsVisible || !IsHitTestVisible)
                return null;

            //controlpoints have a higher priority than the line for hittests
            foreach (var child in Children.OfType<CanvasObjectControlPoint>())
            {
                if (child.IsVisible && child.IsHitTestVisible)
                {
                    if (child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
                    {
                        return child;
                    }
                }
            }

            // This second pass tests every child, control points included, and reports a hit as
            // the polyline itself.
            foreach(var child in Children)
            {
                if (child.IsVisible && child.IsHitTestVisible)
                {
                    if(child.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
                    {
                        return this;
                    }
                }
            }
            return null;
        }

        public override ICanvasObjectRenderer Renderer
        {
            get
            {
                return _renderer;
            }
        }

        public DashStyle DashStyle
        {
            get
            {
                return _dashStyle;
            }
            set
            {
                if (_dashStyle != value)
                {
                    _dashStyle = value;
                    NotifyPropertyChanged(nameof(DashStyle));

                    foreach (var child in Children)
                    {
                        if (child is CanvasObjectLine)
                            (child as CanvasObjectLine).DashStyle = value;
                    }
                }
            }
        }

        public float[] DashPattern
        {
            get
            {
                return _dashPattern;
            }
            set
            {
                // Arrays are compared by reference, so assigning a new array with the same values
                // still notifies and updates the children.
                if (_dashPattern != value)
                {
                    _dashPattern = value;
                    NotifyPropertyChanged(nameof(DashPattern));

                    foreach (var child in Children)
                    {
                        if (child is CanvasObjectLine)
                            (child as CanvasObjectLine).DashPattern = value;
                    }
                }
            }
        }

        public float LineWidth
        {
            get
            {
                return _lineWidth;
            }
            set
            {
                if (_lineWidth != value)
                {
                    _lineWidth = value;
                    NotifyPropertyChanged(nameof(LineWidth));

                    foreach (var child in Children)
                    {
                        if (child is CanvasObjectLine)
                            (child as CanvasObjectLine).LineWidth = value;
                    }
                }
            }
        }

        /// <summary>
        /// Only the colors are copied to a new child. Dash style, pattern and width reach line
        /// children only the next time those properties change.
        /// </summary>
        public override void AddChild(ICanvasObject child)
        {
            base.AddChild(child);
            child.ForegroundColor = ForegroundColor;
            child.SelectedColor = SelectedColor;
        }

        public void SetModel(object model)
        {
            Model = model;
        }
    }
}
