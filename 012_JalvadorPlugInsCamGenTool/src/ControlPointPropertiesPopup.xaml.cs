/*
 * Opens an editor popup for one control point of a curve without touching the curve until the user
 * confirms. Show copies the whole curve and binds the popup to the copied point at the same
 * position. ApplyAndClose writes the edited values back onto the original point, and the delete
 * button removes that point instead. Both write paths run with the curve's events suppressed and
 * inside an edit scope. _enableEvents keeps the popup's own setup from counting as a user edit.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.ProfilesLib.Factories;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
  public partial class ControlPointPropertiesPopup : EditorPopup
  {
    public override string HelpKeyword
    { get { return "CamGen"; } }

    public override IInputElement FocusTarget
    { get { return null; } }

    private bool _enableEvents = true;
    private string _actualXTitle;
    private Curve _profile;
    private ProfileControlPoint _target;

    #region Constructor

    public ControlPointPropertiesPopup() : base()
    {
      this.SetDefaultLockedState(false, true);

      InitializeComponent();
    }

    public string ActualXTitle
    {
      get { return _actualXTitle; }
    }

    #endregion

    #region Functions

    public void Show(ProfileControlPoint point, Curve profile)
    {
      // Turned off while the data context is set, so change notifications raised by the new
      // bindings do not mark the popup as modified.
      _enableEvents = false;

      _target = point;
      _profile = profile;

      // The point's position in the original list is used to find its twin in the copy; a point
      // that is not in the list gives -1, and ElementAt then throws.
      int index = profile.Interpolator.ControlPoints.ToList<ProfileControlPoint>().IndexOf(point);

      // A separate curve of the same class and container receives a full copy, so edits made in
      // the popup land on the copy only.
      Curve actualProfile = CurveFactory.CreateSector(profile.ProfileClass.ToString(), profile.Container);
      profile.CopyTo(actualProfile);
      ProfileControlPoint actualPoint = actualProfile.Interpolator.ControlPoints.ElementAt(index);

      // Computed once per Show and exposed through ActualXTitle.
      _actualXTitle = profile.Move.ApplyOperator<string>(new HorizontalDimensionTextConverter(profile, false));

      this.DataContext = actualPoint;

      this.IsModified = false;

      this.IsOpen = true;

      _enableEvents = true;
    }
    #endregion

    #region Event Handlers

    protected override void OnEnterPressed(KeyEventArgs e)
    {
      this._isClosedByKey = true;
      this.ApplyAndClose();
      e.Handled = true;
    }

    public override void ApplyAndClose()
    {
      // Only a ProfilePoint context is written back; otherwise the popup just closes.
      if (this.DataContext is ProfilePoint)
      {
        var parameters = this.DataContext as ProfilePoint;

        using (_profile.SuppressEvents(true))
        using (new EditableObjectScopeHelper(_profile))
        {
          _target.X = parameters.X;
          _target.Set(parameters.Position, parameters.Speed, parameters.Acceleration, parameters.Jerk);

          // The segment type is copied only when both the original and the edited point are
          // piecewise points.
          if (_target is BasePiecewiseProfileControlPoint && parameters is BasePiecewiseProfileControlPoint)
          {
            (_target as BasePiecewiseProfileControlPoint).Type = (parameters as BasePiecewiseProfileControlPoint).Type;
          }
        }
      }

      this.ForceClose(false);
    }

    private void OnButtonDeletePointClick(object sender, RoutedEventArgs e)
    {
      using (_profile.SuppressEvents(true))
      using (new EditableObjectScopeHelper(_profile))
      {
        _profile.Interpolator.RemoveControlPoint(_target);
      }

      this.IsModified = true;
      this.ForceClose(false);
    }

    private void OnDataModified(object sender, RoutedEventArgs e)
    {
      // Ignored during Show, so only edits made after setup set IsModified.
      if (_enableEvents)
      {
        this.IsModified = true;
      }
    }
    #endregion
  }
}
