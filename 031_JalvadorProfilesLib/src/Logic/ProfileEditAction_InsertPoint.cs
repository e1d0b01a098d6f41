/*
 * Undo and redo for inserting one control point, replayed through the curve's interpolator using
 * the stored coordinates and point type.
 */
using System;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Logic
{
    public class ProfileEditAction_InsertPoint : IUndoableAction<Curve>
    {
        private double _x;
        private double _y;
        private ProfilePointType _pointType;
        private ProfileControlPoint _point;

        public ProfileEditAction_InsertPoint(double x, double y, ProfilePointType pointType, ProfileControlPoint point)
        {
            _x = x;
            _y = y;
            _pointType = pointType;
            _point = point;
        }

        public bool Do(Curve context)
        {
            if (!(context is BasePiecewiseCurve))
            {
                throw new ArgumentException("context");
            }

            // Each redo creates a new point instance, and that instance is the one a later Undo
            // removes.
            _point = context.Interpolator.InsertControlPoint(_x, _y, _pointType);
            return _point != null;
        }

        /// <summary>
        /// Returns false on a second Undo without a Do in between, because the point reference is
        /// cleared after it is removed.
        /// </summary>
        public bool Undo(Curve context)
        {
            if (_point != null)
            {
                context.Interpolator.RemoveControlPoint(_point);
                _point = null;
                return true;
            }
            return false;
        }
    }
}
