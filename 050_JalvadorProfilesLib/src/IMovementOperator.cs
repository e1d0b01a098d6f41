/*
 * Visitor over the three movement kinds, with one ApplyOn overload for each.
 */
namespace Jalvador.ProfilesLib
{
    public interface IMovementOperator
    {
        void ApplyOn(Movement_None move);
        void ApplyOn(Movement_CAM move);
        void ApplyOn(Movement_CAMBOX move);
    }
}
