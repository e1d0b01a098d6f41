/*
 * Wraps a CoordTransform and a canvas. Each view operation changes the transform, refreshes the
 * canvas plot window, raises Update and returns the same transform. The plot rectangle is the
 * control's area minus its padding, and visible extents are read back from it through the
 * transform.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    class Viewport : IViewport
    {
        CoordTransform _transform;
        Canvas _canvas;
        Control _control;
        public event EventHandler Update;
        void RaiseUpdate()
        {
            if (Update != null)
                Update(this, EventArgs.Empty);
        }
        public Viewport(Canvas canvas, CoordTransform transform, Control control)
        {
            _canvas = canvas;
            _transform = transform;
            _control = control;
        }
        System.Drawing.Rectangle CalculatePlotRectangle(int width, int height)
        {
            double hExtraSpace = _control.Padding.Left + _control.Padding.Right;
            double vExtraSpace = _control.Padding.Top + _control.Padding.Bottom;

            // 800×600 with padding left 50, top 50, right 50 and bottom 25 gives a plot at (50,
            // 50) of 700×525, while a width under 100 gives the full rectangle.
            if (width < hExtraSpace || height < vExtraSpace)
                return new System.Drawing.Rectangle(0, 0, width, height);

            return new System.Drawing.Rectangle((int)_control.Padding.Left, (int)_control.Padding.Top, (int)(width - hExtraSpace), (int)(height - vExtraSpace));
        }
        public ICoordTransform FixViewport()
        {
            // Fixed logical extents of 0..1 horizontally and -0.05..1.05 vertically; only Update
            // is raised, and the plot window is not refreshed.
            _transform.UpdateLogicalExtents(0, -.05, 1, 1.05);
            RaiseUpdate();
            return _transform;
        }
        public ICoordTransform UpdateCanvasSize(int width, int height)
        {
            var plot = CalculatePlotRectangle(width, height);
            _transform.UpdateCanvas(plot);
            // The plot position and size are set before UpdatePlot so the plot window is
            // recomputed for the new rectangle.
            _canvas.Plot.LeftTop = new System.Drawing.Point(plot.Left, plot.Top);
            _canvas.Plot.Size = plot.Size;
            UpdatePlot();
            return _transform;
        }
        internal void UpdatePlot()
        {
            _canvas.Plot.UpdatePlotWindow(_transform);
            RaiseUpdate();
        }
        public void GetVisibleExtents(ICoordTransform relativeTo, out double left, out double top, out double right, out double bottom)
        {
            left = _canvas.Plot.LeftTop.X;
            top = _canvas.Plot.LeftTop.Y;

            right = left + _canvas.Plot.Size.Width;
            bottom = top + _canvas.Plot.Size.Height;

            // The screen corners of the plot rectangle are converted back to logical coordinates,
            // then further back through relativeTo when one is given.
            CoordTransform transform = _transform;
            transform.ConvertBack(ref left, ref top);
            transform.ConvertBack(ref right, ref bottom);

            if (relativeTo != null)
            {
                relativeTo.ConvertBack(ref left, ref top);
                relativeTo.ConvertBack(ref right, ref bottom);
            }
        }
        public ICoordTransform ZoomAll()
        {
            _transform.ZoomAll();
            UpdatePlot();
            return _transform;
        }
        public ICoordTransform ZoomToRect(double left, double top, double right, double bottom)
        {
            _transform.ZoomToRect(left, top, right, bottom);
            UpdatePlot();
            return _transform;
        }
        public ICoordTransform Pan(double screenDeltaX, double screenDeltaY)
        {
            _transform.Pan(screenDeltaX, screenDeltaY);
            UpdatePlot();
            return _transform;
        }
        public ICoordTransform Zoom(double amount, Point? pivot)
        {
            _transform.Zoom(amount, pivot);
            UpdatePlot();
            return _transform;
        }
    }
}
