/*
 * Undoable reordering of a piecewise sector's control points. Do moves the point at the old index
 * to the new index, and Undo moves it back.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib {
    /// <summary>
    /// An undoable action that changes the index of a control point in a piece-wise curve
    /// </summary>
    public class ProfileEditAction_MoveControlPoint : IUndoableAction<Sector> {
        private int _oldIndex;
        private int _newIndex;

        public ProfileEditAction_MoveControlPoint(int oldIndex, int newIndex) {
            this._oldIndex = oldIndex;
            this._newIndex = newIndex;
        }

        /// <summary>
        /// Throws ArgumentException when the context is not a PiecewiseCurveSector and otherwise
        /// returns true. Undo must follow the matching Do for the two indices to refer to the same
        /// point.
        /// </summary>
        public bool Do(Sector context) {
            PiecewiseCurveSector sector = context as PiecewiseCurveSector;
            if (sector == null) {
                throw new ArgumentException("context");
            }
            sector.ControlPoints.Move(_oldIndex, _newIndex);
            return true;
        }

        public bool Undo(Sector context) {
            PiecewiseCurveSector sector = context as PiecewiseCurveSector;
            if (sector == null) {
                throw new ArgumentException("context");
            }
            sector.ControlPoints.Move(_newIndex, _oldIndex);
            return true;
        }
    }
}
