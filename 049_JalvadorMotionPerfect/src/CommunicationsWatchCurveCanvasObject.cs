/*
 * Ties a communications-watch curve to its own renderer, viewport and root, and colours itself
 * from the curve's colour key.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Views;

namespace Jalvador.MotionPerfect
{
  internal class CommunicationsWatchCurveCanvasObject : CanvasObjectBase
  {
    private CommunicationsWatchCurve _curve;
    private ICanvasObjectRenderer _renderer;
    private IViewport _viewport;
    private ICanvasObject _root;

    public ICanvasObject Root => _root;

    public override ICanvasObjectRenderer Renderer => _renderer;

    public CommunicationsWatchCurve Curve
    {
      get => _curve;
      set
      {
        if (_curve != value)
        {
          _curve = value;
        }
      }
    }

    public IViewport Viewport => _viewport;

    public CommunicationsWatchCurveCanvasObject(CommunicationsWatchCurve curve, IViewSettings viewSettings, ICanvasObject root, IViewport viewport)
      : base(curve.CoordTransform, viewSettings)
    {
      _root = root;
      // Id returns 1 for every CommunicationsWatchCurve, so every such object gets ID 1.
      ID = curve.Id;
      _renderer = new CommunicationsWatchCanvasObjectRenderer(this);

      _curve = curve;
      _viewport = viewport;

      // Runs after _curve is set, since the colour lookup is skipped while the curve is null.
      ApplyColorScheme();
    }

    public override void ApplyColorScheme()
    {
      base.ApplyColorScheme();

      if (_curve != null && !string.IsNullOrEmpty(_curve.DisplayColorName))
      {
        this.ForegroundColor = ViewSettings.GetColor(_curve.DisplayColorName);
      }

      // Children are recoloured after this object's own colour is set.
      foreach (var child in Children)
        child.ApplyColorScheme();
    }

  }
}
