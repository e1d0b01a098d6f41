using System;

using Assimp;

using SharpDX;

using Jalvador.Lib3D.Render;
using Jalvador.MathLib;

namespace Jalvador.Lib3D.Model {
  public class Cylinder : SpatialObject, IEditableSpatialObject {

    Vector3 _basePoint;
    Vector3 _orientation;
    float _diameter;
    int _hasCap;
    int _segments;

    public Cylinder(int segments) {
      _segments = segments;
    }

    public Vector3 BasePoint { get => _basePoint; set { _basePoint = value; _writeID++; } }
    public Vector3 Orientation { get => _orientation; set { _orientation = value; _writeID++; } }
    public float Diameter { get => _diameter; set { _diameter = value; _writeID++; } }
    public Vector3 TopPoint => BasePoint + Orientation;
    public int Segments => _segments;

    private int _writeID;
    public int WriteID => _writeID;

    public int HasCap { get => _hasCap; set => _hasCap = value; }

    /// <summary>
    /// The two axis end points are added, each widened by the radius.
    /// </summary>
    public override void AddExtents(ref Extents3D ext) {
      ext.Update(BasePoint); ext.Update(BasePoint + Orientation);
      float r = Diameter / 2;
      ext.Update(BasePoint - new Vector3(r)); ext.Update(BasePoint + new Vector3(r));
      ext.Update(TopPoint - new Vector3(r)); ext.Update(TopPoint + new Vector3(r));
      base.AddExtents(ref ext);
    }
    public override bool HasContent => false;

    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderCylinder(this, engine);


    /// <summary>
    /// The base moves as a full point. The orientation is transformed as a point minus the
    /// transformed origin, so translation cancels and its length, the height, is kept.
    /// </summary>
    public void TransformGeometry(DMatrix transform) {
      DVector4 pT = new DVector4();
      DVector4 pB = default;
      DVector3 zero = DVector3.Zero;
      DVector3.Transform(ref zero, ref transform, ref pB);
      DVector3 basePoint = BasePoint.AsDVector3();
      DVector3.Transform(ref basePoint, ref transform, ref pT);
      BasePoint = new Vector3((float)pT.X, (float)pT.Y, (float)pT.Z);
      DVector3 orientation = Orientation.AsDVector3();
      DVector3.Transform(ref orientation, ref transform, ref pT);

      Vector3 v = new Vector3((float)(pT.X - pB.X), (float)(pT.Y - pB.Y), (float)(pT.Z - pB.Z));
      Orientation = v;
    }
  }

}
