/*
 * Holds a circle's segment count, center, diameter and orientation as editable geometry, and hands
 * rendering to a RenderCircle built over it. Each setter increments WriteID, so a consumer can
 * compare the counter to detect edits. TransformGeometry goes through two of those setters and so
 * raises the counter by two.
 */
using SharpDX;

using System;

using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.Lib3D;

namespace Jalvador.Lib3D.Model {
  public class Circle : SpatialObject, IEditableSpatialObject {

    int _writeID;
    public int WriteID => _writeID;

    int _segments;
    float _diameter = 1f;
    Vector3 _center, _orientation;

    public Circle(int segments) {
      _segments = segments;
    }

    public int Segments => _segments;
    public float Diameter { get => _diameter; set { _diameter = value; _writeID++; } }
    public Vector3 Center { get => _center; set { _center = value; _writeID++; } }
    public Vector3 Orientation { get => _orientation; set { _orientation = value; _writeID++; } }

    /// <summary>
    /// Adds a cube reaching a full diameter from the center on every axis. For example, center
    /// (1,1,1) with diameter 2 adds the corners (-1,-1,-1) and (3,3,3).
    /// </summary>
    public override void AddExtents(ref Extents3D ext) {
      Vector3 v = _center;
      v.X -= _diameter; v.Y -= _diameter; v.Z -= _diameter;
      ext.Update(v);
      v = _center;
      v.X += _diameter; v.Y += _diameter; v.Z += _diameter;
      ext.Update(v);
      base.AddExtents(ref ext);
    }
    public override bool HasContent => false;
    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderCircle<PosAndNormal>(this, FaceList.Format.Vertex | FaceList.Format.Normal, engine);

    /// <summary>
    /// Center moves as a point. Orientation is mapped as a point, then the mapped origin is
    /// subtracted so translation drops out, and the result is normalized to unit length.
    /// </summary>
    public void TransformGeometry(DMatrix transform) {
      DVector4 pc = new DVector4();
      DVector4 pb = default;
      DVector3 zero = DVector3.Zero;
      DVector3.Transform(ref zero, ref transform, ref pb);
      DVector3 center = Center.AsDVector3();
      DVector3.Transform(ref center, ref transform, ref pc);
      Center = new Vector3((float)pc.X, (float)pc.Y, (float)pc.Z);
      DVector3 orientation = Orientation.AsDVector3();
      DVector3.Transform(ref orientation, ref transform, ref pc);
      Vector3 v = new Vector3((float)(pc.X - pb.X), (float)(pc.Y - pb.Y), (float)(pc.Z - pb.Z));
      v.Normalize();
      Orientation = v;
    }
  }

}
