/*
 * Describes a cone by its tip point, an orientation vector from tip to base, a base diameter, a
 * cap flag and a segment count. The base point is derived as tip plus orientation, so the
 * orientation's length is the cone's height. Setters increment WriteID so consumers can detect
 * edits, and RenderCone draws from this state.
 */
using System;

using Assimp;

using SharpDX;

using Jalvador.Lib3D.Render;
using Jalvador.MathLib;

namespace Jalvador.Lib3D.Model {
  public class Cone : SpatialObject, IEditableSpatialObject {

    Vector3 _tipPoint;
    Vector3 _orientation;
    float _diameter;
    bool _hasCap;
    int _segments;

    public Cone(int segments) {
      _segments = segments;
    }

    public Vector3 TipPoint { get => _tipPoint; set { _tipPoint = value; _writeID++; } }
    public Vector3 Orientation { get => _orientation; set { _orientation = value; _writeID++; } }
    public float Diameter { get => _diameter; set { _diameter = value; _writeID++; } }
    public bool HasCap { get => _hasCap; set { _hasCap = value; _writeID++; } }
    public Vector3 BasePoint => TipPoint + Orientation;
    public int Segments => _segments;

    private int _writeID;
    public int WriteID => _writeID;

    /// <summary>
    /// Bounds the tip, the base point and a cube of half the diameter around the base. With base
    /// (0,0,4) and diameter 2, that cube spans (-1,-1,3) to (1,1,5).
    /// </summary>
    public override void AddExtents(ref Extents3D ext) {
      ext.Update(TipPoint); ext.Update(BasePoint);
      float r = Diameter / 2;
      ext.Update(BasePoint - new Vector3(r)); ext.Update(BasePoint + new Vector3(r));
      base.AddExtents(ref ext);
    }
    public override bool HasContent => false;

    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderCone(this, engine);

    /// <summary>
    /// The tip moves as a point. The orientation is mapped relative to the mapped origin and is not
    /// normalized, so a scaling transform also scales the height.
    /// </summary>
    public void TransformGeometry(DMatrix transform) {
      DVector4 pT = new DVector4();
      DVector4 pB = default;
      DVector3 zero = DVector3.Zero;
      DVector3.Transform(ref zero, ref transform, ref pB);
      DVector3 tip = TipPoint.AsDVector3();
      DVector3.Transform(ref tip, ref transform, ref pT);
      TipPoint = new Vector3((float)pT.X, (float)pT.Y, (float)pT.Z);
      DVector3 orientation = Orientation.AsDVector3();
      DVector3.Transform(ref orientation, ref transform, ref pT);

      // Example: a translation of (5,0,0) maps orientation (0,0,2) to (5,0,2); minus the origin
      // (5,0,0) that is (0,0,2).
      Vector3 v = new Vector3((float)(pT.X - pB.X), (float)(pT.Y - pB.Y), (float)(pT.Z - pB.Z));
      Orientation = v;
    }

  }

}
