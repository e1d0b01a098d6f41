/*
 * Base types for drawing an oscilloscope trace in 3D. The non-generic base holds the highlight
 * state and the update flags. InstanceDataBase and InstanceDataWithLines hold per-block point and
 * line arrays and their vertex buffers. The generic render base subscribes to trace, 2D view,
 * settings and camera events in its constructor, removes those handlers in Dispose, and turns the
 * events into _forceUpdate, Engine.SetModified or deferred material updates. Instance data objects
 * are recycled through InstanceDataSet, and FindControlPoint scans every current instance point
 * for the one nearest a screen position.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool {
  /// <summary>
  /// Renders a specified data trace in 3d.
  /// </summary>
  internal abstract class Scope3DRenderTraceBase : RenderTarget {
    public Scope3DRenderTraceBase(I3DEngine engine) : base(engine) {
    }

    /// <summary>
    /// The setter compares by reference and asks the engine to redraw only when a different object
    /// is assigned.
    /// </summary>
    public object HighlightedInstanceData {
      get { return _highlightedInstanceData; }
      set {
        if(_highlightedInstanceData != value) {
          _highlightedInstanceData = value;
          Engine.SetModified();
        }
      }
    }

    /// <summary>
    /// -1 means no point is highlighted, which matches the field default and ResetHighlightInfo.
    /// </summary>
    public int HighlightedPointIndex {
      get { return _highlightedPointIndex; }
      set {
        if(_highlightedPointIndex != value) {
          _highlightedPointIndex = value;
          Engine.SetModified();
        }
      }
    }

    public abstract Scope3DTraceBase Trace { get; }
    /// <summary>
    /// The override below updates tracePointInfo in place whenever a point lies at or within its
    /// current Distance, so calls can be chained across traces.
    /// </summary>
    public abstract void FindControlPoint(ref ControlPointInfo tracePointInfo, ref Vector2 pointS, ICameraParameters camera);
    public void ResetHighlightInfo() {
      HighlightedInstanceData = null;
      HighlightedPointIndex = -1;
    }
    public abstract string GetPointInfo(ref ControlPointInfo tracePointInfo);

    protected int _lastWriteID;
    /// <summary>
    /// Starts true, and the event handlers below set it again when the scale or offset, trigger
    /// position, 2D settings or pixel-to-world scale change.
    /// </summary>
    protected bool _forceUpdate = true;
    protected object _highlightedInstanceData;
    protected int _highlightedPointIndex = -1;
  }

  /// <summary>
  /// Base of the class that generates triangle lists using instanced data. These can be used to draw waveforms.
  /// </summary>
  internal abstract class InstanceDataBase<TControlPointsBlock, TPoint> : IDisposable
    where TControlPointsBlock : ControlPointsBlockBase<TPoint>
    where TPoint : struct {
    /// <summary>
    /// Number appended to vertex buffer names so that each new buffer pair gets a distinct name; as
    /// a static in a generic class, there is one counter per combination of type arguments.
    /// </summary>
    public static int NextBufferIndex;
    public int TimeStamp;
    public int WriteCount;
    public int PointCount;
    public int PointCountPreTrigger;
    public TControlPointsBlock Source;
    /// <summary>
    /// Maps a drawn point index to its index within Source.Points; FindControlPoint uses it to
    /// rebuild the sample's absolute index.
    /// </summary>
    public int[] IndexMap;
    public Vector3? LastPoint;
    public Vector3 Center;
    public float Extents;
    public abstract void Dispose();
    public abstract bool GetXYZ(int point, ref Vector3 result);
    /// <summary>
    /// Arrays only grow, never shrink, so a reused object keeps its larger capacity; Array.Resize
    /// on a null array allocates a new one.
    /// </summary>
    public virtual void Resize(RenderDevice device, int numSamples) {
      if(IndexMap == null || IndexMap.Length < numSamples) {
        Array.Resize(ref IndexMap, numSamples);
      }
    }

    /// <summary>
    /// Passing null marks the object as unclaimed, which is what GetFromFreePoolOrCreate looks for
    /// as its second choice. Arrays and buffers are kept for reuse.
    /// </summary>
    public virtual void PrepareForReuse(TControlPointsBlock newSource) {
      Source = newSource;
      TimeStamp = (newSource == null) ? 0 : newSource.TimeStamp;
      WriteCount = (newSource == null) ? 0 : newSource.WriteCount;
      PointCount = 0;
      PointCountPreTrigger = 0;
      Center = Vector3.Zero;
      Extents = 0;
    }
  }

  /// <summary>
  /// Class that manages render buffers and other information used to render waveforms drawn with triangles.
  /// </summary>
  internal class InstanceDataWithLines<TControlPointsBlock, TPoint> : InstanceDataBase<TControlPointsBlock, TPoint>
    where TControlPointsBlock : ControlPointsBlockBase<TPoint>
    where TPoint : struct {
    public int LineCount;
    public int LineCountPreTrigger;
    public InstanceOffset[] Points;
    public IRenderVertexBuffer PointsBuffer;
    public InstanceTransform[] Lines;
    public IRenderVertexBuffer LinesBuffer;
    public bool ConnectedWithNext;
    public bool UpdatePointsBuffer;
    public bool UpdateLinesBuffer;

    public override void Resize(RenderDevice device, int numSamples) {
      base.Resize(device, numSamples);
      if(Points == null || Points.Length < numSamples) {
        Array.Resize(ref Points, numSamples);
      }
      if(Lines == null || Lines.Length < numSamples) {
        Array.Resize(ref Lines, numSamples);
      }
      // Both buffers are requested on the first call and the counter advances once, so a pair
      // shares its number, for example "... Trace Points Buffer 0" and "... Trace Lines Buffer 0".
      if(PointsBuffer == null || LinesBuffer == null) {
        if(PointsBuffer == null) {
          PointsBuffer = device.GetOrCreateVertexBuffer(string.Format("{0} Trace Points Buffer {1}", GetType().Name, NextBufferIndex));
        }
        if(LinesBuffer == null) {
          LinesBuffer = device.GetOrCreateVertexBuffer(string.Format("{0} Trace Lines Buffer {1}", GetType().Name, NextBufferIndex));
        }
        NextBufferIndex++;
      }
    }

    public override void PrepareForReuse(TControlPointsBlock newSource) {
      base.PrepareForReuse(newSource);
      LineCount = 0;
      LineCountPreTrigger = 0;
      ConnectedWithNext = false;
      UpdatePointsBuffer = false;
      UpdateLinesBuffer = false;
    }

    public override void Dispose() {
      PointsBuffer.Dispose();
      PointsBuffer = null;
      LinesBuffer.Dispose();
      LinesBuffer = null;
    }

    /// <summary>
    /// Returns false for indexes outside 0..PointCount-1 and leaves result untouched in that case.
    /// </summary>
    public override bool GetXYZ(int point, ref Vector3 result) {
      if(point < 0 || point >= PointCount) return false;
      result = (Vector3)Points[point].Offset;
      return true;
    }
  }

  /// <summary>
  /// 3D rendering of a trace.
  /// </summary>
  internal abstract class Scope3DRenderTraceBase<TScope3DTrace, TInstanceData, TControlPointsBlock, TPoint> : Scope3DRenderTraceBase
    where TScope3DTrace : Scope3DTraceBase
    where TInstanceData : InstanceDataBase<TControlPointsBlock, TPoint>, new()
    where TControlPointsBlock : ControlPointsBlockBase<TPoint>
    where TPoint : struct {

    /// <summary>
    /// Hooks five event sources, and Dispose removes the same handlers. The starting pixel-to-world
    /// scale is stored so that Camera_CameraUpdated reacts only to real changes.
    /// </summary>
    public Scope3DRenderTraceBase(TScope3DTrace trace, I3DEngine engine) : base(engine) {
      if(trace == null) throw new ArgumentNullException("trace");
      _trace = trace;
      _trace.ScaleOrOffsetChanged += OnTrace_ScaleOrOffsetChanged;
      ScopeView view2D = trace.View.View2D;
      view2D.PropertyChanged += View2D_PropertyChanged;
      view2D.TracePropertyChanged += Trace2D_PropertyChanged;
      view2D.Settings.PropertyChanged += View2DSettings_PropertyChanged;
      trace.View.Settings.PropertyChanged += View3DSettings_PropertyChanged;
      Camera camera = _trace.View.Engine.Camera;
      camera.CameraUpdated += Camera_CameraUpdated;
      _lastPixelToWorldScale = camera.PixelToWorldScale;
    }

    private void OnTrace_ScaleOrOffsetChanged(object sender, EventArgs e) {
      _forceUpdate = true;
    }

    /// <summary>
    /// Removing the handlers stops the trace, views and camera from still holding and calling into
    /// this object after disposal.
    /// </summary>
    public override void Dispose() {
      if(_trace != null) {
        ScopeView view2D = _trace.View.View2D;
        view2D.PropertyChanged -= View2D_PropertyChanged;
        view2D.TracePropertyChanged -= Trace2D_PropertyChanged;
        view2D.Settings.PropertyChanged -= View2DSettings_PropertyChanged;
        _trace.View.Settings.PropertyChanged -= View3DSettings_PropertyChanged;
        _trace.View.Engine.Camera.CameraUpdated -= Camera_CameraUpdated;
        _trace.ScaleOrOffsetChanged -= OnTrace_ScaleOrOffsetChanged;
      }
      base.Dispose();
    }

    public override Scope3DTraceBase Trace { get { return _trace; } }
    public override ISpatialObject DataOrigin { get { return _trace; } }

    /// <summary>
    /// The list itself holds the instance data used for the current frame, and
    /// _freeInstanceBuffersPool holds objects kept for reuse.
    /// </summary>
    protected class InstanceDataSet : List<TInstanceData> {
      public TInstanceData GetFromFreePoolOrCreate(TControlPointsBlock cpb, RenderDevice device, int numSamples) {
        // Prefers a pooled object that last held the same block, so its arrays and buffers already
        // suit that data. Failing that, it takes one with no source, and otherwise builds a new
        // one. Pooled objects tied to other blocks are left in the pool.
        TInstanceData idb = _freeInstanceBuffersPool.FirstOrDefault(b => b.Source != null && b.Source.BlockIndex == cpb.BlockIndex)
          ?? _freeInstanceBuffersPool.FirstOrDefault(b => b.Source == null);
        if(idb == null) {
          idb = new TInstanceData();
        } else {
          _freeInstanceBuffersPool.Remove(idb);
        }
        // Runs for reused objects too, because numSamples may exceed the capacity they were sized
        // for.
        idb.Resize(device, numSamples);
        Add(idb);
        return idb;
      }

      public void Dispose() {
        foreach(TInstanceData idb in this) {
          idb.Dispose();
        }
        Clear();
        foreach(TInstanceData idb in _freeInstanceBuffersPool) {
          idb.Dispose();
        }
        _freeInstanceBuffersPool.Clear();
      }

      /// <summary>
      /// Sources are cleared only on objects already in the pool, before the current ones are
      /// added. Objects moved now keep their Source for one more round, so the next
      /// GetFromFreePoolOrCreate can still match them by block index.
      /// </summary>
      public void MoveCurrentToFreePool() {
        foreach(TInstanceData idb in _freeInstanceBuffersPool) {
          idb.PrepareForReuse(null);
        }
        _freeInstanceBuffersPool.AddRange(this);
        Clear();
      }
      public List<TInstanceData> _freeInstanceBuffersPool = new List<TInstanceData>();
    }

    protected abstract void CreateRenderFigures();
    protected abstract void UpdateMaterials();

    /// <summary>
    /// Only a change in pixel-to-world scale forces a rebuild; camera moves that keep the scale do
    /// not.
    /// </summary>
    protected virtual void Camera_CameraUpdated(object sender, EventArgs e) {
      Camera camera = sender as Camera;
      if(camera != null && _lastPixelToWorldScale != camera.PixelToWorldScale) {
        _lastPixelToWorldScale = camera.PixelToWorldScale;
        _forceUpdate = true;
      }
    }
  
    protected virtual void View2D_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if(e.PropertyName == "ScopeTriggerPosition") {
        _forceUpdate = true;
      }
    }

    protected virtual void Trace2D_PropertyChanged(object sender, ScopeView.TracePropertyChangedEventArgs e) {
      if(e.PropertyName == "PenColor") {
        DeferredUpdateMaterials();
      }
    }

    /// <summary>
    /// Every 2D settings change forces a rebuild and a redraw, and only clrEndPoint also refreshes
    /// materials.
    /// </summary>
    protected virtual void View2DSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      _forceUpdate = true;
      Engine.SetModified();
      if(e.PropertyName == "clrEndPoint") {
        DeferredUpdateMaterials();
      }
    }

    protected virtual void View3DSettings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch(e.PropertyName) {
      // Figures are recreated first so that the deferred material update applies to the new
      // figures.
      case "SmoothRenderFigures":
        CreateRenderFigures();
        DeferredUpdateMaterials();
        break;
      case "mtrlDiffuseFactor":
      case "mtrlAmbientFactor":
      case "mtrlSpecularFactor":
        DeferredUpdateMaterials();
        break;
      }
    }

    /// <summary>
    /// Coalesces requests: while one update is queued, further calls do nothing, so many property
    /// changes produce a single UpdateMaterials at Input priority. The flag is reset before the
    /// IsDisposed check, so later requests can queue again.
    /// </summary>
    protected void DeferredUpdateMaterials() {
      if(_notInUpdateMaterials) {
        _notInUpdateMaterials = false;
        _trace.View.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => {
          _notInUpdateMaterials = true;
          if(IsDisposed) {
            return;
          }
          UpdateMaterials();
        }));
      }
    }

    /// <summary>
    /// Projects Center to the screen and treats Extents as a screen-space radius. For example, with
    /// a view width of 800, cp.X = 850 and Extents = 40, 850 - 40 = 810 &gt; 800, so the data
    /// counts as outside.
    /// </summary>
    protected bool IsDataOutsideView(TInstanceData id, IFrameParameters fp) {
      Vector3 cp = fp.CameraParameters.WorldToScreen(id.Center);
      return cp.X + id.Extents < 0 || cp.X - id.Extents > fp.CameraParameters.ViewSize.Width ||
             cp.Y + id.Extents < 0 || cp.Y - id.Extents > fp.CameraParameters.ViewSize.Height;
    }

    public override void FindControlPoint(ref ControlPointInfo tracePointInfo, ref Vector2 pointS, ICameraParameters camera) {
      // VerifyAccess throws unless called on the 2D view's dispatcher thread, because the trace
      // and its timestamps are read from that view.
      _trace.View.View2D.VerifyAccess();
      ScopeView.ScopeTrace t = _trace.View.View2D.GetTrace(_trace.LeadTraceIndex);
      if(t == null) return;
      InstanceDataSet instData = _instanceData;
      int bc = instData.Count;
      for(int i = 0; i < bc; i++) {
        TInstanceData idb = instData[i];
        Vector3 pointW = Vector3.Zero;
        int count = idb.PointCount;
        for(int j = 0; j < count; j++) {
          if(idb.GetXYZ(j, ref pointW)) {
            Vector3 pointScreenP = camera.WorldToScreen(pointW);
            float d = (pointS - (Vector2)pointScreenP).Length();
            // The caller's starting Distance acts as the search radius. Because of >=, a later
            // point at equal distance replaces an earlier one.
            if(tracePointInfo.Distance >= d) {
              tracePointInfo.Trace = this;
              tracePointInfo.InstanceData = idb;
              tracePointInfo.InstanceDataSource = idb.Source;
              tracePointInfo.PointIndex = j;
              // Absolute sample index: with BlockIndex 3, 1000 points per block and IndexMap[j] =
              // 25, sourceIndex = 3 * 1000 + 25 = 3025.
              int sourceIndex = idb.Source.BlockIndex * idb.Source.Points.Length + idb.IndexMap[j];
              tracePointInfo.PointTimeStamp = t.GetPointTimeStamp(0, sourceIndex);
              tracePointInfo.Distance = d;
              tracePointInfo.PointW = pointW;
              tracePointInfo.ScreenX = pointScreenP.X;
              tracePointInfo.ScreenY = pointScreenP.Y;
            }
          }
        }
      }
    }
    protected InstanceDataSet _instanceData = new InstanceDataSet();
    protected TScope3DTrace _trace;
    /// <summary>
    /// True while no deferred material update is queued on the dispatcher.
    /// </summary>
    private bool _notInUpdateMaterials = true;
    protected float _lastPixelToWorldScale;
  }
}
