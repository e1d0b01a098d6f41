/*
 * Movement of the acceleration-profile kind: it reports MovementType.AccelerationProfile and hands
 * visitors to the ApplyOn overload that takes this exact type.
 */
using Jalvador.ProfilesLib.Logic;
using Jalvador.SharedLibrary;
using System.Windows;

namespace Jalvador.ProfilesLib.Models
{
    public class Movement_AccelerationProfile : Movement
    {
        public Movement_AccelerationProfile(UndoManager<Curve> undoManager)
			: base(undoManager)
        { }

        public override T ApplyOperator<T>(IMovementOperator<T> visitor)
        {
            return visitor.ApplyOn(this);
        }

        public override MovementType MoveType
        {
            get { return MovementType.AccelerationProfile; }
        }



    }
}
