/*
 * Declares the visitor contracts that let curves and movements be handled by their concrete type,
 * plus the interpolator contract.
 */
using Jalvador.ProfilesLib.Models;

namespace Jalvador.ProfilesLib.Logic
{
    /// <summary>
    /// Has one overload per curve class, so a new curve type needs an overload here and in every
    /// implementation, such as the output and interpolator factories.
    /// </summary>
    public interface ICurveOperator<T>
    {
        T ApplyOn(SinCurve sector);
        T ApplyOn(SinSpeedCurve sector);
        T ApplyOn(SinConstCurve sector);
        T ApplyOn(OffsetSinCurve sector);
        T ApplyOn(OffsetSinSpeedCurve sector);
        T ApplyOn(PiecewiseCurve sector);
        T ApplyOn(OffsetSinSpeedConstCurve sector);
        T ApplyOn(AccelerationCurve sector);
        T ApplyOn(SpeedCurve sector);
        T ApplyOn(PositionCurve sector);
    }

    /// <summary>
    /// Exposes computed points and editable control points, with insertion guarded by the CanInsert
    /// members. INotifyPropertyChanged lets bound views see changes.
    /// </summary>
    public interface IInterpolator : System.ComponentModel.INotifyPropertyChanged
    {
        System.Collections.Generic.IEnumerable<ProfilePoint> Points { get; }

        System.Collections.Generic.IEnumerable<ProfileControlPoint> ControlPoints { get; }

        bool CanInsertControlPoints { get; }

        bool CanInsertLine { get; }

        bool CanInsertControlPoint(double x, double y, ProfilePointType pointType);

        ProfileControlPoint InsertControlPoint(double x, double y, ProfilePointType pointType);

        System.Collections.Generic.IEnumerable<ProfileControlPoint> ReplaceControlPoints(System.Collections.Generic.IEnumerable<ImportPoint> points);

        void RemoveControlPoint(ProfileControlPoint controlPoint);

        void Update();

        ProfilePoint Interpolate(double x);
    }

    /// <summary>
    /// Visitor over the six movement classes, matching the six MovementType members that
    /// MoveFactory builds.
    /// </summary>
    public interface IMovementOperator<T>
    {
        T ApplyOn(Movement_None move);
        T ApplyOn(Movement_CAM move);
        T ApplyOn(Movement_CAMBOX move);
        T ApplyOn(Movement_AccelerationProfile move);
        T ApplyOn(Movement_VelocityProfile move);
        T ApplyOn(Movement_PositionProfile move);
    }
}
