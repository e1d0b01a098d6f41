/*
 * Builds a three-axis coordinate-system node for a 3D scope view and keeps it in step with the 2D
 * scope view and both settings objects. The constructor subscribes to property events, then
 * creates X, Y and Z axis children whose length, ticks and label positions are recomputed per
 * camera in UpdateDataCore. Range labels are TraceRangeTextEntry objects held in two parallel
 * lists indexed by trace number, one for the positive end and one for the negative end. The axes
 * pull entries from these lists, so the lists must be resized before the axes are rebuilt. One
 * shared material, built from the axis color and the material factors, is applied by each axis
 * renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using PointF = System.Drawing.PointF;
using StringAlignment = System.Drawing.StringAlignment;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    class Scope3DCS : Node
    {
        public Scope3DCS(Scope3DView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            // _view is assigned before the axes are built because axis methods read it back
            // through _cs._view.
            _view = view;

            _view.Settings.PropertyChanged += View3DSettings_PropertyChanged;

            ScopeView viewScope = view.View2D;
            viewScope.PropertyChanged += View2D_PropertyChanged;
            viewScope.TracePropertyChanged += view2D_TracePropertyChanged;
            viewScope.Settings.PropertyChanged += View2DSettings_PropertyChanged; ;

            // Visibility follows ShowCS from the start, not only after a later change event.
            this.Hidden = !_view.Settings.ShowCS;

            _axisX = new Scope3DAxis(this, Vector3.UnitX, "X");
            AddChild(_axisX);
            _axisY = new Scope3DAxis(this, Vector3.UnitY, "Y");
            AddChild(_axisY);
            _axisZ = new Scope3DAxis(this, Vector3.UnitZ, "Z");
            AddChild(_axisZ);

            // Order matters: the label lists must hold one entry per trace before UpdateAxes
            // indexes them by trace number.
            UpdateTraceRangeLabels();
            UpdateAxes();
            UpdateAxesFont(viewScope.Font);
            UpdateThickness();
            UpdateMaterial();
        }

        /// <summary>
        /// Text label for one trace's full-scale value at one end of an axis: scale times range
        /// times grid count, or a unit name for angular traces. It does not subscribe to events
        /// itself; the owning node forwards them to its handlers.
        /// </summary>
        private class TraceRangeTextEntry : DrawImageWithDrawing.DrawTextEntry
        {
            private ScopeView _view;
            private Int32 _trace;

            /// <summary>
            /// Signed factor applied to the range: 0.5 or -0.5 on centered axes, 1 or -1 otherwise.
            /// A change bumps _writeID and rebuilds the text, while setting the same value does
            /// nothing.
            /// </summary>
            public Double Scale
            {
                get
                {
                    return (_scale);
                }
                set
                {
                    if (_scale == value)
                        return;
                    _scale = value;
                    _writeID++;
                    UpdateText();
                }
            }
            private Double _scale = 1;

            public TraceRangeTextEntry(ScopeView view, Int32 trace)
            {
                _view = view;
                _trace = trace;

                this.Font = view.Font;
                // Text color starts as the trace's pen color and afterwards follows PenColor
                // events for this trace only.
                this.ClrText = view.GetTrace(trace).PenColor;
                UpdateText();
            }

            /// <summary>
            /// Rebuilds the text on Mode, GridCount and DPI changes and takes over the view's font
            /// on Font changes; other properties are ignored.
            /// </summary>
            public void OnView_PropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Mode":
                        UpdateText();
                        break;
                    case "Font":
                        Font = _view.Font;
                        break;
                    case "GridCount":
                        UpdateText();
                        break;
                    case "DPI":
                        UpdateText();
                        break;
                }
            }

            public void OnView_TracePropertyChanged(ScopeView.ScopeTrace trace, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    // Range-related changes rebuild the text of every entry, because a change on a
                    // lead trace can alter the label of a trace locked to it.
                    case "LockRanges":
                    case "Range":
                    case "IsInDegrees":
                        UpdateText();
                        break;
                    case "PenColor":
                        if (trace.Index == _trace)
                            ClrText = trace.PenColor;
                        break;
                }
            }

            /// <summary>
            /// Returns without touching Text when the trace or its lead is missing, so the previous
            /// text stays.
            /// </summary>
            private void UpdateText()
            {
                ScopeView.ScopeTrace me = _view.GetTrace(_trace);
                if (me == null)
                    return;
                ScopeView.ScopeTrace lead = me.LeadTrace;
                if (lead == null)
                    return;

                if (me.IsAngularTrace)
                {
                    // A trace locked to a different lead uses the lead's unit and range; a trace
                    // that is its own lead uses its own values.
                    Boolean isInDegree = (lead != me && lead.LockRanges) ? lead.IsInDegrees : me.IsInDegrees;
                    String strUnit = (isInDegree) ? "deg" : "rad";
                    this.Text = strUnit;
                }
                else
                {
                    Double range = (lead != me && lead.LockRanges) ? lead.Range : me.Range;
                    // Example: range 0.5 and GridCount 8 with Scale 0.5 give 2, and -2 for the
                    // negative entry; with Scale 1 the result is 4. G4 keeps four significant
                    // digits.
                    this.Text = (_scale * range * me.View.GridCount).ToString("G4");
                }
            }
        }

        /// <summary>
        /// Both lists always grow and shrink together, so index n refers to trace n in each of
        /// them.
        /// </summary>
        private List<TraceRangeTextEntry> _textRangesP = new List<TraceRangeTextEntry>();
        private List<TraceRangeTextEntry> _textRangesM = new List<TraceRangeTextEntry>();

        private void view2D_TracePropertyChanged(ScopeView.ScopeTrace trace, ScopeView.TracePropertyChangedEventArgs args)
        {
            // Visibility changes can add or drop labels, so the axes are rebuilt before the event
            // is forwarded.
            if (args.PropertyName == "IsVisible")
            {
                UpdateAxes();
            }

            foreach (TraceRangeTextEntry entry in _textRangesP)
                entry.OnView_TracePropertyChanged(trace, args);
            foreach (TraceRangeTextEntry entry in _textRangesM)
                entry.OnView_TracePropertyChanged(trace, args);
        }

        private void View2D_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Mode":
                    UpdateAxes();
                    break;

                // The labels are resized first because UpdateAxes indexes the lists up to the new
                // trace count.
                case "NumTraces":
                    UpdateTraceRangeLabels();
                    UpdateAxes();
                    break;

                case "Font":
                    UpdateAxesFont(_view.View2D.Font);
                    break;

                case "DPI":
                    UpdateThickness();
                    break;
            }

            // Every event is also forwarded to all label entries, which filter by property name
            // themselves.
            foreach (TraceRangeTextEntry entry in _textRangesP)
                entry.OnView_PropertyChanged(sender, e);
            foreach (TraceRangeTextEntry entry in _textRangesM)
                entry.OnView_PropertyChanged(sender, e);
        }

        private void UpdateTraceRangeLabels()
        {
            ScopeView viewScope = _view.View2D;
            if (viewScope == null)
                return;
            Int32 reqNumTrace = viewScope.NumTraces;
            Int32 hasNumTrace = _textRangesP.Count;
            // Creates the missing entries after the current end, or removes surplus ones from the
            // end; when the counts match, the removal loop runs zero times. Example: going from 3
            // to 5 traces adds entries 3 and 4 to both lists.
            if (reqNumTrace > hasNumTrace)
            {
                for (Int32 std = hasNumTrace; std < reqNumTrace; std++)
                {
                    TraceRangeTextEntry entryP = new TraceRangeTextEntry(viewScope, std);
                    _textRangesP.Add(entryP);
                    TraceRangeTextEntry entryM = new TraceRangeTextEntry(viewScope, std);
                    _textRangesM.Add(entryM);
                }
            }
            else
            {
                for (Int32 std = hasNumTrace - 1; std >= reqNumTrace; std--)
                {
                    _textRangesP.RemoveAt(std);
                    _textRangesM.RemoveAt(std);
                }
            }
        }

        private Scope3DView _view;
        private Scope3DAxis _axisX;
        private Scope3DAxis _axisY;
        private Scope3DAxis _axisZ;
        /// <summary>
        /// Shared by all three axes: UpdateMaterial rewrites it in place, and each
        /// Scope3DRenderAxis assigns it to the device on every render.
        /// </summary>
        private Material _material = new Material()
        {
            Alpha = 1,
            Power = 96,
        };

        private void UpdateThickness()
        {
            // Base thickness in pixels, from which all axis sizes derive. Example: thickness 1.5
            // gives a width of 3, a tip width of 7 and a tip length of 10 pixels, the same on all
            // three axes.
            Single thickness = (Single)(_view.View2D.Settings.sizeAxis * _view.View2D.DPI);
            Single wip;
            _axisY.WidthInPixels = wip = _axisZ.WidthInPixels = _axisX.WidthInPixels = thickness * 2;
            _axisY.TipWidthInPixels = wip = _axisZ.TipWidthInPixels = _axisX.TipWidthInPixels = thickness * 2 + 4;
            _axisY.TipLengthInPixels = wip = _axisZ.TipLengthInPixels = _axisX.TipLengthInPixels = thickness * 4 + 4;
        }

        private void UpdateAxes()
        {
            // Each axis takes labels from a different member of a trace group: X from the lead, Y
            // from lead+1 and Z from lead+2.
            _axisX.SetCenteredAndRanges(isCentered: true, subTraceOffset: 0);
            _axisY.SetCenteredAndRanges(isCentered: true, subTraceOffset: 1);
            _axisZ.SetCenteredAndRanges(isCentered: true, subTraceOffset: 2);
        }

        private void UpdateAxesFont(Font font)
        {
            _axisX.SetFont(font);
            _axisY.SetFont(font);
            _axisZ.SetFont(font);
        }

        private void View3DSettings_PropertyChanged(Object Sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ShowCS":
                    Hidden = !_view.Settings.ShowCS;
                    break;

                // A change in any of the three material factors rebuilds the shared material, just
                // as an axis color change does.
                case "mtrlDiffuseFactor":
                case "mtrlAmbientFactor":
                case "mtrlSpecularFactor":
                    UpdateMaterial();
                    break;
            }
        }

        private void View2DSettings_PropertyChanged(Object Sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "sizeAxis":
                    UpdateThickness();
                    break;

                case "clrAxis":
                    UpdateMaterial();
                    break;
            }
        }

        private void UpdateMaterial()
        {
            Scope3DHelpers.SetMaterialFromColor(ref _material, _view.View2D.Settings.clrAxis, _view.Settings);
            // Marks the node for redraw, since the material only takes effect when the axes
            // render.
            this.SetModified();
        }

        public override void Dispose()
        {
            // _view is cleared before unsubscribing, so a second Dispose call finds null and does
            // nothing.
            Scope3DView view = _view;
            _view = null;
            if (view != null)
            {
                view.Settings.PropertyChanged -= View3DSettings_PropertyChanged;
                view.View2D.PropertyChanged -= View2D_PropertyChanged;
                view.View2D.Settings.PropertyChanged -= View2DSettings_PropertyChanged;
                view.View2D.TracePropertyChanged -= view2D_TracePropertyChanged;
            }
        }
    
        /// <summary>
        /// One axis arrow along a fixed unit direction, with two tick cylinders and two range-label
        /// drawings. Pixel sizes are turned into world lengths on each update using the camera's
        /// pixel-to-world scale, so arrows and ticks keep their screen size while zooming.
        /// </summary>
        private class Scope3DAxis : Jalvador.Lib3D.Model.Axis
        {
            public Vector3 Direction
            {
                get
                {
                    return _direction;
                }
                set
                {
                    if (_direction == value)
                        return;
                    _direction = value;
                    _writeId++;
                    SetModified();
                }
            }
            private Vector3 _direction;

            /// <summary>
            /// View matrix seen at the last update; SkipUpdateData compares against it to detect a
            /// camera rotation.
            /// </summary>
            private Matrix _lastCameraView;
            private Boolean _isCentered;
            private DrawImageWithDrawing _drawingAxisName;
            private DrawImageWithDrawing.DrawTextEntry _textEntryName;
            private Scope3DCS _cs;
            private Cylinder _tickP;
            private Cylinder _tickM;
            private DrawImageWithDrawing _drawingRangesP;
            private DrawImageWithDrawing _drawingRangesM;


            public Scope3DAxis(Scope3DCS cs, Vector3 direction, String axisName)
            {
                _cs = cs;
                this.Direction = direction;

                _tickP = new Cylinder(32)
                {
                    HasCap = 3,
                };
                AddChild(_tickP);
                _tickM = new Cylinder(32)
                {
                    HasCap = 3,
                };
                AddChild(_tickM);
                
                _drawingRangesP = new DrawImageWithDrawing();
                AddChild(_drawingRangesP);
                _drawingRangesM = new DrawImageWithDrawing();
                AddChild(_drawingRangesM);

                _drawingAxisName = new DrawImageWithDrawing();
                AddChild(_drawingAxisName);

                _textEntryName = new DrawImageWithDrawing.DrawTextEntry();
                _drawingAxisName.AddDrawEntry(_textEntryName);
                _textEntryName.Text = axisName;
            }

            public void SetFont(Font font)
            {
                _textEntryName.Font = font;
            }

            /// <summary>
            /// Rebuilds which label entries this axis shows. The entries are owned by the parent's
            /// lists and are re-added on each call, with their Scale set for this axis mode.
            /// </summary>
            public void SetCenteredAndRanges(Boolean isCentered, Int32 subTraceOffset)
            {
                _writeId++;
                SetModified();

                _isCentered = isCentered;

                _drawingRangesP.ClearDrawEntries();
                _drawingRangesM.ClearDrawEntries();
                ScopeView viewScope = _cs._view.View2D;
                // Example: six traces forming two groups led by 0 and 3 give X labels for 0 and 3,
                // Y labels for 1 and 4 and Z labels for 2 and 5. Angular traces, traces with a
                // hidden lead and groups whose last index lies past the trace count are left out.
                for (Int32 std = 0, tc = viewScope.NumTraces; std < tc; std++)
                {
                    ScopeView.ScopeTrace trace = viewScope.GetTrace(std);
                    if (trace.IsAngularTrace)
                        continue;
                    if (trace.LeadTrace.IsVisible == false)
                        continue;
                    if (std != trace.LeadTrace.Index + subTraceOffset)
                        continue;
                    if (trace.LastTraceIndex >= tc)
                        continue;

                    // This indexing assumes the label lists already hold NumTraces entries.
                    var entryP = _cs._textRangesP[std];
                    // Centered axes run from -0.5 to 0.5, so each end shows half the full range;
                    // uncentered axes show the full range at 1.
                    entryP.Scale = isCentered ? 0.5 : 1;
                    _drawingRangesP.AddDrawEntry(entryP);
                    var entryM = _cs._textRangesM[std];
                    entryM.Scale = isCentered ? -0.5 : -1;
                    _drawingRangesM.AddDrawEntry(entryM);
                }
            }

            protected override Boolean SkipUpdateData(ICameraParameters cameraParams)
            {
                if (base.SkipUpdateData(cameraParams))
                {
                    // Even when the base would skip, the update still runs if the view matrix
                    // changed, because the label offsets depend on the view orientation.
                    return cameraParams.Viewport.Equals(ref _lastCameraView);
                }
                else
                    return (false);
            }

            protected override void UpdateDataCore(ICameraParameters cameraParams)
            {
                Single scalePixelToWorld = cameraParams.PixelToWorldScale;
                _lastCameraView = cameraParams.Viewport;
                // At least 16 pixels of axis extend past the outer tick, so the arrow head clears
                // it.
                Single arrowDistance = Math.Max(16f, TipLengthInPixels + TipWidthInPixels);

                if (_isCentered)
                {

                    // Example: with a pixel-to-world scale of 0.01 and an arrowDistance of 20, a
                    // centered axis ends at 0.7. With a tip width of 7 it starts at -0.66, because
                    // the tail uses max(16, 7) pixels.
                    StartPoint = -_direction * (0.5f + scalePixelToWorld * Math.Max(16f, TipWidthInPixels));
                    EndPoint = _direction * (0.5f + scalePixelToWorld * arrowDistance);
                }
                else
                {
                    StartPoint = Vector3.Zero;
                    EndPoint = _direction * (1 + scalePixelToWorld * arrowDistance);
                }

                _drawingAxisName.Position = EndPoint;
                _drawingAxisName.VerticalAlignment = StringAlignment.Far;


                Single firstTickMark = _isCentered ? 0.5f : 1f;
                // Each tick starts one pixel before its mark and extends two pixels along the
                // axis, so it spans the mark symmetrically. The negative tick is hidden on
                // uncentered axes.
                _tickP.BasePoint = _direction * (firstTickMark - scalePixelToWorld);
                _tickM.Hidden = !_isCentered;
                _tickM.BasePoint = _direction * (-0.5f - scalePixelToWorld);
                _tickM.Orientation = _tickP.Orientation = _direction * 2 * scalePixelToWorld;
                _tickM.Diameter = _tickP.Diameter = TipWidthInPixels * scalePixelToWorld;

                Vector3 directionInScreen;
                // The direction is transformed by the view matrix; its components weight the label
                // offset below.
                Vector3.Transform(ref _direction, ref _lastCameraView, out directionInScreen);
                // The offset is built from the first three view-matrix columns. The first column's
                // weight grows as the axis turns away from screen x, the second's as it turns away
                // from screen y, and the third gets a fixed share. The sum is scaled to half the
                // tip width in pixels, so the labels sit beside the ticks.
                Vector3 ticknumberOffset = (Vector3)((Single)Math.Sqrt(directionInScreen.Z * directionInScreen.Z + directionInScreen.Y * directionInScreen.Y) * cameraParams.Viewport.Column1 -
                    (Single)Math.Sqrt(directionInScreen.Z * directionInScreen.Z + directionInScreen.X * directionInScreen.X) * cameraParams.Viewport.Column2 +
                    2 * cameraParams.Viewport.Column3) * scalePixelToWorld * TipWidthInPixels / 2;
                _drawingRangesP.Position = _direction * firstTickMark + ticknumberOffset;
                _drawingRangesM.Hidden = !_isCentered;
                _drawingRangesM.Position = _direction * -0.5f + ticknumberOffset;

                // The base update runs last, so it sees the new start and end points.
                base.UpdateDataCore(cameraParams);
            }

            public override IRenderTarget CreateRenderTarget(I3DEngine engine)
            {
                return (new Scope3DRenderAxis(this, engine));
            }

            private class Scope3DRenderAxis : RenderAxis
            {
                private Scope3DAxis _axis;

                public Scope3DRenderAxis(Scope3DAxis axis, I3DEngine engine) : base(axis, engine)
                {
                    _axis = axis;
                }

                /// <summary>
                /// The shared coordinate-system material is set before drawing, and lighting is
                /// added to the inherited states so that the material is lit.
                /// </summary>
                public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
                {
                    fp.Device.Material = _axis._cs._material;
                    return (base.Render(fp, ref matLocalToWorld, inheritedStates | DeviceState.RS_Lighting));
                }
            }
        }
    }
}
