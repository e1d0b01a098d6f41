/*
 * Swaps a curve's whole control-point list with a stored list, so the same call performs both undo
 * and redo. Each Do replaces the curve's points with copies of the stored points made for this
 * curve and keeps the points it took out for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.ProfilesLib.Properties;

namespace Jalvador.ProfilesLib.Logic
{
    public class ProfileEditAction_CopyControlPoints : IUndoableAction<Curve>
    {
        private List<BasePiecewiseProfileControlPoint> _controlPoints;

        public ProfileEditAction_CopyControlPoints(List<BasePiecewiseProfileControlPoint> controlPoints)
        {
            _controlPoints = controlPoints;
        }

        /// <summary>
        /// Throws ApplicationException if no list was supplied and ArgumentException if the context
        /// is not a piecewise curve, which includes a null context.
        /// </summary>
        public bool Do(Curve context)
        {
            if (_controlPoints == null)
            {
                throw new ApplicationException(Localizable.StrControlPointsNotInitialized);
            }
            if (!(context is BasePiecewiseCurve))
            {
                throw new ArgumentException("context");
            }

            using (context.SuppressEvents(true))
            {
                var currentCurve = context as BasePiecewiseCurve;

                // The old points are copied into a new list before the clear, so the stored
                // snapshot is not emptied along with the curve's list.
                var oldPoints = currentCurve.ControlPoints.ToList();
                currentCurve.ControlPoints.Clear();
                foreach (var item in _controlPoints)
                {
                    var copy = item.Copy(currentCurve) as BasePiecewiseProfileControlPoint;
                    currentCurve.ControlPoints.Add(copy);
                }
                // After a swap the stored list holds the removed originals, and the next call puts
                // copies of them back.
                _controlPoints = oldPoints;
            }
            return true;
        }

        public bool Undo(Curve context)
        {
            return Do(context);
        }
    }
}
