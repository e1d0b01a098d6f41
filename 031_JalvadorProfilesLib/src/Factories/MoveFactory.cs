/*
 * Maps a MovementType to a new movement object built with the given undo manager.
 */
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib.Factories
{
    public class MoveFactory
    {
        public static Movement CreateMove(MovementType moveType, UndoManager<Curve> undoManager)
        {
            // Every case passes the same argument, so all movements built from one call site
            // receive the same UndoManager<Curve> instance.
            switch(moveType)
            {
                case MovementType.None:
                    return new Movement_None(undoManager);
                case MovementType.CAM:
                    return new Movement_CAM(undoManager);
                case MovementType.CAMBOX:
                    return new Movement_CAMBOX(undoManager);
                case MovementType.AccelerationProfile:
                    return new Movement_AccelerationProfile(undoManager);
                case MovementType.VelocityProfile:
                    return new Movement_VelocityProfile(undoManager);
                case MovementType.PositionProfile:
                    return new Movement_PositionProfile(undoManager);
                // Values outside the six named members, such as a cast integer, fall back to
                // Movement_None instead of throwing.
                default:
                    return new Movement_None(undoManager);
            }
        
        }

    }
}
