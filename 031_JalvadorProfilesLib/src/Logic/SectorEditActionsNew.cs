/*
 * Undoable edits on the control points of a piecewise curve, where each object stores what it
 * needs to apply a change with Do and reverse it with Undo on the same curve. One action moves a
 * point between two list positions. The other sets a single property of one point through
 * reflection and keeps both the new and the previous value. Both accept only a BasePiecewiseCurve
 * as context and throw ArgumentException for anything else, including null.
 */
using Jalvador.ProfilesLib.Models;

using System.Reflection;

namespace Jalvador.ProfilesLib.Logic
{
  public class ProfileEditAction_MoveControlPoint : Jalvador.SharedLibrary.IUndoableAction<Curve>
  {
     private int _oldIndex;
    private int _newIndex;
    public ProfileEditAction_MoveControlPoint(int oldIndex, int newIndex)
    {
      _oldIndex = oldIndex;
      _newIndex = newIndex;
    }
    #region IUndoableCommand<Curve> Members

    /// <summary>
    /// Do and Undo call Move with the indexes swapped, so a move from 2 to 5 is reversed by moving
    /// from 5 back to 2.
    /// </summary>
    public bool Do(Curve context)
    {
      BasePiecewiseCurve curve = context as BasePiecewiseCurve;
      if (!(context is BasePiecewiseCurve))
      {
        throw new System.ArgumentException("context");
      }

      curve.ControlPoints.Move(_oldIndex, _newIndex);
      return true;
    }

    public bool Undo(Curve context)
    {
      BasePiecewiseCurve curve = context as BasePiecewiseCurve;
      if (!(context is BasePiecewiseCurve))
      {
        throw new System.ArgumentException("context");
      }
      curve.ControlPoints.Move(_newIndex, _oldIndex);
      return true;
    }

    #endregion
  }

  public class ProfileEditAction_SetControlPointProperty<T> : Jalvador.SharedLibrary.IUndoableAction<Curve>
  {
    private int _pointIndex;
    private PropertyInfo _targetProperty;
    private T _previousValue;
    private T _value;

    /// <summary>
    /// The property's type must be exactly T, not a base or derived type of it, or construction
    /// fails with ArgumentException.
    /// </summary>
    public ProfileEditAction_SetControlPointProperty(int pointIndex, PropertyInfo targetProperty, T value, T previousValue)
    {
      if (targetProperty.PropertyType != typeof(T))
      {
        throw new System.ArgumentException("T");
      }

      _pointIndex = pointIndex;
      _targetProperty = targetProperty;
      _value = value;
      _previousValue = previousValue;
    }

    #region IUndoableCommand<T> Members

    public bool Do(Curve context)
    {
      BasePiecewiseCurve curve =  context as BasePiecewiseCurve;
      if (curve == null)
      {
        throw new System.ArgumentException("context");
      }
      BasePiecewiseProfileControlPoint point = curve.ControlPoints[_pointIndex];
      _targetProperty.SetValue(point, _value, null);
      // The point's index is read again after the set, so if changing the property reorders
      // ControlPoints, the next Undo or Do still addresses the same point object.
      _pointIndex = curve.ControlPoints.IndexOf(point);
      return true;
    }

    public bool Undo(Curve context)
    {
      BasePiecewiseCurve curve = context as BasePiecewiseCurve;
      if (curve == null)
      {
        throw new System.ArgumentException("context");
      }

      BasePiecewiseProfileControlPoint point = curve.ControlPoints[_pointIndex];
      _targetProperty.SetValue(point, _previousValue, null);
      _pointIndex = curve.ControlPoints.IndexOf(point);
      return true;
    }

    #endregion
  }
}
