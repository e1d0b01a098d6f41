/*
 * Draws one oscilloscope trace in 3D with instancing: a sphere for each valid control point and a
 * stretched unit cylinder for each segment between consecutive valid points. The constructor
 * builds the cylinder mesh on the CPU and subscribes to view, settings and camera events, whose
 * handlers only set a dirty flag or recompute materials. BuildRenderObjects must run before Render
 * draws anything, because Render returns early while the sphere vertex buffer is null. Each Render
 * calls UpdateVertices, which rebuilds the instance arrays under the trace lock only when flagged
 * dirty or when the trace's write counter changed, then uploads them to dynamic GPU buffers.
 */
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using SharpDX;
using System;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;

namespace Jalvador.PlugIns.OscilloscopeTool {
  internal class Scope3DRenderTrace : RenderTarget {
    /// <summary>
    /// Segments share the control-point material; the last point and the highlighted point each get
    /// their own material, all recomputed by UpdateMaterials.
    /// </summary>
    Material _materialControlPoint = new Material() { Alpha = 1.0f, Power = 96.0f };
    Material _materialEndPoint = new Material() { Alpha = 1.0f, Power = 96.0f };
    Material _materialHighlightPoint = new Material() { Alpha = 1.0f, Power = 96.0f };

    /// <summary>
    /// Sphere mesh comes from a cache keyed by vertex format and tessellation level, so its buffer
    /// keys can be shared between instances of this class.
    /// </summary>
    PrimitiveGenerator<PosAndNormal>.VerticesAndIndices _vertexDataSphere;
    IRenderVertexLayout _layoutSphere;
    IRenderVertexBuffer _vertexBufferSphere;
    IRenderVertexBuffer _instancesBufferSphere;
    IRenderIndexBuffer _indexBufferSphere;

    /// <summary>
    /// Cylinder mesh holds two vertex rings one unit apart along X, so a per-instance X scale of
    /// the segment length stretches it from one point to the next.
    /// </summary>
    PosAndNormal[] _verticesCylinder;
    int[] _indicicesCylinder;
    IRenderVertexLayout _layoutCylinder;
    IRenderVertexBuffer _vertexBufferCylinder;
    IRenderVertexBuffer _instancesBufferCylinder;
    IRenderIndexBuffer _indexBufferCylinder;

    Scope3DTrace _trace;
    /// <summary>
    /// Number of valid entries in _controlPoints and _lines; the arrays only grow and may be longer
    /// than these counts.
    /// </summary>
    int _countControlPoints;
    int _countLines;
    float _lastPixelToWorldScale;
    int _lastWriteID;
    /// <summary>
    /// Index into the compacted _controlPoints array, not into the trace's raw list; -1 means
    /// nothing to highlight.
    /// </summary>
    int _highlightPoint = -1;
    InstanceOffset[] _controlPoints;
    InstanceTransform[] _lines;

    /// <summary>
    /// Starts true so the first frame builds the instance data even if the write counter has not
    /// moved.
    /// </summary>
    bool _needUpdate = true;
    readonly int _cylinderSegments = 16;
    readonly int _sphereTesselation = 3;

    public Scope3DRenderTrace(Scope3DTrace trace, RenderDevice device) : base(device) {
      if (trace == null) {
        throw new ArgumentNullException(nameof(trace));
      }

      _trace = trace;
      var axisSpec = FaceList.Format.TestCoords0 | FaceList.Format.Normal;

      _vertexDataSphere = PrimitiveGenerator<PosAndNormal>.GeoShpereGenerator.GetOrCreate(axisSpec, _sphereTesselation);
      var ringCount = BufferDataGenerator.GetRingVertexCount(_cylinderSegments);
      // two rings front and back
      _verticesCylinder = new PosAndNormal[ringCount * 2];
      var matUnitX = Matrix.RotationY(MathUtil.DegreesToRadians(90.0f));
      // The returned offset is where the second ring starts, which is ringCount.
      var offset = BufferDataGenerator.WriteRingVertices(_cylinderSegments, _verticesCylinder, 0, axisSpec, matUnitX, matUnitX);
      // second ring front
      var matMove = matUnitX * Matrix.Translation(Vector3.UnitX);
      BufferDataGenerator.WriteRingVertices(_cylinderSegments, _verticesCylinder, offset, axisSpec, matMove, matUnitX);

      _indicicesCylinder = new int[BufferDataGenerator.GetCylinderIndexStripCount(_cylinderSegments)];
      // The strip joins the ring starting at vertex 0 with the ring starting at vertex ringCount.
      BufferDataGenerator.WriteCylinderIndexStrip(_cylinderSegments, 0, ringCount, _indicicesCylinder, 0);

      // Materials must be valid before the first Render, since Render assigns them without
      // checking.
      UpdateMaterials();
      ScopeView.ScopeTrace trace2d = trace.Trace2D;
      ScopeView view2d = trace2d.View;
      // Every handler attached here is detached in Dispose; a new subscription needs a matching
      // removal there.
      view2d.TracePropertyChanged += View2d_TracePropertyChanged;
      view2d.PropertyChanged += View2d_PropertyChanged;
      view2d.Settings.PropertyChanged += View2d_Settings_PropertyChanged;
      trace.View.Settings.PropertyChanged += View_Settings_PropertyChanged;

      Camera cam = _trace.View.Engine.Camera;
      cam.CameraUpdated += Camera_CameraUpdated;
      // initially update Viewproperties
      _lastPixelToWorldScale = cam.PixelToWorldScale;
    }

    /// <summary>
    /// Only detaches events; GPU resources are released separately in DestroyRenderObjects.
    /// </summary>
    public override void Dispose() {
      if (_trace != null) {
        ScopeView.ScopeTrace trace2d = _trace.Trace2D;
        ScopeView view2d = trace2d.View;
        view2d.TracePropertyChanged -= View2d_TracePropertyChanged;
        view2d.PropertyChanged -= View2d_PropertyChanged;
        view2d.Settings.PropertyChanged -= View2d_Settings_PropertyChanged;
        _trace.View.Settings.PropertyChanged -= View_Settings_PropertyChanged;
        Camera cam = _trace.View.Engine.Camera;
        cam.CameraUpdated -= Camera_CameraUpdated;
      }
      base.Dispose();
    }

    private void Camera_CameraUpdated(object sender, EventArgs e) {
      // Radii are in world units derived from the pixel scale, so a zoom change needs new instance
      // data while a change that leaves the scale alone does not.
      if (sender is Camera c && _lastPixelToWorldScale != c.PixelToWorldScale) {
        _lastPixelToWorldScale = c.PixelToWorldScale;
        _needUpdate = true;
      }
    }

    /// <summary>
    /// Any trace property marks the geometry dirty; a pen color change also recomputes materials,
    /// as both the spheres and segments use it.
    /// </summary>
    private void View2d_TracePropertyChanged(object sender, ScopeView.TraceProperyChangedEventArgs e) {
      _needUpdate = true;
      switch (e.PropertyName) {
      case nameof(ScopeView.ScopeTrace.PenColor): // color changed
        UpdateMaterials();
        break;
      }
    }

    private void View2d_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      _needUpdate = true;
    }

    private void View2d_Settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      _needUpdate = true;
      switch (e.PropertyName) {
      case nameof(ViewerSettings.clrEndPoint):
        UpdateMaterials();
        break;
      }
    }

    /// <summary>
    /// These factors only feed the materials, which Render reads directly, so no geometry rebuild
    /// is flagged.
    /// </summary>
    private void View_Settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
      case nameof(Scope3DViewSettings.mtrlDiffuseFactor):
      case nameof(Scope3DViewSettings.mtrlAmbientFactor):
      case nameof(Scope3DViewSettings.mtrlSpecularFactor):
        UpdateMaterials();
        break;
      }
    }

    private void UpdateMaterials() {
      ScopeView.ScopeTrace trace2d = _trace.Trace2D;
      ViewerSettings settings2d = trace2d.View.Settings;
      Scope3DViewSettings settings3d = _trace.View.Settings;

      Scope3DHelpers.SetMaterialFromColor(ref _materialControlPoint, trace2d.PenColor, settings3d);
      Scope3DHelpers.SetMaterialFromColor(ref _materialEndPoint, settings2d.clrEndPoint, settings3d);
      // Adding white and halving gives the average of the pen color and white; pure red (1,0,0)
      // becomes (1,0.5,0.5).
      var ci = Scope3DHelpers.DrawingColorToColor3(trace2d.PenColor) + Color3.White;
      Scope3DHelpers.SetMaterialFromColor3(ref _materialHighlightPoint, ci * 0.5f, settings3d);
    }

    public override ISpatialObject DataOrigin => _trace;

    public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates) {
      var myStopWatch = new Stopwatch();
      myStopWatch.Start();
      // Hidden traces, missing GPU buffers or a trace invisible in the 2D view draw nothing and
      // change no device state.
      if (Hidden || _vertexBufferSphere == null || _trace == null || _trace.Hidden || !_trace.Trace2D.IsVisible) {
        return inheritedStates;
      }
      UpdateVertices(fp);

      // Checked after UpdateVertices because the counts it sets decide whether anything is drawn.
      if(_countControlPoints == 0) {
        return inheritedStates;
      }

      RenderDevice device = fp.Device;
      // Material and transformation are excluded because this method sets both itself.
      device.RestoreStatesExcept(inheritedStates | DeviceState.Material
        | DeviceState.Transformation);
      device.WorldTransform = matLocalToWorld;

      if (_countLines > 0) {
        _layoutCylinder.SetCurrent();
        _vertexBufferCylinder.SetCurrent(0);
        _instancesBufferCylinder.SetCurrent(1);
        _indexBufferCylinder.SetCurrent();
        device.Material = _materialControlPoint;
        // A triangle strip with N indices yields N-2 triangles.
        device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleStrip, 0, 0, _verticesCylinder.Length,
            0, _indicicesCylinder.Length - 2, 0, _countLines);
      }
      if (_countControlPoints > 0) {
        _layoutSphere.SetCurrent();
        _vertexBufferSphere.SetCurrent(0);
        _instancesBufferSphere.SetCurrent(1);
        _indexBufferSphere.SetCurrent();

        // All instances but the last use the control-point material; with 5 points, instances 0 to
        // 3 are drawn here and instance 4 below with the end-point material.
        if (_countControlPoints > 1) {
          device.Material = _materialControlPoint;
          device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, 0, _vertexDataSphere.Vertices.Length,
              0, _vertexDataSphere.Indices.Length / 3, 0, _countControlPoints - 1);

        }
        device.Material = _materialEndPoint;
        device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, 0, _vertexDataSphere.Vertices.Length,
           0, _vertexDataSphere.Indices.Length / 3, _countControlPoints -1, 1);
        // Draws the highlighted sphere again at its own instance index with the highlight
        // material.
        if (_highlightPoint >= 0) {
          device.Material = _materialHighlightPoint;
          device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, 0, _vertexDataSphere.Vertices.Length,
             0, _vertexDataSphere.Indices.Length / 3, _highlightPoint, 1);
        }
      }
      return inheritedStates;
    }

    void UpdateVertices(IFrameParameters fp) {
      int writeID = _trace.WriteID;
      // Skips all work when nothing was flagged and the trace data has not been rewritten since
      // the last build.
      if(!_needUpdate && _lastWriteID == writeID) {
        return;
      }
      _needUpdate = false;
      _lastWriteID = writeID;

      // Counts are cleared before the lock so every early return inside it leaves Render with
      // nothing to draw.
      _countControlPoints = _countLines = 0;
      _highlightPoint = -1;
      int countContolPoints = 0;
      Scope3DTrace.ControlPoint?[] controlPoints;
      // avoid race condition between accessing control points and update again
      lock (_trace.Lock) {
        _trace.UpdateVertices();
        controlPoints = _trace.ControlPoints;
        if (controlPoints == null) {
          return;
        }
        countContolPoints = controlPoints.Length;
        if (countContolPoints < 1) {
          return;
        }
        var trace2d = _trace.Trace2D;
        var scopeView = trace2d.View;
        int setControlPointIndex = 0;
        int setLinesIndex = 0;
        ICameraParameters camPara = fp.CameraParameters;
        // Converts the pixel-based settings to world units; a pixel scale of 0.01 and sizeTrace
        // 1.5 give a line radius of 0.03.
        float oneToWorld = 2.0f * camPara.PixelToWorldScale;
        float lineRadius = trace2d.View.Settings.sizeTrace * oneToWorld;
        // Spheres are never thinner than the segments joining them.
        float cpRadius = Math.Max(trace2d.View.Settings.sizeDataPoint * oneToWorld, lineRadius);
        float endPointRadius = Math.Max(trace2d.View.Settings.sizeEndPoint * oneToWorld, lineRadius);

        switch (scopeView.Mode) {
        case ViewMode.XYZ:
          // In XYZ mode only the lead trace renders geometry; others keep zero counts.
          if (trace2d.LeadTrace != trace2d) {
            return;
          }
          // The arrays grow to the raw point count, which bounds both the point and segment
          // counts.
          if (_controlPoints == null || _controlPoints.Length < countContolPoints) {
            Array.Resize(ref _controlPoints, countContolPoints);
          }
          if (_lines == null || _lines.Length < countContolPoints) {
            Array.Resize(ref _lines, countContolPoints);
          }
          Vector3 last = Vector3.Zero; // should be unreachable since (first) control point always has value
          bool pointWasSet = false;
          // A null entry sets pointWasSet to false, so no segment is drawn across a gap in the
          // data.
          for (int i = 0; i < countContolPoints; i++) {
            Scope3DTrace.ControlPoint? c = controlPoints[i];
            if (c.HasValue) {
              // GPU instance data
              if (_trace.HighlightIndex == i) {
                _highlightPoint = setControlPointIndex;
              }
              Vector3 v = c.Value.XYZ;
              _controlPoints[setControlPointIndex++].Offset = new Vector4(v, cpRadius);
              if (pointWasSet) {
                var dir = v - last;
                float len = dir.Length();
                // A zero-length segment has no direction; it is skipped and last stays at the
                // previous point.
                if (MathUtil.IsZero(len)) {
                  continue;
                }
                dir.Normalize(); // normalized !
                // Builds an orthonormal basis whose local X is the segment direction; the cross
                // product with X gives a perpendicular unless dir lies on the X axis.
                var xaxis = Vector3.Cross(Vector3.UnitX, dir);
                float norm = xaxis.Length();
                var mat = Matrix.Scaling(len, lineRadius, lineRadius);
                // When dir lies along X only scaling is needed; for -X both X and Y are negated,
                // so the two sign flips keep the handedness of the frame.
                if (MathUtil.IsZero(norm)) {
                  // dir is (nearly) (-)unitX
                  if (dir.X < 0) {
                    mat.M11 = -len;
                    mat.M22 = -lineRadius;
                  }
                }
                else {
                  // A short cross product is numerically poor, so Y is used as the reference axis
                  // instead.
                  if (norm < 0.125) {
                    // dir is close to the x-axis
                    xaxis = Vector3.Cross(Vector3.UnitY, dir);
                  }
                  xaxis.Normalize();
                  var zaxis = Vector3.Cross(dir, xaxis);
                  zaxis.Normalize();
                  var m = Matrix.Identity;
                  m.Row1 = new Vector4(dir, 0.0f); // local x-axis
                  m.Row2 = new Vector4(xaxis, 0.0f); // local y-axis
                  m.Row3 = new Vector4(zaxis, 0.0f); // local z-axis
                  // With row vectors, the scaled unit X of the cylinder maps to dir times len, and
                  // the radius scales apply to the two perpendicular axes.
                  mat *= m;
                }
                mat.TranslationVector = last;
                _lines[setLinesIndex].Transform = mat;
                // Transpose then invert yields the inverse transpose, whose 3x3 part transforms
                // normals correctly under the non-uniform scale.
                mat.Transpose();
                mat.Invert();
                var invMat3x3 = (Matrix3x3)mat;
                _lines[setLinesIndex].TransformInverseTranspose = invMat3x3;
                setLinesIndex++;
              }
              last = v; // store for drawing cylinder
            }
            pointWasSet = c.HasValue;
          }
          if (setControlPointIndex > 0) {
            // The last valid point gets the end-point radius, matching the separate end-point draw
            // in Render.
            _controlPoints[setControlPointIndex - 1].Offset.W = endPointRadius;
          }
          break;
        // Yt mode only rotates about Z, treating each segment as lying in the XY plane, and never
        // sets _highlightPoint.
        case ViewMode.Yt:
          if (_controlPoints == null || _controlPoints.Length < countContolPoints) {
            Array.Resize(ref _controlPoints, countContolPoints);
          }
          if (_lines == null || _lines.Length < countContolPoints) {
            Array.Resize(ref _lines, countContolPoints);
          }
          Vector3 prev = Vector3.Zero; // should be unreachable since (first) control point always has value
          bool wasAny = false;
          for (int i = 0; i < countContolPoints; i++) {
            Scope3DTrace.ControlPoint? c = controlPoints[i];
            if (c.HasValue) {
              Vector3 v = c.Value.XYZ;
              _controlPoints[setControlPointIndex++].Offset = new Vector4(v, cpRadius);
              if (wasAny) {
                var dir = v - prev;
                // A direction of (1,1,0) gives 45 degrees, so the cylinder's X axis turns toward
                // the next point.
                float angle =(float)Math.Atan2(dir.Y, dir.X);
                var mat = Matrix.Scaling(dir.Length(), lineRadius, lineRadius) * Matrix.RotationZ(angle) * Matrix.Translation(prev);
                _lines[setLinesIndex++].Transform = mat;
              }
              prev = v; // store for drawing cylinder
            }
            wasAny = c.HasValue;
          }
          if (setControlPointIndex > 0) {
            _controlPoints[setControlPointIndex - 1].Offset.W = endPointRadius;
          }
          break;
        }
        _countControlPoints = setControlPointIndex;
        _countLines = setLinesIndex;
      }
      //  Update instance buffer

      if (!_instancesBufferSphere.IsBuilt || _instancesBufferSphere.VertexCount < countContolPoints) {
        _instancesBufferSphere.Dispose();
        _instancesBufferSphere.BuildDynamic<InstanceOffset>(countContolPoints);
      }
      _instancesBufferSphere.SetData(_controlPoints, 0, _countControlPoints);

      if (!_instancesBufferCylinder.IsBuilt || _instancesBufferCylinder.VertexCount < countContolPoints) {
        _instancesBufferCylinder.Dispose();
        _instancesBufferCylinder.BuildDynamic<InstanceTransform>(countContolPoints);
      }
      _instancesBufferCylinder.SetData(_lines, 0, _countLines);
    }

    /// <summary>
    /// Vertex, index and layout resources are shared by key; the instance buffers are keyed by
    /// trace index so each trace owns its own.
    /// </summary>
    public override void BuildRenderObjects() {
      base.BuildRenderObjects();

      // get or build custom (for instancing) vertex layout for spehere
      if (_layoutSphere == null) {
        _layoutSphere = base.Device.GetOrCreateVertexLayout<PosAndNormal, InstanceOffset>();
      }

      if (_vertexBufferSphere == null) {
        // fetch vertex buffer containing sphere vertices
        _vertexBufferSphere = base.Device.GetOrCreateVertexBuffer(_vertexDataSphere.VertexBufferKey);
      }
      if (!_vertexBufferSphere.IsBuilt) {
        _vertexBufferSphere.Build(_vertexDataSphere.Vertices);
      }
      if (_instancesBufferSphere == null) {
        // Only fetched here; UpdateVertices builds it on first use because IsBuilt is still false.
        _instancesBufferSphere = base.Device.GetOrCreateVertexBuffer("insb scope trace sphere" + _trace.Trace2D.Index);
      }
      if (_indexBufferSphere == null) {
        _indexBufferSphere = base.Device.GetOrCreateIndexBuffer(_vertexDataSphere.IndexBufferKey);
      }
      if (!_indexBufferSphere.IsBuilt) {
        _indexBufferSphere.Build(_vertexDataSphere.Indices);
      }

      // get or build custom (for instancing) vertex layout for cylinders
      if (_layoutCylinder == null) {
        _layoutCylinder = base.Device.GetOrCreateVertexLayout<PosAndNormal, InstanceTransform>();
      }
      if (_vertexBufferCylinder == null) {
        // fetch vertex buffer containing cylinder
        _vertexBufferCylinder = base.Device.GetOrCreateVertexBuffer("vb scope trace cylinder");
      }
      if (!_vertexBufferCylinder.IsBuilt) {
        _vertexBufferCylinder.Build(_verticesCylinder);
      }
      if (_instancesBufferCylinder == null) {
        _instancesBufferCylinder = base.Device.GetOrCreateVertexBuffer("insb scope cylinder" + _trace.Trace2D.Index);
      }
      if (_indexBufferCylinder == null) {
        _indexBufferCylinder = base.Device.GetOrCreateIndexBuffer("ib scope trace cylinder");
      }
      if (!_indexBufferCylinder.IsBuilt) {
        _indexBufferCylinder.Build(_indicicesCylinder);
      }
      // Forces the next Render to fill the newly obtained instance buffers.
      _needUpdate = true;
    }

    /// <summary>
    /// Each resource is released and its field nulled, so a later BuildRenderObjects fetches fresh
    /// objects and Render stays inert until then.
    /// </summary>
    public override void DestroyRenderObjects() {
      if(_indexBufferCylinder != null) {
        base.Device.Resources.ReleaseResourceObject(_indexBufferCylinder);
        _indexBufferCylinder = null;
      }
      if (_instancesBufferCylinder != null) {
        base.Device.Resources.ReleaseResourceObject(_instancesBufferCylinder);
        _instancesBufferCylinder = null;
      }
      if (_vertexBufferCylinder != null) {
        base.Device.Resources.ReleaseResourceObject(_vertexBufferCylinder);
        _vertexBufferCylinder = null;
      }
      if (_layoutCylinder != null) {
        base.Device.Resources.ReleaseResourceObject(_layoutCylinder);
        _layoutCylinder = null;
      }
      if (_indexBufferSphere != null) {
        base.Device.Resources.ReleaseResourceObject(_indexBufferSphere);
        _indexBufferSphere = null;
      }
      if (_instancesBufferSphere != null) {
        base.Device.Resources.ReleaseResourceObject(_instancesBufferSphere);
        _instancesBufferSphere = null;
      }
      if (_vertexBufferSphere != null) {
        base.Device.Resources.ReleaseResourceObject(_vertexBufferSphere);
        _vertexBufferSphere = null;
      }
      if (_layoutSphere != null) {
        base.Device.Resources.ReleaseResourceObject(_layoutSphere);
        _layoutSphere = null;
      }
      _countControlPoints = _countLines = 0;
      _needUpdate = false;
      base.DestroyRenderObjects();
    }
  }
}
