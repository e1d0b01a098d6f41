/*
 * Turns a motion-profile Curve into a plottable curve. It reads the curve's interpolator, maps
 * each point to a value through a PointViewModel, and builds a polyline canvas object. Editable
 * curves get solid segments, control-point markers and name labels; other curves get dashed
 * segments only. Validity is a flag-subset test on the source curve's components, and Update swaps
 * the source and re-announces both validity properties. Construction adds the instance to the
 * scale setting's Profiles and, if given, to the owner list, and Dispose removes it from both. The
 * owner list, or the curve alone, is the set of curves scaled together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Views.MotionProfile
{
    public class ProfilePointsCurveRepresentation : NotifyPropertyChangedBase, ICurve, IDisposable
    {
        /// <summary>
        /// Component flags the source curve must all carry before its points are drawn; see
        /// IsValid.
        /// </summary>
        private CurveComponent _pointsValidity;
        /// <summary>
        /// Component flags the source curve must all carry before control-point markers are drawn
        /// and enumerated.
        /// </summary>
        private CurveComponent _controlPointsValidity;
        /// <summary>
        /// Replaced by Update and cleared by Dispose; while null, both validity checks are false.
        /// </summary>
        private Curve _curveSource;
        /// <summary>
        /// Maps each interpolator or control point to the plotted value (the y coordinate before
        /// transformation).
        /// </summary>
        private PointViewModel _pointModel;
        private CoordTransform _coordTransform;
        private PlotScaleSetting _scaleSetting;
        /// <summary>
        /// Null when no owner list was passed; scaling then treats this curve as the only member of
        /// its group.
        /// </summary>
        private IList<ICurve> _owner;


        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePointsCurveRepresentation"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="displayName">Display name of the curve.</param>
        /// <param name="units">The units.</param>
        /// <param name="displayColorName">Display color of the curve.</param>
        /// <param name="isVisibleValue">Returns whether the curve is visible.</param>
        public ProfilePointsCurveRepresentation(uint id,
            CoordTransform coordTransform,
            string displayName,
            string units,
            string displayColorName,
            Func<bool> isVisibleValue,
            CurveComponent pointsValidity,
            CurveComponent controlPointsValidity,
            Curve source,
            PointViewModel pointModel,
            PlotScaleSetting scaleSetting,
            IList<ICurve> owner)
        {
            this.Id = id;
            _coordTransform = coordTransform;
            this.DisplayName = displayName;
            this.IsVisibleValue = isVisibleValue;
            this.Units = units;
            this.DisplayColorName = displayColorName;
            _pointsValidity = pointsValidity;
            _controlPointsValidity = controlPointsValidity;
            _curveSource = source;
            _pointModel = pointModel;
            _scaleSetting = scaleSetting;
            // Registration happens on construction, and the curve stays in the setting's Profiles
            // collection until Dispose removes it.
            _scaleSetting.Profiles.Add(this);
            // Assigns the field and registers in one step; a null owner is accepted and only skips
            // the registration.
            if ((_owner = owner) != null)
                _owner.Add(this);
        }

        /// <summary>
        /// Releases the references held by this curve.
        /// </summary>
        public void Dispose()
        {
            // Each reference is removed from its list before being nulled, so a second Dispose
            // call skips both removals.
            if (_owner != null)
            {
                _owner.Remove(this);
                _owner = null;
            }
            if (_scaleSetting != null)
            {
                _scaleSetting.Profiles.Remove(this);
                _scaleSetting = null;
            }
            _curveSource = null;
            _pointModel = null;
        }

        /// <summary>
        /// Replaces the source without rebuilding any polyline; listeners are told to re-read
        /// IsValid and IsControlValid, since both depend on the new source's component flags.
        /// </summary>
        public void Update(Curve profile)
        {
            _curveSource = profile;
            NotifyPropertyChanged("IsValid");
            NotifyPropertyChanged("IsControlValid");
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public uint Id { get; private set; }

        /// <summary>
        /// Gets the coordinate system.
        /// </summary>
        /// <value>The coordinate system.</value>
        public ICoordTransform CoordTransform
        {
            get { return _coordTransform; }
        }

        /// <summary>
        /// Gets a value indicating whether [is valid].
        /// </summary>
        /// <value><c>true</c> if [is valid]; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            // Bitwise subset test: every required flag must be set in the source. Example:
            // required 0b0110 and source 0b0111 give 0b0110, so valid; source 0b0101 gives 0b0100,
            // so invalid. A required value of zero makes any non-null source valid.
            get { return _curveSource != null && (_curveSource.CurveComponents & _pointsValidity) == _pointsValidity; }
        }

        /// <summary>
        /// Is the curve control valid.
        /// </summary>
        public bool IsControlValid
        {
            get { return _curveSource != null && (_curveSource.CurveComponents & _controlPointsValidity) == _controlPointsValidity; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get
            {
                // Without a visibility callback the curve counts as visible; otherwise the
                // callback runs on every read, so the result follows current state.
                if (IsVisibleValue == null)
                    return true;
                return IsVisibleValue();
            }
        }
        private Func<bool> IsVisibleValue { get; set; }

        /// <summary>
        /// Gets the name of the display.
        /// </summary>
        /// <value>The display name.</value>
        public String DisplayName { get; private set; }

        /// <summary>
        /// Gets the units
        /// </summary>
        public String Units { get; private set; }

        /// <summary>
        /// Gets the color of the display.
        /// </summary>
        /// <value>The color of the display.</value>
        public string DisplayColorName { get; private set; }

        /// <summary>
        /// Gets the scaling settings.
        /// </summary>
        /// <value>The scaling settings.</value>
        public PlotScaleSetting ScaleSetting
        {
            get { return _scaleSetting; }
        }

        /// <summary>
        /// Returns null when required flags are missing. existingObject is reused only if it is a
        /// CanvasObjectPolyline; anything else, null included, is replaced by a new polyline with
        /// this curve's id, colour and transform. Markers are drawn only when IsControlValid holds,
        /// and visibility is applied after building.
        /// </summary>
        public ICanvasObject BuildPolyline(ICanvasObject existingObject, ICurvesView view, IViewSettings viewSettings, Graphics g)
        {
            if (!IsValid)
                return null;
            var points = _curveSource.Interpolator;
            var polyline = existingObject is CanvasObjectPolyline ? existingObject as CanvasObjectPolyline :
                new CanvasObjectPolyline(Id, DisplayColorName, CoordTransform, viewSettings);
            // Build and show polyline

            BuildPolylineFrom(polyline, points, _pointModel, IsControlValid, view, viewSettings, g, _curveSource);
            polyline.IsVisible = IsVisible;
            return polyline;
        }

        /// <summary>
        /// Reports each interpolated point as (x, value, false), then, if requested and the control
        /// flags are present, each control point as (x, value, true). The callback's bool result is
        /// not read, so returning false does not stop the enumeration.
        /// </summary>
        public void EnumPoints(Func<double, double, bool, bool> enumerator, bool includeControlPoints)
        {
            if (enumerator == null)
                return;
            var points = _curveSource.Interpolator;
            if (points != null && points.Points != null)
                foreach (var p in points.Points)
                {
                    double x = p.X;
                    double val = _pointModel.GetValue(p);
                    enumerator(x, val, false);
                }
            if (points != null && includeControlPoints && IsControlValid)
                foreach (var cp in points.ControlPoints)
                {
                    double x = cp.X;
                    double val = _pointModel.GetValue(cp);
                    enumerator(x, val, true);
                }
        }

        /// <summary>
        /// Applies the scaling settings to the coordinate transform of this curve.
        /// </summary>
        public void ApplyScalingSettings(ICoordTransform anchorTransform, ref double anchorStep, bool horizontalOnly)
        {
            // With an owner, the whole owner list goes to the scale setting so its curves can be
            // fitted as a group; anchorStep is passed by ref, so the setting may change it for the
            // caller.
            IList<ICurve> curves = _owner ?? new ICurve[] { this };
            _scaleSetting.ApplyToTransform(curves, _coordTransform, anchorTransform, ref anchorStep,
                _scaleSetting.MinValue, _scaleSetting.MaxValue, _scaleSetting.IsAuto, horizontalOnly);
        }

        /// <summary>
        /// Dash and gap of equal length (2) give the dotted look of curves drawn without control
        /// points.
        /// </summary>
        const float DashLen = 2.0f;
        private static readonly float[] DASH_PATTERN = new float[] { DashLen, DashLen };

        /// <summary>
        /// Builds curve points.
        /// </summary>
        /// <param name="polyline">Deatiled description/definition of parameter.</param>
        /// <param name="points">Deatiled description/definition of parameter.</param>
        /// <param name="sourceElement">Deatiled description/definition of parameter.</param>
        /// <param name="generateControlPoints">Deatiled description/definition of parameter.</param>
        /// <param name="view">Deatiled description/definition of parameter.</param>
        /// <param name="viewSettings">Deatiled description/definition of parameter.</param>
        private static void BuildPolylineFrom(CanvasObjectPolyline polyline, IInterpolator points, PointViewModel sourceElement, 
            bool generateControlPoints, ICurvesView view, IViewSettings viewSettings, Graphics g, Curve curve)
        {
            polyline.Dispose();
            // Build control points
            if (points != null && generateControlPoints)
            {
                ProfileControlPoint prevPoint = null;
                // Each control point is converted from data coordinates through the polyline's
                // transform into a marker that carries the point, its value model, its lock flags
                // and the curve.
                foreach (var point in points.ControlPoints)
                {
                    double x = point.X;
                    double y = sourceElement.GetValue(point);
                    polyline.Transform.Convert(ref x, ref y);
                    polyline.AddChild(new CanvasObjectControlPoint(x, y, point, sourceElement, point.IsXLocked, point.IsYLocked, view, polyline.Transform, viewSettings, curve));
                    // A label needs a view, a non-empty name, ShowNameInGraph and a previous
                    // control point, so the first control point is never labelled; the label sits
                    // midway between this point and the previous one.
                    if (view != null && !string.IsNullOrEmpty(point.DisplayName) && prevPoint != null && point.ShowNameInGraph)
                    {
                        double lblX = 0, lblY = 0;
                        // Example: previous point at x=2 with value 10 and this point at x=6 with
                        // value 30 give a label anchor of (4, 20) before conversion.
                        lblX = (point.X + prevPoint.X) * 0.5;
                        lblY = (sourceElement.GetValue(point) + sourceElement.GetValue(prevPoint)) * 0.5;
                        polyline.Transform.Convert(ref lblX, ref lblY);
                        CanvasObjectLabel label = new CanvasObjectLabel(lblX, lblY, point.DisplayName, string.Empty, polyline.Transform, viewSettings);
                        // Without a Graphics object the width counts as zero and the label is left
                        // uncentred.
                        SizeF dim = g != null ? g.MeasureString(label.Text, label.Font) : new SizeF(0, 0);

                        double labelX = lblX, labelY = lblY;
                        // Centring happens in the root transform's output space, where the
                        // measured text width applies: the anchor is converted there, shifted left
                        // by half the width, and converted back before being stored in Left.
                        view.Root.Transform.Convert(ref labelX, ref labelY);
                        labelX -= dim.Width * 0.5;
                        view.Root.Transform.ConvertBack(ref labelX, ref labelY);
                        label.Left = labelX;

                        label.ForegroundColor = polyline.ForegroundColor;
                        polyline.AddChild(label);
                    }
                    prevPoint = point;
                }
            }
            // Build curve points
            if (points != null && points.Points != null)
            {
                // Solid lines mark curves whose control points are shown, and the custom dash
                // marks the rest. Each segment copies the polyline's style when it is created, so
                // the style must be set before the loop.
                if (generateControlPoints)
                {
                    polyline.DashPattern = null;
                    polyline.DashStyle = DashStyle.Solid;
                }
                else
                {
                    polyline.DashPattern = DASH_PATTERN;
                    polyline.DashStyle = DashStyle.Custom;
                }

                polyline.SetModel(curve);

                // The first point only seeds prevPoint, and each later point adds a line from the
                // previous one, so N points give N-1 segments and a single point draws nothing.
                CanvasObjectPoint prevPoint = null;
                foreach (var point in points.Points)
                {
                    double x = point.X;
                    double y = sourceElement.GetValue(point);
                    polyline.Transform.Convert(ref x, ref y);
                    if (prevPoint != null)
                    {
                        var currPoint = new CanvasObjectPoint(x, y, polyline.Transform, viewSettings);
                        var line = new CanvasObjectLine(prevPoint, currPoint, polyline.Transform, polyline.DashStyle, polyline.DashPattern, viewSettings);
                        line.LineWidth = polyline.LineWidth;
                        polyline.AddChild(line);
                        prevPoint = currPoint;
                    }
                    else
                    {
                        prevPoint = new CanvasObjectPoint(x, y, polyline.Transform, viewSettings);
                    }
                }
            }
        }
    }
}
