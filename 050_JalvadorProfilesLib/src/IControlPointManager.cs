/*
 * Contract for editing a profile's control points: list them, ask whether insertion is allowed at
 * all or at a given coordinate and point type, insert one, or remove one.
 */
using System.Collections.Generic;

namespace Jalvador.ProfilesLib
{
    public interface IControlPointManager
    {
        #region [methods]

        IEnumerable<ProfileControlPoint> ControlPoints { get; }

        bool CanInsertControlPoints { get; }

        bool CanInsertControlPoint(double x, double y, ProfilePointType pointType);

        ProfileControlPoint InsertControlPoint(double x, double y, ProfilePointType pointType);

        void RemoveControlPoint(ProfileControlPoint controlPoint);

        #endregion
    }
}
