using System;

namespace Jalvador.MathLib
{
    /// <summary>
    /// Plane geometry for hit tests: distances between points, from a point to a line segment, and
    /// whether a point lies in a rectangle.
    /// </summary>
    public static class GeomIntersections
    {
        /// <summary>
        /// Squared distance between (x1, y1) and (x2, y2).
        /// </summary>
        public static double PointToPointDistanceSqr(double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            return dx*dx + dy*dy;
        }

        /// <summary>
        /// Distance from (px, py) to the segment (x1, y1)-(x2, y2). The closest point of the
        /// segment is returned in hitX, hitY: the foot of the perpendicular when it falls inside
        /// the segment, otherwise the nearer end point (also for a segment of zero length).
        /// </summary>
        public static double MinimumDistance_PointToLineSegment(
            double x1, double y1, double x2, double y2,
            double px, double py,
            ref double hitX, ref double hitY)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;
            double lengthSqr = dx*dx + dy*dy;
            // Position of the perpendicular foot along the segment, 0 at the start, 1 at the end.
            double t = lengthSqr > 0 ? ((px - x1)*dx + (py - y1)*dy)/lengthSqr : 0;
            if (t < 0)
                t = 0;
            else if (t > 1)
                t = 1;
            hitX = x1 + t*dx;
            hitY = y1 + t*dy;
            return Math.Sqrt(PointToPointDistanceSqr(hitX, hitY, px, py));
        }

        /// <summary>
        /// True when (x, y) lies inside the rectangle or on its border.
        /// </summary>
        public static bool PointInRect(double x, double y, double left, double top, double width, double height)
        {
            return x >= left && x <= left + width && y >= top && y <= top + height;
        }
    }
}
