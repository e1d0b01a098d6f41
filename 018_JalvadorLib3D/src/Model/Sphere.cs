/*
 * A sphere scene object defined by a center and a diameter, rendered through a RenderSphere target
 * with position, normal and texture vertices. Topology and segment count are fixed at
 * construction. Every assignment to Center or Diameter increments WriteID, even an unchanged
 * value, and so does TransformGeometry, which moves only the center.
 */
using SharpDX;
using Render = Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    public class Sphere : SpatialObject, IEditableSpatialObject
    {
        private SphereTopology _topology;
        private int _segments;

        private int _writeID;

        /// <summary>
        /// Starts as a unit diameter, so a new sphere spans 1 around the origin.
        /// </summary>
        private float _diameter = 1;
        private Vector3 _center;

        public SphereTopology Topology { get { return _topology; } }
        public int Segments { get { return _segments; } }

        public int WriteID { get { return _writeID; } }

        public float Diameter { get { return _diameter; } set { _diameter = value; _writeID++; } }
        public Vector3 Center { get { return _center; } set { _center = value; _writeID++; } }

        public Sphere (SphereTopology topology, int segments)
        {
            _topology = topology;
            _segments = segments;
        }

        public override void AddExtents (ref Extents3D ext)
        {
            // Adds the axis-aligned cube around the sphere. For center (0,0,0) and diameter 2, the
            // corners are (-1,-1,-1) and (1,1,1).
            Vector3 v = _center;
            v.X -= _diameter / 2;
            v.Y -= _diameter / 2;
            v.Z -= _diameter / 2;
            ext.Update (v);

            v.X += _diameter;
            v.Y += _diameter;
            v.Z += _diameter;
            ext.Update (v);

            // The base contribution is added after the sphere's own cube.
            base.AddExtents(ref ext);
        }

        public override bool HasContent
        {
            get
            {
                // Always has content since it renders a sphere.
                return true;
            }
        }

        public override Render.IRenderTarget CreateRenderTarget (I3DEngine engine)
        {
            return new Render.RenderSphere<Render.PosAndNormalAndTexture>(this, FaceList.Format.Vertex | FaceList.Format.Normal | FaceList.Format.TexCoord, engine);
        }

        public void TransformGeometry(MathLib.DMatrix transform)
        {
            MathLib.DVector4 result = new MathLib.DVector4();
            MathLib.DVector3 center = _center.AsDVector3();
            // A scaling transform leaves Diameter unchanged, and the W of the result is dropped
            // without a divide.
            MathLib.DVector3.Transform(ref center, ref transform, ref result);
            Center = new Vector3((float)result.X, (float)result.Y, (float)result.Z);
        }
    }
}
