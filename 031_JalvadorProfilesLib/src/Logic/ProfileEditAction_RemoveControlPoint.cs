/*
 * Undo and redo for removing one control point, putting it back at the index it held before it was
 * removed.
 */
using System;
using System.Collections.Generic;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public class ProfileEditAction_RemoveControlPoint : IUndoableAction<Curve>
    {
        private BasePiecewiseProfileControlPoint _point;
        private int _pointIndex;

        public ProfileEditAction_RemoveControlPoint(BasePiecewiseProfileControlPoint point)
        {
            _point = point;
            // The index is read from the point's owner when the action is constructed, so the
            // action must be created before the point is removed from the list.
            _pointIndex = _point.Owner.ControlPoints.IndexOf(_point);
        }

        public bool Do(Curve context)
        {
            BasePiecewiseCurve curve = context as BasePiecewiseCurve;
            if (curve == null)
            {
                throw new ArgumentException("context");
            }
            // Redo records the index again, since other edits may have moved the point.
            _pointIndex = curve.ControlPoints.IndexOf(_point);
            return curve.ControlPoints.Remove(_point);
        }

        public bool Undo(Curve context)
        {
            BasePiecewiseCurve curve = context as BasePiecewiseCurve;
            if (curve == null)
            {
                throw new ArgumentException("context");
            }
            // An index of -1 means the point was not in the list, so there is nothing to put back.
            if (_pointIndex == -1)
            {
                return false;
            }
            curve.ControlPoints.Insert(_pointIndex, _point);
            return true;
        }
    }
}
