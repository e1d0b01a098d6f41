/*
 * Models a straight segment whose two endpoints are point objects held as children, so they are
 * drawn, hit-tested and colored as part of the line. Setting the line's foreground or selected
 * color, adding a point child and reapplying the color scheme all copy the line's colors onto its
 * point children. Hit testing checks the endpoints before the segment, so a click near an end
 * selects that point rather than the line. Drawing is delegated to the renderer returned by
 * CreateRenderer, which subclasses can replace.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using Jalvador.MathLib;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// a line between two points
    /// </summary>
    public class CanvasObjectLine : CanvasObjectContainerBase
    {
        #region data
        private LineRenderer _renderer;
        private CanvasObjectPoint _start;
        private CanvasObjectPoint _end;
        private float _lineWidth = 1.0f;
        #endregion

        /// <summary>
        /// The start and end points are stored and then added as children, and AddChild gives them
        /// the line's current colors.
        /// </summary>
        public CanvasObjectLine(CanvasObjectPoint start, CanvasObjectPoint end, ICoordTransform transform, DashStyle dashStyle, float[] dashPattern, IViewSettings viewSettings)
            : base(transform, viewSettings)
        {
            // Virtual factory call; a subclass override runs before Start and End are assigned.
            this._renderer = CreateRenderer();
            this._start = start;
            this._end = end;
            this.DashStyle = dashStyle;
            this.DashPattern = dashPattern;
            AddChild(this._start);
            AddChild(this._end);
        }

        protected virtual LineRenderer CreateRenderer()
        {
            return new LineRenderer(this);
        }

        public override void ApplyColorScheme()
        {
            // Runs after the base scheme is applied, so the points receive the line's resulting
            // colors.
            base.ApplyColorScheme();

            // the end points take the colors of the line
            foreach (ICanvasObject child in Children)
            {
                if (child is CanvasObjectPoint)
                {
                    child.ForegroundColor = ForegroundColor;
                    child.SelectedColor = SelectedColor;
                }
            }
        }

        public override ICanvasObject HitTest(ICoordTransform localToScreenTransform, double screenX, double screenY, out double hitX, out double hitY)
        {
            // Zeroed so an invisible or non-hit-testable line returns null with hit coordinates
            // (0, 0).
            hitX = hitY = 0.0d;
            if (!IsVisible || !IsHitTestVisible)
                return null;

            // the end points take precedence
            if (Start.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
                return Start;
            if (End.HitTest(localToScreenTransform, screenX, screenY, out hitX, out hitY) != null)
                return End;

            // transform the endpoints
            double startX = Start.X;
            double startY = Start.Y;
            double endX = End.X;
            double endY = End.Y;
            // Endpoints are converted to screen space so the 5-pixel tolerance is measured in
            // pixels regardless of zoom.
            localToScreenTransform.Convert(ref startX, ref startY);
            localToScreenTransform.Convert(ref endX, ref endY);

            // hit if within 5 pixels of the segment
            if (Math.Abs(GeomIntersections.MinimumDistance_PointToLineSegment(startX, startY, endX, endY, screenX, screenY, ref hitX, ref hitY)) < 5.0d)
            {
                // The nearest point on the segment comes back in screen coordinates and is
                // converted to logical coordinates for the caller; for example, a click 3 pixels
                // beside the segment's midpoint hits and reports that midpoint.
                localToScreenTransform.ConvertBack(ref hitX, ref hitY);
                return this;
            }

            return null;
        }

        public CanvasObjectPoint Start { get { return this._start; } }

        public CanvasObjectPoint End { get { return this._end; } }

        public DashStyle DashStyle { get; set; }

        public float[] DashPattern { get; set; }

        public override ICanvasObjectRenderer Renderer { get { return this._renderer; } }

        public override void AddChild(ICanvasObject child)
        {
            base.AddChild(child);
            // Only point children are recolored; other children keep their own colors.
            if (child is CanvasObjectPoint)
            {
                child.ForegroundColor = ForegroundColor;
                child.SelectedColor = SelectedColor;
            }
        }

        public override Color ForegroundColor
        {
            get { return base.ForegroundColor; }
            set
            {
                base.ForegroundColor = value;
                // Keeps the endpoints the same color as the line whenever the color changes after
                // construction.
                foreach (ICanvasObject child in Children)
                {
                    if (child is CanvasObjectPoint)
                        child.ForegroundColor = value;
                }
            }
        }

        public override Color SelectedColor
        {
            get { return base.SelectedColor; }
            set
            {
                base.SelectedColor = value;
                foreach (ICanvasObject child in Children)
                {
                    if (child is CanvasObjectPoint)
                        child.SelectedColor = value;
                }
            }
        }

        public float LineWidth
        {
            get { return this._lineWidth; }
            set
            {
                if (this._lineWidth != value)
                {
                    this._lineWidth = value;
                    this.NotifyPropertyChanged("LineWidth");
                }
            }
        }
    }
}
