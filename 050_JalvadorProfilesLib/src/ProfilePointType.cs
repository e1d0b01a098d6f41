/*
 * Kind of point being inserted: a single point, or a line's start or end.
 */
namespace Jalvador.ProfilesLib
{
    #region [ProfilePointType enumeration] profile point types

    public enum ProfilePointType
    {
        Point = 0,
        LineStart = 1,
        LineEnd = 2,
    }

    #endregion
}
