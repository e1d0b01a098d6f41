/*
 * Draws a draggable point on the profile canvas and mirrors a ProfileControlPoint model. Selection
 * is kept in step in both directions, and the per-axis locks follow the model's IsXLocked and
 * IsYLocked notifications. MoveTo writes a dragged screen position back into the model through the
 * coordinate transform. The vertical value is read and written through the PointViewModel rather
 * than a fixed model property. Dispose detaches the handler from the model's PropertyChanged
 * event.
 */
using System.ComponentModel;
using Jalvador.ProfilesLib.Logic;
using Jalvador.ProfilesLib.Models;
using Jalvador.ProfilesLib.Views.MotionProfile;

namespace Jalvador.ProfilesLib.Views.MotionProfile;

internal class CanvasObjectControlPoint : CanvasObjectPoint
{
    private Curve _owner;

    private ProfileControlPoint _controlPoint;

    private PointViewModel _sourceElement;

    private bool _lockX;

    private bool _lockY;

    private ICurvesView _view;

    /// <summary>
    /// The setter pushes selection down to the model. The handler below only reassigns when the two
    /// values differ, so a change echoed back by the model does not loop.
    /// </summary>
    public override bool IsSelected
    {
        get
        {
            return base.IsSelected;
        }
        set
        {
            base.IsSelected = value;
            if (_controlPoint != null)
            {
                _controlPoint.IsSelected = value;
            }
        }
    }

    public ProfileControlPoint ControlPoint => _controlPoint;

    public Curve Profile => _owner;

    public bool IsXLocked => _lockX;

    public bool IsYLocked => _lockY;

    public PointViewModel SourceElement => _sourceElement;

    public CanvasObjectControlPoint(double x, double y, ProfileControlPoint controlPoint, PointViewModel sourceElement, bool lockX, bool lockY, ICurvesView view, ICoordTransform transform, IViewSettings viewSettings, Curve owner)
        : base(x, y, transform, viewSettings)
    {
        // IsSelected is assigned before _controlPoint is set. The initial copy therefore only
        // updates the canvas state and does not write back into the model.
        base.Model = controlPoint;
        _owner = owner;
        base.PointSize = 6.0;
        if (controlPoint != null)
        {
            IsSelected = controlPoint.IsSelected;
            controlPoint.PropertyChanged += OnControlPointPropertyChanged;
        }

        _controlPoint = controlPoint;
        _sourceElement = sourceElement;
        _lockX = lockX;
        _lockY = lockY;
        _view = view;
    }

    private void OnControlPointPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only three property names are reacted to; every other model change is ignored here.
        if (e.PropertyName == "IsSelected")
        {
            // This guard breaks the round trip with the IsSelected setter, which writes the same
            // value back into the model.
            if (IsSelected != _controlPoint.IsSelected)
            {
                IsSelected = _controlPoint.IsSelected;
                // A redraw is requested only when the source element's property is "Position" and
                // a view was supplied.
                if (SourceElement.PropertyName == "Position" && _view != null)
                {
                    _view.Invalidate(false);
                }
            }
        }
        else if (e.PropertyName == "IsXLocked")
        {
            _lockX = _controlPoint.IsXLocked;
        }
        else if (e.PropertyName == "IsYLocked")
        {
            _lockY = _controlPoint.IsYLocked;
        }
    }

    public override void Dispose()
    {
        if (_controlPoint != null)
        {
            _controlPoint.PropertyChanged -= OnControlPointPropertyChanged;
            _controlPoint = null;
        }

        base.Dispose();
    }

    /// <summary>
    /// Screen coordinates are first stored for the unlocked axes. With no model, the method stops
    /// there. Otherwise it converts the position to data units, writes the unlocked axes into the
    /// model, and then reads both values back. For example, with X locked, the model's X is left
    /// alone, and the read-back keeps _x at the model's current X.
    /// </summary>
    public void MoveTo(double x, double y)
    {
        if (!_lockX)
        {
            _x = x;
        }

        if (!_lockY)
        {
            _y = y;
        }

        if (_controlPoint == null)
        {
            return;
        }

        // ConvertBack rewrites x and y in place from screen units to data units.
        Transform.ConvertBack(ref x, ref y);
        if (!_lockX)
        {
            _controlPoint.X = x;
        }

        if (!_lockY)
        {
            // The vertical value goes through the source element, which chooses which model value
            // is edited.
            _sourceElement.SetValue(_controlPoint, y);
        }

        // Reading back from the model, instead of keeping the dragged values, makes the drawn
        // point match what the model actually holds.
        x = _controlPoint.X;
        y = _sourceElement.GetValue(_controlPoint);
        Transform.Convert(ref x, ref y);
        _x = x;
        _y = y;
    }
}
