/*
 * Movement of the position-profile kind. It passes the undo manager to Movement, reports
 * MovementType.PositionProfile, and dispatches operators to the visitor overload for this type.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Models
{
    public class Movement_PositionProfile: Movement
    {
        public Movement_PositionProfile(UndoManager<Curve> undoManager)
            :base(undoManager)
        {
        }

        /// <summary>
        /// Double dispatch, selecting the visitor's ApplyOn overload for this type.
        /// </summary>
        public override T ApplyOperator<T>(IMovementOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public override MovementType MoveType
        {
            get 
            {
                return MovementType.PositionProfile;
            }
        }
    }
}
