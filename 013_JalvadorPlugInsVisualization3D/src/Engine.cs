/*
 * Extends the base engine to draw a background, an optional cube map, a ground grid and a
 * coordinate-system gizmo around the scene that the base class renders. Initialize builds the
 * light and the render objects. InitializePerFrame re-aims the light from the camera on every
 * frame. OnRenderRootNode draws the backdrop layers before the base scene and the gizmo after it.
 * Grid and gizmo transforms are cached and rebuilt only when the camera's WriteId or the scene
 * extents change. ShowCS and ShowGrid round-trip through XML attributes.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using SharpDX;

using Jalvador.BaseLib;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D {
  public class Engine : EngineBase {
    public Engine() {     
      ShowBkg = true;
      ShowCS = true;
      ShowGrid = false;
    }

    /// <summary>
    /// The light is directional, so Position and Range are set to neutral values. Its Direction is
    /// left to UpdateLight0, which runs every frame.
    /// </summary>
    private void InitLight0() {
      _light0.Diffuse = new Color3(0.9f, 0.9f, 0.9f);
      _light0.Specular = new Color3(1.0f, 1.0f, 1.0f);
      _light0.Ambient = new Color3(0.3f, 0.3f, 0.3f);
      _light0.Position = Vector3.Zero;
      _light0.Type = LightType.Directional;
      _light0.Range = 0.0f;
      Device.EnableLight(0, true);
    }

    private void UpdateLight0() {
      Matrix mat = Camera.Viewport;
      mat.Invert();
      // Inverting the view matrix maps camera-space directions into world space. The Y rotation of
      // -45° is applied first, so the light comes from 45° to the side of the viewing axis rather
      // than straight from the eye.
      mat = Matrix.RotationY(MathUtil.DegreesToRadians(-45.0f)) * mat;
      // TransformNormal ignores translation, so vecLight is treated as a direction only.
      Vector3.TransformNormal(ref vecLight, ref mat, out _light0.Direction);
      Device.SetLight(0, ref _light0);
    }

    /// <summary>
    /// Points along camera-space -Z before the rotation and inverse view are applied.
    /// </summary>
    private static Vector3 vecLight = new Vector3(0.0f, 0.0f, -1.0f);

    private Light _light0;
    private RenderCS _cs;
    private RenderGrid _grid;
    private RenderBkg _rbkg;
    private RenderCubeMap _rcubemap;
    private Vector3 _lastExtendsMin;
    private Vector3 _lastExtendsMax;
    private Matrix _gridTransform;
    private Matrix _csTransform;

    public bool ShowBkg {
      get { return _showBkg; }
      set {
        if (_showBkg != value) {
          _showBkg = value;
          SetModified();
          NotifyPropertyChanged(nameof(ShowBkg));
        }
      }
    }

    /// <summary>
    /// _rcubemap is null until Initialize runs, so a name set earlier is only stored here.
    /// Initialize applies it later.
    /// </summary>
    public string CubeMap {
      get { return _cubeMap; }
      set {
        if (_cubeMap != value) {
          _cubeMap = value;
          _rcubemap?.SetTexture(value);
          SetModified();
          NotifyPropertyChanged(nameof(CubeMap));
        }
      }
    }
    public bool ShowCS {
      get { return _showCS; }
      set {
        if (_showCS != value) {
          _showCS = value;
          SetModified();
          NotifyPropertyChanged(_keyShowCS);
        }
      }
    }
    public bool ShowGrid {
      get { return _showGrid; }
      set {
        if (_showGrid != value) {
          _showGrid = value;
          SetModified();
          NotifyPropertyChanged(_keyShowGrid);
        }
      }
    }

    /// <summary>
    /// Together with the last extents, this detects when the cached grid and gizmo transforms are
    /// stale.
    /// </summary>
    private int _lastCameraId = -1;

    private bool _showBkg;
    private string _cubeMap;
    private bool _showCS;
    private bool _showGrid;

    private void UpdateGridAndCS() {
      // Do nothing if we aren't showing the grid or the cs:
      if (!_showGrid && !_showCS) { return; }
      Camera camera = Camera;
      Extents3D ext = Extends;

      // Bail if the camera hasn't changed and the extends haven't changed.
      if (_lastCameraId == camera.WriteId && _lastExtendsMin == ext.Min && _lastExtendsMax == ext.Max) {
        return;
      }
      _lastCameraId = camera.WriteId;
      _lastExtendsMin = ext.Min;
      _lastExtendsMax = ext.Max;

      Vector3 extVector = _lastExtendsMax - _lastExtendsMin;
      // Uses the largest extent on any axis. For extents (0,0,0)–(10,4,2) this gives 10, so the
      // axis length is 11 and the grid is scaled by 30.
      float extLength = Math.Max(Math.Max(Math.Abs(extVector.X), Math.Abs(extVector.Y)), Math.Abs(extVector.Z));
      _cs.AxisLength = extLength * 1.1f;

      // Update grid and coordinate system.
      _gridTransform = Matrix.Translation(-0.5f, -0.5f, 0.0f) * camera.GetFrontMatrix(false) * Matrix.RotationX(MathUtil.DegreesToRadians(90.0f)) * Matrix.Scaling(extLength * 3.0f);

      Matrix mx = camera.Viewport;
      const float cs_scale = 0.01f;
      // The third column of the view matrix is multiplied by the pixel-to-world scale and 0.01.
      // This offsets the gizmo by an amount that follows the current zoom.
      Vector3 csTranslation = new Vector3(mx.M13, mx.M23, mx.M33) * camera.PixelToWorldScale * cs_scale;
      _csTransform = Matrix.Translation(csTranslation);
    }
    private const string _keyShowGrid = "ShowGrid";
    private const string _keyShowCS = "ShowCS";

    public override void Initialize(RenderDevice device) {
      base.Initialize(device);
      InitLight0();
      _rbkg = new RenderBkg(this);
      _rbkg.BuildRenderObjects();
      _rcubemap = new RenderCubeMap(this);
      _rcubemap.BuildRenderObjects();
      // Applies any CubeMap value that was assigned before _rcubemap existed.
      _rcubemap.SetTexture(_cubeMap);
      _cs = new RenderCS(this);
      _cs.BuildRenderObjects();
      // Creates a 20 by 20 grid drawn in dark grey.
      _grid = new RenderGrid(this, 20, 20);
      _grid.Color = new Color4(0.25f, 0.25f, 0.25f, 1.0f);
      _grid.BuildRenderObjects();
      Camera.DepthExtendFactor = 2.0f;
    }

    public override void InitializePerFrame() {
      base.InitializePerFrame();
      UpdateLight0();
    }

    public override void Shutdown() {
      Utilities.Dispose(ref _cs);
      Utilities.Dispose(ref _rbkg);
      base.Shutdown();
    }

    /// <summary>
    /// The background is drawn first, then the cube map, then the grid, then the base scene, and
    /// the gizmo last. UpdateGridAndCS must run before the grid and gizmo use the cached
    /// transforms. The cube map is drawn whenever its name is non-empty, independent of ShowBkg.
    /// </summary>
    public override void OnRenderRootNode(IFrameParameters frameParams) {
      Matrix identity = Matrix.Identity;
      if (_showBkg) {
        _rbkg.Render(frameParams, ref identity, DeviceState.None);
      }
      UpdateGridAndCS();
      if (!string.IsNullOrEmpty(_cubeMap)) {
        _rcubemap.Render(frameParams, ref identity, DeviceState.None);
      }
      if (_showGrid) {
        _grid.Render(frameParams, ref _gridTransform, DeviceState.None);
      }
      base.OnRenderRootNode(frameParams);
      if (_showCS) {
        _cs.Render(frameParams, ref _csTransform, DeviceState.None);
      }
    }

    /// <summary>
    /// Missing attributes fall back to the constructor's defaults. The backing fields are written
    /// directly, so loading raises no modification or change notification.
    /// </summary>
    protected override void FromXmlCore(XElement xeElement) {
      base.FromXmlCore(xeElement);
      _showCS = xeElement.GetAttributeValueOrDefault<bool>(_keyShowCS, true);
      _showGrid = xeElement.GetAttributeValueOrDefault<bool>(_keyShowGrid, false);
    }

    /// <summary>
    /// Uses the same attribute keys as FromXmlCore, so saved values load back unchanged.
    /// </summary>
    public override XElement ToXml() {
      XElement xeThis = base.ToXml();
      xeThis.Add(
        new XAttribute(_keyShowCS, _showCS),
        new XAttribute(_keyShowGrid, _showGrid)
        );
      return xeThis;
    }
  }
}
