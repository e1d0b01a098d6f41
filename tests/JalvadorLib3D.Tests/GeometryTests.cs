using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using SharpDX;
using Xunit;

namespace JalvadorLib3D.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void NodeTransformationFollowsANewWorldToLocalMatrix()
        {
            var node = new Node { MatMovement = Matrix.Translation(0, 0, 1) };
            node.GetTransformation(out _);

            node.MatWorldToLocal = Matrix.Scaling(2);
            node.GetTransformation(out var t);

            Assert.Equal(new Vector3(0, 0, 0.5f), t.TranslationVector);
        }

        [Fact]
        public void SkewLinesGiveTheirClosestPoints()
        {
            // the X axis and a line parallel to Y through (1, 0, 2): closest points (1,0,0) and (1,0,2)
            var b1 = new Vector3(-3, 0, 0); var d1 = new Vector3(2, 0, 0);
            var b2 = new Vector3(1, 5, 2); var d2 = new Vector3(0, -1, 0);

            Assert.True(Vector3Extensions.IntersectTwoVectors(ref b1, ref d1, ref b2, ref d2, out var r1, out var r2));

            var e1 = new Vector3(1, 0, 0);
            var e2 = new Vector3(1, 0, 2);
            Assert.True(r1.WithinEpsilon(ref e1));
            Assert.True(r2.WithinEpsilon(ref e2));
        }

        [Fact]
        public void ParallelLinesHaveNoClosestPointPair()
        {
            var b1 = Vector3.Zero; var d1 = Vector3.UnitX;
            var b2 = Vector3.UnitY; var d2 = -Vector3.UnitX;

            Assert.False(Vector3Extensions.IntersectTwoVectors(ref b1, ref d1, ref b2, ref d2, out var r1, out var r2));
            Assert.Equal(Vector3.Zero, r1);
        }

        [Fact]
        public void IndicesOfOneComponentSkipTheOtherComponents()
        {
            // one triangle with a vertex and a normal index at each corner
            var faces = new FaceList(FaceList.Format.Vertex | FaceList.Format.Normal, new[] { 0, 5, 1, 6, 2, 7 }, 3);

            Assert.Equal(new[] { 0, 1, 2 }, faces.GetIndicesOf(FaceList.Format.Vertex));
            Assert.Equal(new[] { 5, 6, 7 }, faces.GetIndicesOf(FaceList.Format.Normal));
        }

        [Fact]
        public void CardanShaftBuiltOrCopiedFromPlacedJointsKeepsItsSlide()
        {
            var shaft = new CardanShaft("s");
            shaft.SetJoints(Vector3.UnitZ, Vector3.Zero, Vector3.UnitX, Vector3.UnitY,
                            new Vector3(0, 0, -100), Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ);
            var copy = new CardanShaft("c");
            shaft.CopyTo(copy);
            var rebuilt = new CardanShaft("r", shaft.Active, shaft.Hinge1, shaft.Hinge2, shaft.Linear, shaft.Hinge3, shaft.Hinge4);

            Assert.Equal(0f, copy.Linear.Movement, 3);
            Assert.Equal(0f, rebuilt.Linear.Movement, 3);
        }

        [Fact]
        public void MovedConeAndCylinderKeepTheirHeightAndTheirExtentsTheirRadius()
        {
            var move = new DMatrix { Row1 = new DVector4(1, 0, 0, 0), Row2 = new DVector4(0, 1, 0, 0), Row3 = new DVector4(0, 0, 1, 0), Row4 = new DVector4(5, 0, 0, 1) };
            var cone = new Cone(8) { Orientation = new Vector3(0, 0, 2), Diameter = 1 };
            var cylinder = new Cylinder(8) { Orientation = new Vector3(0, 0, 2), Diameter = 1 };

            cone.TransformGeometry(move);
            cylinder.TransformGeometry(move);
            var coneExt = new Extents3D();
            cone.AddExtents(ref coneExt);
            var cylinderExt = new Extents3D();
            cylinder.AddExtents(ref cylinderExt);

            Assert.Equal(new Vector3(5, 0, 2), cone.BasePoint);
            Assert.Equal(new Vector3(5, 0, 2), cylinder.TopPoint);
            Assert.Equal(new Vector3(4.5f, -0.5f, 0), coneExt.Min);
            Assert.Equal(new Vector3(5.5f, 0.5f, 2.5f), coneExt.Max);
            Assert.Equal(new Vector3(4.5f, -0.5f, -0.5f), cylinderExt.Min);
            Assert.Equal(new Vector3(5.5f, 0.5f, 2.5f), cylinderExt.Max);
        }

        [Fact]
        public void StateBitsTakenIntoThePropagatedMaskReachTheParent()
        {
            var parent = new Node();
            var child = new Node();
            parent.AddChild(child);
            child.CustomState |= (long)EntityFlags.Reserved.Selected;

            child.PropagatedStateMask = (long)EntityFlags.Reserved.Selected;

            Assert.NotEqual(0, parent.CustomState & (long)EntityFlags.Reserved.Selected);
        }

        [Fact]
        public void FanWithItsTipInsideAnOffsetRimStepsPastTheTip()
        {
            var output = new int[9];

            BufferDataGenerator.WriteFanIndexList(3, 2, 3, output, 0);

            Assert.Equal(new[] { 2, 4, 3, 4, 5, 3, 5, 6, 3 }, output);
        }
    }
}
