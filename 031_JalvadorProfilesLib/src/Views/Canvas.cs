using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Jalvador.ProfilesLib.Logic;

namespace Jalvador.ProfilesLib.Views
{
    /// <summary>
    /// Root of the objects drawn in a curve view: the plot (grid, labels, legend) and one object per
    /// curve of the view's curve source, all under one screen transform that the viewport pans and
    /// zooms. Modes add and remove their preview objects here.
    /// </summary>
    public class Canvas : CanvasObjectContainerBase
    {
        #region data
        private readonly ICurvesView _view;
        private readonly CanvasObjectPlot _plot;
        private readonly Viewport _viewport;
        private readonly CanvasRenderer _renderer;
        /// <summary>
        /// The objects built for the curves, by curve ID, so a rebuild can hand each curve its
        /// previous object and drop the objects of curves that are gone.
        /// </summary>
        private readonly Dictionary<uint, ICanvasObject> _curveObjects = new Dictionary<uint, ICanvasObject>();
        #endregion

        /// <summary>
        /// The content host gives the padding around the plot area.
        /// </summary>
        public Canvas(ICurvesView view, Control contentHost, IViewSettings viewSettings)
            : base(CoordTransform.Identity.Clone(false, true), viewSettings)
        {
            this._view = view;
            this._renderer = new CanvasRenderer(this);
            this._plot = new CanvasObjectPlot(view, viewSettings);
            AddChild(this._plot);
            this._viewport = new Viewport(this, (CoordTransform)Transform, contentHost);
            this._viewport.FixViewport();
            ApplyColorScheme();
        }

        public CanvasObjectPlot Plot { get { return this._plot; } }

        public IViewport Viewport { get { return this._viewport; } }

        public override ICanvasObjectRenderer Renderer { get { return this._renderer; } }

        public override void ApplyColorScheme()
        {
            base.ApplyColorScheme();
            BackgroundColor = ViewSettings.GetColor("CanvasBackgroundColor");
        }

        /// <summary>
        /// The first child with the given ID, or null.
        /// </summary>
        public ICanvasObject FindChild(uint id)
        {
            return Children.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// The transform that maps a hit position of the given object back to logical values: the
        /// object's own one, or the canvas transform when nothing was hit.
        /// </summary>
        public ICoordTransform PickTransform(ICanvasObject obj)
        {
            if (obj != null && obj.Transform != null)
                return obj.Transform;
            return Transform;
        }

        /// <summary>
        /// Rebuilds the curve objects from the view's curve source: scales every curve against the
        /// plot's anchor curve, lets each curve refresh its object, drops the objects of curves that
        /// are gone, and lays out the grid again.
        /// </summary>
        public void UpdateScene(bool horizontalGridUpdateOnly)
        {
            var curves = this._view.CurvesSource != null ? this._view.CurvesSource.Curves.ToList() : new List<ICurve>();

            var anchorTransform = this._plot.GetAnchorTransform();
            double anchorStep = 0.0d;
            foreach (var curve in curves)
                curve.ApplyScalingSettings(anchorTransform, ref anchorStep, horizontalGridUpdateOnly);

            foreach (var id in this._curveObjects.Keys.Where(id => curves.All(c => c.Id != id)).ToList())
            {
                RemoveChild(this._curveObjects[id]);
                this._curveObjects.Remove(id);
            }

            using (var g = this._view.RequestGraphics())
            {
                foreach (var curve in curves)
                {
                    ICanvasObject existing;
                    this._curveObjects.TryGetValue(curve.Id, out existing);
                    var built = curve.BuildPolyline(existing, this._view, ViewSettings, g);
                    if (built == existing)
                        continue;

                    if (existing != null)
                        RemoveChild(existing);
                    if (built != null)
                    {
                        AddChild(built);
                        this._curveObjects[curve.Id] = built;
                    }
                    else
                        this._curveObjects.Remove(curve.Id);
                }
            }

            this._plot.UpdateCoordinateSystem(this._view.HorizontalDimension);
            this._viewport.UpdatePlot();
        }
    }
}
