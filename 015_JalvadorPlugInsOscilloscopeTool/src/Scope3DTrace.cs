/*
 * Turns one 2D scope trace's samples into an array of nullable 3D control points that a renderer
 * draws and that ray picking searches. Change events from the 2D view only set a dirty flag;
 * UpdateVertices rebuilds the points when the flag is set, either in XYZ mode, where the lead
 * trace and the two traces after it supply x, y and z, or in Yt mode, where x is the normalized
 * sample index, y the scaled value and z the trace's slot. The point array is shared with the
 * renderer target and is written and read under Lock. FindControlPoint rebuilds if needed and then
 * keeps the point nearest a ray.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;

using SharpDX;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class Scope3DTrace : SpatialObject
    {
        /// <summary>
        /// Original holds raw values (in Yt mode: sample index, value, trace index); XYZ holds the
        /// same point scaled for display.
        /// </summary>
        public struct ControlPoint
        {
            public Vector3 Original;
            public Vector3 XYZ;
        }

        public ScopeView.ScopeTrace Trace2D
        {
            get { return _trace2D; }
        }
        public Scope3DView View
        {
            get { return _view; }
        }

        /// <summary>
        /// Returns the live array, so readers should hold Lock. Null entries mark gaps, and because
        /// the array only ever grows, the unused tail is set to null.
        /// </summary>
        public ControlPoint?[] ControlPoints
        {
            get { return _controlPoints; }
        }

        public object Lock
        {
            get { return _lock; }
        }

        /// <summary>
        /// Setting any value, even an unchanged one, marks the points dirty so the next
        /// UpdateVertices rebuilds them.
        /// </summary>
        public int HighlightIndex
        {
            get { return _highlightIndex; }
            set 
            {
                _highlightIndex = value;
                _needUpdate = true;
            }
        }

        /// <summary>
        /// Incremented at the start of every rebuild attempt that passes the dirty check, including
        /// attempts that return early.
        /// </summary>
        public int WriteID
        {
            get { return _writeID; }
        }

        private ScopeView.ScopeTrace _trace2D;
        private Scope3DView _view;

        /// <summary>
        /// Reused buffers passed by reference to the traces' Values.CopyTo; the length they have
        /// after the call is taken as the sample count.
        /// </summary>
        private double?[] _valuesX;
        private double?[] _valuesY;
        private double?[] _valuesZ;
        private ControlPoint?[] _controlPoints;

        private object _lock = new object();
        private bool _needUpdate = false;
        private int _highlightIndex = -1;
        private int _writeID = 0;

        public Scope3DTrace(ScopeView.ScopeTrace trace2D, Scope3DView view)
        {
            if (trace2D == null) { throw new ArgumentNullException("trace2D"); }
            _trace2D = trace2D;

            if (view == null) { throw new ArgumentNullException("view"); }
            _view = view;

            ScopeView v = trace2D.View;
            v.TracePropertyChanged += Trace2D_PropertyChanged;
            v.PropertyChanged += View_PropertyChanged;
        }

        private void Trace2D_PropertyChanged(object sender, ScopeView.TraceProperyChangedEventArgs e)
        {
            _needUpdate = true;
        }

        private void View_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A mode switch changes what every point means, so all entries are nulled under the
            // lock before the rebuild, and the renderer never sees points laid out for the
            // previous mode.
            if (e.PropertyName == "Mode")
            {
                lock (_lock)
                {
                    if (_controlPoints != null)
                    {
                        for (int i = 0; i < _controlPoints.Length; i++)
                        {
                            _controlPoints[i] = null;
                        }
                    }
                }
            }
            _needUpdate = true;
        }

        public override IRenderTarget CreateRendererTarget(RenderDevice device)
        {
            return new Scope3DRenderTrace(this, device);
        }

        public void UpdateVertices()
        {
            // The flag is cleared before the work, so an early return below still leaves it
            // cleared, and nothing is rebuilt until another change sets it.
            if (!_needUpdate) { return; }
            _needUpdate = false;

            _writeID++;

            int count = 0;

            ScopeView.ScopeTrace trace = this.Trace2D;
            ScopeView v = trace.View;

            switch (v.Mode)
            {
            case ViewMode.XYZ:
                {
                    // Only the lead trace builds XYZ points; the traces at Index+1 and Index+2
                    // give the Y and Z axes, and if either is missing nothing is built.
                    if (trace.LeadTrace != trace) { return; }

                    ScopeView.ScopeTrace traceX = trace;
                    ScopeView.ScopeTrace traceY = v.GetTrace(trace.Index + 1);
                    if (traceY == null) { return; }
                    ScopeView.ScopeTrace traceZ = v.GetTrace(trace.Index + 2);
                    if (traceZ == null) { return; }

                    traceX.Values.CopyTo(ref _valuesX, 0);
                    int lenX = _valuesX.Length;
                    if (lenX == 0) { return; }

                    traceY.Values.CopyTo(ref _valuesY, 0);
                    int lenY = _valuesY.Length;
                    if (lenY == 0) { return; }

                    traceZ.Values.CopyTo(ref _valuesZ, 0);
                    int lenZ = _valuesZ.Length;
                    if (lenZ == 0) { return; }

                    double oX = traceX.Offset;
                    double sX = traceX.Range;
                    double oY = traceY.Offset;
                    // With LockRanges, Y and Z reuse X's range, so all three axes share one scale.
                    double sY = trace.LockRanges ? sX : traceY.Range;
                    double oZ = traceZ.Offset;
                    double sZ = trace.LockRanges ? sX : traceZ.Range;

                    // A value maps to (value + offset) / (range * GridCount); for example range 2,
                    // GridCount 10, offset 0 and value 5 give 0.25. A range of zero or less gives
                    // factor 0 and flattens that axis to 0.
                    double fX = sX > 0.0 ? 1.0 / (sX * v.GridCount) : 0.0;
                    double fY = sY > 0.0 ? 1.0 / (sY * v.GridCount) : 0.0;
                    double fZ = sZ > 0.0 ? 1.0 / (sZ * v.GridCount) : 0.0;

                    double sampleRateX = traceX.SamplesPerSecond;
                    double sampleRateY = traceY.SamplesPerSecond;
                    double sampleRateZ = traceZ.SamplesPerSecond;
                    bool isTimeBased = traceX.IsTimeBasedTrace && traceY.IsTimeBasedTrace && traceZ.IsTimeBasedTrace;

                    bool useX = false;
                    bool useY = false;
                    bool useZ = false;

                    int maxCount;
                    int maxIndex;
                    double factorX, factorY, factorZ;

                    int dlenX = lenX - 1;
                    int dlenY = lenY - 1;
                    int dlenZ = lenZ - 1;

                    // Slower traces are resampled at the fastest rate. Example: X at 1000 Hz with
                    // 101 samples, Y at 500 Hz with 51, Z at 1000 Hz with 101: Y gets factor 0.5
                    // and useY is true, the limits are 100, 50/0.5 = 100 and 100, so maxIndex is
                    // 100 and 101 points are built. Y is read at fractional indices 0, 0.5, 1.0
                    // and so on.
                    if (isTimeBased)
                    {
                        double sampleRateMax;

                        sampleRateMax = (sampleRateX > sampleRateY ? (sampleRateX > sampleRateZ ? sampleRateX : sampleRateZ) : (sampleRateY > sampleRateZ ? sampleRateY : sampleRateZ));
                        useX = sampleRateX != sampleRateMax;
                        useY = sampleRateY != sampleRateMax;
                        useZ = sampleRateZ != sampleRateMax;

                        factorX = sampleRateX / sampleRateMax;
                        factorY = sampleRateY / sampleRateMax;
                        factorZ = sampleRateZ / sampleRateMax;

                        // The cast truncates, so the last index never reads past the shortest
                        // trace's time span.
                        int count1 = (int)Math.Min(dlenX / factorX, Math.Min(dlenY / factorY, dlenZ / factorZ));
                        maxIndex = count1;
                        maxCount = count1 + 1;
                    }
                    else
                    {
                        // Without time bases the samples are paired index by index, up to the
                        // shortest trace.
                        factorX = 1.0;
                        factorY = 1.0;
                        factorZ = 1.0;
                        maxIndex = Math.Min(dlenX, Math.Min(dlenY, dlenZ));
                        maxCount = maxIndex + 1;
                    }

                    count = maxCount;

                    lock (_lock)
                    {
                        if (_controlPoints == null || _controlPoints.Length < count)
                        {
                            Array.Resize(ref _controlPoints, count);
                        }

                        for (int i = 0; i <= maxIndex; i++)
                        {
                            // A missing sample on any axis turns the whole point into a gap.
                            double? x = useX ? ScopeDataSet.InterpolatedValue(_valuesX, i * factorX) : _valuesX[i];
                            if (!x.HasValue) { _controlPoints[i] = null; continue; }

                            double? y = useY ? ScopeDataSet.InterpolatedValue(_valuesY, i * factorY) : _valuesY[i];
                            if (!y.HasValue) { _controlPoints[i] = null; continue; }

                            double? z = useZ ? ScopeDataSet.InterpolatedValue(_valuesZ, i * factorZ) : _valuesZ[i];
                            if (!z.HasValue) { _controlPoints[i] = null; continue; }

                            _controlPoints[i] = new ControlPoint()
                            {
                                Original = new Vector3((float)x.Value, (float)y.Value, (float)z.Value),
                                XYZ = new Vector3(
                                    (float)((x.Value + oX) * fX),
                                    (float)((y.Value + oY) * fY),
                                    (float)((z.Value + oZ) * fZ))
                            };
                        }

                        // Clears entries left over from an earlier, longer rebuild.
                        for (int i = maxIndex + 1; i < _controlPoints.Length; i++)
                        {
                            _controlPoints[i] = null;
                        }
                    }
                }
                break;

            case ViewMode.Yt:
                {
                    trace.Values.CopyTo(ref _valuesY, 0);
                    count = _valuesY.Length;
                    // An empty trace returns before the lock, so the points from the previous
                    // rebuild stay in place.
                    if (count < 1) { return; }

                    // Width is the number of sample steps across the display, giving x = i /
                    // width. Example: 1000 Hz over 2 s gives width 2000, so sample 500 lands at
                    // 0.25. With FitToDisplay, SamplesPerBlock - 1 puts the last sample of a block
                    // at 1.0.
                    double width = trace.IsTimeBasedTrace ? (trace.SamplesPerSecond * v.TotalSeconds) : (v.FitToDisplay ? (double)(trace.SamplesPerBlock - 1) : (double)(v.TotalPoints));
                    double fWidth = width > 0.0 ? (1.0 / width) : 0.0;

                    double range = trace.Range;
                    double fRange = range > 0.0 ? (1.0 / (range * trace.View.GridCount)) : 0.0;

                    double offset = trace.Offset;

                    int grid = trace.View.ScopeTraces.Count();
                    // Centers each trace in its own depth slot; for example trace index 1 of 4
                    // traces gets z = 1.5 / 4 = 0.375.
                    float zOffset = ((float)trace.Index + 0.5f) / (float)grid;

                    lock (_lock)
                    {
                        if (_controlPoints == null || _controlPoints.Length < count)
                        {
                            Array.Resize(ref _controlPoints, count);
                        }

                        for (int i = 0; i < count; i++)
                        {
                            double? value = _valuesY[i];
                            if (!value.HasValue)
                            {
                                _controlPoints[i] = null;
                                continue;
                            }

                            _controlPoints[i] = new ControlPoint()
                            {
                                Original = new Vector3((float)i, (float)value.Value, (float)trace.Index),
                                XYZ = new Vector3((float)(i * fWidth), (float)((value.Value + offset) * fRange), zOffset)
                            };
                        }

                        for (int i = count; i < _controlPoints.Length; i++)
                        {
                            _controlPoints[i] = null;
                        }
                    }
                }
                break;

            default:
                return;
            }
        }

        /// <summary>
        /// The caller seeds Distance with the best distance so far, which lets one TracePointInfo
        /// collect the nearest point across several traces. Only lead traces take part. For a unit
        /// direction, d2 is the perpendicular distance from a point to the ray line. Example: point
        /// (1,1,0), pointW at the origin and direction (1,0,0) give d1 = 1, vB = (0,1,0) and d2 =
        /// 1.
        /// </summary>
        public void FindControlPoint(ref TracePointInfo tracePointInfo, Vector3 pointW, Vector3 direction)
        {
            if (_trace2D.LeadTrace != _trace2D) { return; }
            // Called outside the lock because UpdateVertices takes the lock itself while writing
            // points.
            UpdateVertices();

            lock (_lock)
            {
                if (_controlPoints == null)
                {
                    return;
                }

                for (int i = 0; i < _controlPoints.Length; i++)
                {
                    ControlPoint? p = _controlPoints[i];
                    if (!p.HasValue) { continue; }

                    Vector3 vA = p.Value.XYZ - pointW;
                    float d1 = Vector3.Dot(vA, direction);
                    Vector3 vB = vA - d1 * direction;
                    float d2 = vB.Length();
                    // The comparison is strict, so on equal distances the point found first is
                    // kept.
                    if (tracePointInfo.Distance > d2)
                    {
                        tracePointInfo.Trace = this;
                        tracePointInfo.Index = i;
                        tracePointInfo.Distance = d2;
                        tracePointInfo.Point = p.Value;
                    }
                }
            }
        }
    }
}
