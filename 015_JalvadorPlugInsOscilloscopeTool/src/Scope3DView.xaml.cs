using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The 3D scope view: the traces of the 2D view drawn in space, a group of traces to a 3D trace
    /// (XYZ, XYZD or XYZUVW as the 2D view's mode is), with the coordinate system, the grid and the
    /// marker of the point under the mouse. It shows while the 2D view is in a 3D mode (or the
    /// settings preview) and draws through the Lib3D engine.
    /// </summary>
    public partial class Scope3DView : UserControl
    {
        RenderDevice _device;
        Scene _scene;
        Scope3DCS _cs;
        Scope3DGrid _grid;
        Scope3DMarker _marker;
        readonly List<Scope3DTraceBase> _traces = new List<Scope3DTraceBase>();

        public Scope3DView()
        {
            Settings = new Scope3DViewSettings();
            InitializeComponent();
            Visibility = Visibility.Collapsed;
        }

        public Scope3DViewSettings Settings { get; }

        /// <summary>The 2D view whose traces are shown; set by Load3DEngine.</summary>
        public ScopeView View2D { get; private set; }

        public Scope3DEngine Engine { get; private set; }

        public Scope3DViewNavigator Navigator { get; private set; }

        public System.Drawing.Font Font { get { return View2D?.Font; } }

        public ScopeView.ScopeTrace GetTrace(int index)
        {
            return View2D?.GetTrace(index);
        }

        /// <summary>
        /// Creates the device, the engine, its navigator and the scene for the traces of view2D.
        /// </summary>
        public void Load3DEngine(ScopeView view2D)
        {
            if (view2D == null)
                throw new ArgumentNullException(nameof(view2D));
            Unload3DEngine();
            View2D = view2D;

            var window = Window.GetWindow(this) ?? Application.Current?.MainWindow;
            var hWnd = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            _device = RenderDevice.Create(hWnd, RenderDevice.Settings.GetConfiguredDefaults());

            var engine = new Scope3DEngine(this);
            engine.Initialize(_device);
            Engine = engine;
            __D3DControl.Engine = engine;
            Navigator = new Scope3DViewNavigator(this, engine);

            _scene = new Scene();
            _cs = new Scope3DCS(this);
            _grid = new Scope3DGrid(this);
            _marker = new Scope3DMarker { Hidden = true };
            _scene.AddChild(_cs);
            _scene.AddChild(_grid);
            _scene.AddChild(_marker);
            CreateTraces();
            engine.Scene = _scene;

            // The traces fill the cube of one unit around the origin (range times grid count is one).
            var extents = new Extents3D();
            extents.Update(-0.5f, -0.5f, -0.5f);
            extents.Update(0.5f, 0.5f, 0.5f);
            engine.SetRenderVolume(extents, 1.4f);

            View2D.PropertyChanged += OnView2D_PropertyChanged;
            UpdateVisibility();
        }

        /// <summary>
        /// Drops the scene, the navigator, the engine and the device, in that order.
        /// </summary>
        public void Unload3DEngine()
        {
            if (View2D != null)
                View2D.PropertyChanged -= OnView2D_PropertyChanged;
            Navigator?.Dispose();
            Navigator = null;
            if (Engine != null)
            {
                Engine.Scene = null;
                Engine.Dispose();
                Engine = null;
            }
            RemoveTraces();
            _cs?.Dispose();
            _grid?.Dispose();
            _marker?.Dispose();
            _cs = null;
            _grid = null;
            _marker = null;
            _scene?.Dispose();
            _scene = null;
            _device?.Dispose();
            _device = null;
            __D3DControl.Engine = null;
        }

        void OnView2D_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ScopeView.Mode):
                case nameof(ScopeView.NumTraces):
                    RemoveTraces();
                    CreateTraces();
                    UpdateVisibility();
                    break;
            }
        }

        void UpdateVisibility()
        {
            var mode = View2D?.Mode ?? ViewMode.Yt;
            Visibility = (mode.Is3DMode() || mode == ViewMode.Settings) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One 3D trace per complete group of the 2D traces. In the settings preview the groups show
        /// one of each kind: XYZ, XYZD and XYZUVW.
        /// </summary>
        void CreateTraces()
        {
            if (_scene == null)
                return;
            var mode = View2D.Mode;
            int perGroup = mode.NumTracesPerGroup();
            for (int lead = 0, group = 0; lead + perGroup <= View2D.NumTraces; lead += perGroup, group++)
            {
                Scope3DTraceBase trace = null;
                switch (mode == ViewMode.Settings ? (ViewMode)((int)ViewMode.XYZ + Math.Min(group, 2)) : mode)
                {
                    case ViewMode.XYZ: trace = new Scope3DTraceXYZ(this, lead); break;
                    case ViewMode.XYZD: trace = new Scope3DTraceXYZD(this, lead); break;
                    case ViewMode.XYZUVW: trace = new Scope3DTraceXYZUVW(this, lead); break;
                }
                if (trace == null)
                    continue;
                _traces.Add(trace);
                _scene.AddChild(trace);
            }
        }

        void RemoveTraces()
        {
            foreach (var trace in _traces)
            {
                _scene?.RemoveChild(trace);
                trace.Dispose();
            }
            _traces.Clear();
        }

        /// <summary>
        /// Finds the trace point nearest the mouse (within a few pixels), highlights it, puts the
        /// marker on it and describes it in mouseOverInfo.
        /// </summary>
        public void UpdateMarker(System.Windows.Point mousePos, ref MouseOverInfo mouseOverInfo)
        {
            if (Engine == null || _marker == null)
                return;
            var info = new ControlPointInfo { Distance = 10 };
            var pointS = new Vector2((float)mousePos.X, (float)mousePos.Y);
            var renderTraces = new List<Scope3DRenderTraceBase>();
            EngineBase.TraverseNode<Scope3DRenderTraceBase>(Engine.RenderRoot, (owner, rt) => { renderTraces.Add(rt); return true; });
            foreach (var rt in renderTraces)
            {
                rt.ResetHighlightInfo();
                rt.FindControlPoint(ref info, ref pointS, Engine.Camera);
            }

            if (info.Trace == null)
            {
                _marker.Hidden = true;
                Engine.SetModified();
                return;
            }

            info.Trace.HighlightedInstanceData = info.InstanceData;
            info.Trace.HighlightedPointIndex = info.PointIndex;
            _marker.Point = info.PointW;
            _marker.Hidden = false;
            Engine.SetModified();

            mouseOverInfo.IsOverTrace = true;
            mouseOverInfo.OriginalPositionX = info.ScreenX;
            mouseOverInfo.OriginalPositionY = info.ScreenY;
            mouseOverInfo.TextInfo = info.Trace.GetPointInfo(ref info);
            var color = View2D.GetTrace(info.Trace.Trace.LeadTraceIndex)?.PenColor ?? System.Drawing.Color.White;
            mouseOverInfo.TraceColor = System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
