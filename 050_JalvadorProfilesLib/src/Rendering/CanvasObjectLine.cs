/*
 * Straight line between two point objects that it owns as children, drawn by a LineRenderer
 * created for it. Foreground and selection colours set on the line, or applied by the colour
 * scheme, are pushed down to its point children, including points added later. Hit testing checks
 * the endpoints first and then the segment in screen space, within a 5-pixel tolerance.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Jalvador.ProfilesLib.Rendering
{
    /// <summary>
    /// An object that represents a straight line.
    /// </summary>
    internal class CanvasObjectLine : CanvasObjectContainerBase
    {
        LineRenderer _renderer;
        private CanvasObjectPoint _start;
        private CanvasObjectPoint _end;
        private float _lineWidth = 1.0f;

        public CanvasObjectLine(CanvasObjectPoint start, CanvasObjectPoint end, ICoordTransform transform) : base(transform)
        {
            _renderer = new LineRenderer(this);
            _start = start;
            _end = end;
            DashStyle = DashStyle.Solid;

            // The endpoints go through the AddChild override, so they take the line's colours at
            // once.
            AddChild(_start);
            AddChild(_end);
        }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            // Runs after the base scheme is applied, so the point children match the line's
            // resulting colours.
            foreach (ICanvasObject child in this.Children)
            {
                if (child is CanvasObjectPoint)
                {
                    child.ForegroundColor = this.ForegroundColor;
                    child.SelectedColor = this.SelectedColor;
                }
            }
        }

        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            hitX = 0;
            hitY = 0;

            // A hidden or non-hit-testable line reports no hit, and its endpoints are skipped too.
            if (!IsVisible || !IsHitTestVisible)
            {
                return null;
            }

            // The endpoints win over the segment: a click near an end returns that point, with the
            // hit coordinates from the point's own test.
            if (Start.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
            {
                return Start;
            }

            if (End.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
            {
                return End;
            }

            double startX = Start.X;
            double startY = Start.Y;
            double endX = End.X; ;
            double endY = End.Y;

            // The segment is measured in screen pixels: both ends are mapped to the screen before
            // the distance check, and the hit coordinates are mapped back to local space on a hit.
            // For example, ends at screen (0,0) and (100,0) and a click at (50,3) give a distance
            // of 3, below 5, so the line is hit.
            localToScreenTransform.Convert(ref startX, ref startY);
            localToScreenTransform.Convert(ref endX, ref endY);
            double dist = MathLib.GeomIntersections.MinimumDistance_PointToLineSegment(
                startX, startY, endX, endY, screenX, screenY, out hitX, out hitY);
            var isHit = Math.Abs(dist) < 5;

            if (isHit)
            {
                localToScreenTransform.ConvertBack(ref hitX, ref hitY);
                return this;
            }
            return null;
        }

        public CanvasObjectPoint Start
        {
            get
            {
                return _start;
            }
        }

        public CanvasObjectPoint End
        {
            get
            {
                return _end;
            }
        }

        public DashStyle DashStyle { get; set; }

        public override Jalvador.ProfilesLib.Rendering.ICanvasObjectRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// Any point child, including the two endpoints added in the constructor, takes the line's
        /// current colours; other child types are added unchanged.
        /// </summary>
        internal override void AddChild(ICanvasObject child)
        {
 	        base.AddChild(child);
            if (child is CanvasObjectPoint)
            {
                child.ForegroundColor = this.ForegroundColor;
                child.SelectedColor = this.SelectedColor;
            }
        }

        /// <summary>
        /// Setting the colour also recolours every point child, so the endpoints follow the line.
        /// </summary>
        public override Color ForegroundColor
        {
            get
            {
                return base.ForegroundColor;
            }
            set
            {
                base.ForegroundColor = value;
                foreach (ICanvasObject child in this.Children)
                {
                    if (child is CanvasObjectPoint)
                    {
                        child.ForegroundColor = value;
                    }
                }
            }
        }

        public override Color SelectedColor
        {
            get
            {
                return base.SelectedColor;
            }
            set
            {
                base.SelectedColor = value;
                foreach (ICanvasObject child in this.Children)
                {
                    if (child is CanvasObjectPoint)
                    {
                        child.SelectedColor = value;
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
                // The change notification fires only on an actual change; setting the same width
                // raises nothing.
                if (_lineWidth != value)
                {
                    _lineWidth = value;
                    NotifyPropertyChanged("LineWidth");
                }
            }
        }
    }
}
