/*
 * Adapts one channel of captured communications data, an array of optional points, to the ICurve
 * interface for the profiles curve display. The constructor registers the curve with the shared
 * scale setting and stores the capture, and Update swaps in new data by reference. BuildPolyline
 * supplies the canvas object that draws the curve, and EnumPoints feeds its points to that
 * object's renderer.
 */
using Jalvador.ProfilesLib.Logic;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.ProfilesLib.Views;
using System;

namespace Jalvador.MotionPerfect
{
  // A curve shown in a curve display. 
  internal class CommunicationsWatchCurve : NotifyPropertyChangedBase, ICurve, IDisposable
  {
    // Store input data here
    private Point?[] _data;
    private PlotScaleSetting _scaleSetting; // scale Settings
    private CoordTransform _coordTransform;
    private ICurveSource _owner;
    private uint _dataIndex;

    // ctor
    public CommunicationsWatchCurve(uint dataIndex, CoordTransform coordTransform, Point?[] lastCaptureData, PlotScaleSetting plotSettings, ICurveSource owner)
    {
      _owner = owner;

      _coordTransform = coordTransform;

      _scaleSetting = plotSettings;
      _scaleSetting.Profiles.Add(this);

      _dataIndex = dataIndex;

      Update(lastCaptureData);
    }

    public void Dispose()
    {
      _data = null;
      _coordTransform = null;

      _dataIndex = 0;
    }

    public void Update(Point?[] data) => _data = data;

    #region ICurve

    public ICoordTransform CoordTransform => _coordTransform;

    public uint Id => 1; // just default

    public bool IsValid => true;

    public bool IsControlValid => true;
    public bool IsVisible => true;

    public string DisplayName => string.Empty;

    public string Units { get; set; }

    /// <summary>
    /// Colour key looked up by the canvas object; data index 2 gives CommunicationsData_2_Color.
    /// </summary>
    public string DisplayColorName => $"CommunicationsData_{_dataIndex}_Color";

    public PlotScaleSetting ScaleSetting => _scaleSetting;

    public ICanvasObject BuildPolyline(ICanvasObject existingObject, ICurvesView view, IViewSettings viewSettings, System.Drawing.Graphics g)
    {

      var target = existingObject as CommunicationsWatchCurveCanvasObject;
      // A canvas object from an earlier build is reused and pointed at this curve; anything else,
      // including null, gets a new one.
      if (target == null)
      {
        target = new CommunicationsWatchCurveCanvasObject(this, viewSettings, view.Root, view.Root.Viewport);
      }
      else
      {
        target.Curve = this;
      }

      // In this implementation, if we don't create it that means we could not create it - 
      // therefore its visible.
      target.IsVisible = true;
      return target;
    }

    public void ApplyScalingSettings(ICoordTransform anchorTransform, ref double anchorStep, bool horizontalOnly)
    {
      // The range is pinned to 0 to 1 before being applied, whatever the data holds.
      _scaleSetting.MaxValue = 1;
      _scaleSetting.MinValue = 0;

      _scaleSetting.ApplyToTransform(new ICurve[] { this }, _coordTransform, anchorTransform, ref anchorStep, _scaleSetting.MinValue, _scaleSetting.MaxValue, true, horizontalOnly);
    }

    public void EnumPoints(Func<double, double, bool, bool> enumerator, bool includeControlPoints)
    {
      if (enumerator != null)
      {
        // Null entries are skipped; x is the index times the point's X, so entry 3 holding (0.5,
        // 2) is reported as (1.5, 2).
        for (var i = 0; i < _data.Length; i++)
        {
          if (_data[i].HasValue)
          {
            double xVal = i * _data[i].Value.X;
            double yVal = _data[i].Value.Y;

            enumerator(xVal, yVal, false);
          }
        }
      }
    }

    #endregion

  }
}
