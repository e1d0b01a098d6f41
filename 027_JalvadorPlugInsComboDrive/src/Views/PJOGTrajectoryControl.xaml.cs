/*
 * Shows two jog trajectories as one speed curve in a read-only motion profile plot. Eight
 * dependency properties hold each jog's acceleration, even-run and stop times and its speed. Any
 * change to them queues one dispatcher call that rebuilds the curve's control points and rezooms
 * the plot. The nested view and curve source supply position and speed curve representations for
 * that one curve, and an existing source is updated in place rather than rebuilt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.ProfilesLib;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Properties;
using Jalvador.ProfilesLib.Views;
using Jalvador.ProfilesLib.Views.MotionProfile;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views
{
  /// <summary>
  /// Utility control for time trajectory definition of PJOG.
  /// </summary>
  public partial class PJOGTrajectoryControl : UserControl
  {
    static double _defaultAccelerationTime = 0.0; //ms
    static double _defaultEvenTime = 100.0; //ms
    /// <summary>
    /// These defaults are shared by both jogs; Even1Speed uses the negated speed, so by default jog
    /// 1 runs at -100 while jog 0 runs at 100.
    /// </summary>
    static double _defaultEvenSpeed = 100.0; //rps
    static double _defaultStopTime = 1000.0; //ms
    /// <summary>
    /// Every property uses the same change callback, so changing any one of them rebuilds the whole
    /// profile.
    /// </summary>
    public static readonly DependencyProperty Acceleration0TimeProperty = DependencyProperty.Register("Acceleration0Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultAccelerationTime, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Even0TimeProperty = DependencyProperty.Register("Even0Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultEvenTime, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Even0SpeedProperty = DependencyProperty.Register("Even0Speed", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultEvenSpeed, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Stop0TimeProperty = DependencyProperty.Register("Stop0Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultStopTime, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Acceleration1TimeProperty = DependencyProperty.Register("Acceleration1Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultAccelerationTime, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Even1TimeProperty = DependencyProperty.Register("Even1Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultEvenTime, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Even1SpeedProperty = DependencyProperty.Register("Even1Speed", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(-_defaultEvenSpeed, OnDependencyPropertyChanged));
    public static readonly DependencyProperty Stop1TimeProperty = DependencyProperty.Register("Stop1Time", typeof(double), typeof(PJOGTrajectoryControl), new FrameworkPropertyMetadata(_defaultStopTime, OnDependencyPropertyChanged));

    #region properties
    public double Acceleration0Time { get { return (double)GetValue(Acceleration0TimeProperty); } set { SetValue(Acceleration0TimeProperty, value); } }
    public double Even0Time { get { return (double)GetValue(Even0TimeProperty); } set { SetValue(Even0TimeProperty, value); } }
    public double Even0Speed { get { return (double)GetValue(Even0SpeedProperty); } set { SetValue(Even0SpeedProperty, value); } }
    public double Stop0Time { get { return (double)GetValue(Stop0TimeProperty); } set { SetValue(Stop0TimeProperty, value); } }

    public double Acceleration1Time { get { return (double)GetValue(Acceleration1TimeProperty); } set { SetValue(Acceleration1TimeProperty, value); } }
    public double Even1Time { get { return (double)GetValue(Even1TimeProperty); } set { SetValue(Even1TimeProperty, value); } }
    public double Even1Speed { get { return (double)GetValue(Even1SpeedProperty); } set { SetValue(Even1SpeedProperty, value); } }
    public double Stop1Time { get { return (double)GetValue(Stop1TimeProperty); } set { SetValue(Stop1TimeProperty, value); } }

    /// <summary>
    /// The same Curve instance is returned for the control's lifetime; UpdateProfile edits its
    /// points in place.
    /// </summary>
    public Curve Profile { get { return _profile; } }
    #endregion

    /// <summary>
    /// Changes reported for any other DependencyObject type fail the cast and are ignored.
    /// </summary>
    static void OnDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      PJOGTrajectoryControl control = sender as PJOGTrajectoryControl;
      if ( control != null )
        control.OnProfilePropertyChanged();
    }

    private void OnProfilePropertyChanged()
    {
      // Coalesces changes: setting all eight properties in one pass queues a single UpdateProfile,
      // which reads their final values. UpdateProfile catches its own exceptions, so the flag is
      // always reset and later changes queue a new rebuild.
      if ( _updateDispatched )
        return;
      _updateDispatched = true;
      Dispatcher.BeginInvoke(new Action(() => { UpdateProfile(); _updateDispatched = false; }));
    }

    /// <summary>
    /// Clamps every time to at least 0.001 so no point gets a zero or negative time; the default
    /// acceleration time of 0 becomes 0.001.
    /// </summary>
    private double CoerceTime(double delta)
    {
      return Math.Max(delta, 0.001);
    }
    
    private void UpdateProfile()
    {
      // Any exception during the rebuild or the zoom is swallowed, leaving the curve and view in
      // whatever state they reached.
      try
      {
        // Event suppression and the editable-object scope both end when these using blocks close,
        // before the viewport is zoomed.
        using (_profile.SuppressEvents(false))
          using (new EditableObjectScopeHelper(_profile))
          {
            // Each jog contributes four points in a fixed order. With the defaults, jog 0 gives
            // (speed 100, 0.001), (100, 100) labelled PJOG0, (0, 0.001) and (0, 1000) labelled
            // STOP 0, and jog 1 gives the same pattern at speed -100.
            ImportPoint[] points = { new ImportPoint(){ Speed = Even0Speed, X = CoerceTime(Acceleration0Time) },
                                     new ImportPoint(){ Speed = Even0Speed, X = CoerceTime(Even0Time) , DisplayName = "PJOG0", ShowNameInGraph = true},
                                     new ImportPoint(){ Speed = 0, X = CoerceTime(Acceleration0Time)},
                                     new ImportPoint(){ Speed = 0, X = CoerceTime(Stop0Time) , DisplayName = "STOP 0", ShowNameInGraph = true},
                                     
                                     new ImportPoint(){ Speed = Even1Speed, X = CoerceTime(Acceleration1Time) },
                                     new ImportPoint(){ Speed = Even1Speed, X = CoerceTime(Even1Time) , DisplayName = "PJOG1", ShowNameInGraph = true},
                                     new ImportPoint(){ Speed = 0, X = CoerceTime(Acceleration1Time)},
                                     new ImportPoint(){ Speed = 0, X = CoerceTime(Stop1Time), DisplayName = "STOP 1", ShowNameInGraph = true}};

            // Replaces every control point, so no point from an earlier build survives.
            _profile.Interpolator.ReplaceControlPoints(points);

            _profile.SpeedUnits = "rps";
            _profile.PositionUnits = "rev";
          }
        // Fits the view to the rebuilt curve, then applies a further zoom step of 0.1.
        _view.Root.Viewport.ZoomAll();
        _view.Root.Viewport.Zoom(0.1, null);
      }
      catch(Exception) { }
    }

    /// <summary>
    /// Created once at field initialization; the view and the Profile property share this instance.
    /// </summary>
    private Curve _profile = CurveFactory.CreateSector("SpeedCurve", null);
    /// <summary>
    /// Created at field initialization so the constructor can host it straight away.
    /// </summary>
    private MyProfileView _view = new MyProfileView();

    private bool _updateDispatched = false;

    public PJOGTrajectoryControl()
    {
      InitializeComponent();

      // Replaces whatever content InitializeComponent set with the profile view.
      Content = _view;
      _view.Update(Profile);
      _view.Navigator.Cursor = Cursors.Arrow;
      _view.Navigator.IsEnabled = false;

      // The first build runs synchronously, so the default trajectory is in place without waiting
      // for the dispatcher.
      UpdateProfile();
    }

    /// <summary>
    /// Supplies a position curve and a speed curve for one profile. Each has its own clone of the
    /// identity transform, and their IDs are 101 and 102 plus an offset.
    /// </summary>
    class MyCurvesSource : ICurveSource
    {
      public const uint PositionsCurveID = 101;
      public const uint SpeedsCurveID = 102;

      internal ICoordTransform PositionTransform { get { return _positionTransform; } }
      internal ICoordTransform SpeedTransform { get { return _speedTransform; } }

      private CoordTransform _positionTransform = CoordTransform.Identity.Clone(false, false) as CoordTransform;
      private CoordTransform _speedTransform = CoordTransform.Identity.Clone(false, false) as CoordTransform;
      private System.Collections.ObjectModel.ObservableCollection<ProfilePointsCurveRepresentation> _curves = new System.Collections.ObjectModel.ObservableCollection<ProfilePointsCurveRepresentation>();

      /// <summary>
      /// The offset is added to both IDs, so an offset of 10 gives 111 and 112; the unit labels are
      /// read from the profile when the source is built.
      /// </summary>
      public MyCurvesSource(Curve profile, uint idOffset = 0)
      {
        _curves.Add(new ProfilePointsCurveRepresentation(PositionsCurveID + idOffset, _positionTransform, Jalvador.ProfilesLib.Properties.Localizable.StrPosition, profile.PositionUnits,
          "PositionCurveColor", () => true, CurveComponent.Position, CurveComponent.PositionDrawnPoints, profile, PointViewModelFactory.CreatePointViewModel(new PositionRequest<PointViewModel>()),
          new PlotScaleSetting(Jalvador.ProfilesLib.Properties.Localizable.StrPosition, PositionsCurveID + idOffset,string.Empty,string.Empty,string.Empty), null));

        _curves.Add(new ProfilePointsCurveRepresentation(SpeedsCurveID + idOffset, _speedTransform, Jalvador.ProfilesLib.Properties.Localizable.StrSpeed, profile.SpeedUnits, "SpeedCurveColor", () => true,
          CurveComponent.Speed, CurveComponent.SpeedDrawnPoints, profile, PointViewModelFactory.CreatePointViewModel(new SpeedRequest<PointViewModel>()),
          new PlotScaleSetting(Jalvador.ProfilesLib.Properties.Localizable.StrSpeed, SpeedsCurveID + idOffset, string.Empty, string.Empty, string.Empty), null));
          
      }

      /// <summary>
      /// Disposes each representation and empties the list, so a later Update loops over nothing.
      /// </summary>
      public void Dispose()
      {
        foreach (var c in _curves)
          c.Dispose();
        _curves.Clear();
      }

      /// <summary>
      /// Returns itself so CreateCurvesSource can reuse this source after updating it.
      /// </summary>
      public ICurveSource Update(Curve profile)
      {
        foreach (var c in _curves)
          c.Update(profile);
        return this;
      }

      /// <summary>
      /// The observable collection is exposed directly, typed only as an enumerable of curves.
      /// </summary>
      public System.Collections.Generic.IEnumerable<ICurve> Curves { get { return _curves; } }
    }

    /// <summary>
    /// A motion profile view with a sparser grid, a minimum size of 100, stretching in both
    /// directions and no focus visual, that uses MyCurvesSource for its curves.
    /// </summary>
    class MyProfileView : MotionProfileView
    {
      public MyProfileView()
      {
        // Sets both the horizontal and vertical grid line skip counts to 2.
        Root.Plot.HorizontalLinesSkipCount = Root.Plot.VerticalLinesSkipCount = 2;
        Focusable = true;
        FocusVisualStyle = null;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        VerticalAlignment = VerticalAlignment.Stretch;
        MinWidth = MinHeight = 100;
      }

      /// <summary>
      /// An existing MyCurvesSource is updated with the first profile and returned. Otherwise a new
      /// source is built from the first profile, or null is returned when profiles is null. Only
      /// the first profile is ever used, and an empty sequence passes null on.
      /// </summary>
      public override ICurveSource CreateCurvesSource(ICurveSource existing, System.Collections.Generic.IEnumerable<Curve> profiles, uint idOffset)
      {
        if (existing is MyCurvesSource)
        {
          var source = (MyCurvesSource)existing;
          return source.Update(profiles.FirstOrDefault());
        }
        else
          return profiles == null ? null : new MyCurvesSource(profiles.FirstOrDefault(), idOffset);
      }
    }
  }
}
