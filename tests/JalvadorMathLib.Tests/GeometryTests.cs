using Jalvador.MathLib;
using Xunit;

namespace JalvadorMathLib.Tests
{
    public class GeometryTests
    {
        private static void Near(DVector3 expected, DVector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
            Assert.Equal(expected.Z, actual.Z, 9);
        }

        [Fact]
        public void ThreePlanesMeetInOnePoint()
        {
            Assert.True(Construct.Intersect3Planes(
                new DVector3(2, 0, 0), new DVector3(3, 0, 0),
                new DVector3(0, -1, 10), new DVector3(0, 1, 1),
                new DVector3(0, 0, 5), new DVector3(0, 0, 2), out DVector3 p));
            Near(new DVector3(2, 4, 5), p);

            Assert.False(Construct.Intersect3Planes(
                DVector3.Zero, new DVector3(1, 0, 0), DVector3.Zero, new DVector3(-2, 0, 0),
                DVector3.Zero, new DVector3(0, 0, 1), out p));
        }

        [Fact]
        public void CircleAndSphereCentres()
        {
            Assert.True(Construct.CircleByThreePoints(
                new DVector3(5, 3, 4), new DVector3(2, 6, 4), new DVector3(-1, 3, 4), out DVector3 centre));
            Near(new DVector3(2, 3, 4), centre);
            Assert.False(Construct.CircleByThreePoints(
                new DVector3(0, 0, 0), new DVector3(1, 1, 1), new DVector3(3, 3, 3), out centre));

            Assert.True(Construct.SphereByFourPoints(
                new DVector3(3, 2, 3), new DVector3(1, 4, 3), new DVector3(1, 2, 5), new DVector3(-1, 2, 3), out centre));
            Near(new DVector3(1, 2, 3), centre);
            Assert.False(Construct.SphereByFourPoints(
                new DVector3(1, 0, 0), new DVector3(0, 1, 0), new DVector3(-1, 0, 0), new DVector3(0, -1, 0), out centre));
        }

        [Fact]
        public void HitTestDistancesToSegmentAndRectangle()
        {
            // the perpendicular foot lies inside the segment (0,0)-(10,0)
            double hitX = 0, hitY = 0;
            Assert.Equal(3.0, GeomIntersections.MinimumDistance_PointToLineSegment(0, 0, 10, 0, 4, 3, ref hitX, ref hitY), 9);
            Assert.Equal(4.0, hitX, 9);
            Assert.Equal(0.0, hitY, 9);

            // no perpendicular foot on the segment: the nearer end point is the closest one
            Assert.Equal(5.0, GeomIntersections.MinimumDistance_PointToLineSegment(0, 0, 10, 0, 13, 4, ref hitX, ref hitY), 9);
            Assert.Equal(10.0, hitX, 9);
            Assert.Equal(0.0, hitY, 9);

            Assert.Equal(25.0, GeomIntersections.PointToPointDistanceSqr(1, 2, 4, 6), 9);

            Assert.True(GeomIntersections.PointInRect(15, 25, 10, 20, 5, 5));
            Assert.False(GeomIntersections.PointInRect(16, 25, 10, 20, 5, 5));
        }
    }
}
