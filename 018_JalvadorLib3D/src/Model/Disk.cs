/*
 * Stores a disk's center, diameter, orientation and segment count for editing, with RenderDisk
 * building the visible form. Every setter raises WriteID by one, and consumers compare it to spot
 * changes. HasContent stays false.
 */
using SharpDX;

using System;

using Jalvador.Lib3D.Render;
using Jalvador.MathLib;
using Jalvador.Lib3D;

namespace Jalvador.Lib3D.Model {
  public class Disk : SpatialObject, IEditableSpatialObject {

    int _segments;
    public int Segments => _segments;

    int _writeID;
    public int WriteID => _writeID;


    float _diameter = 1f;
    public float Diameter { get => _diameter; set { _diameter = value; _writeID++; } }
    Vector3 _center;
    public Vector3 Center { get => _center; set { _center = value; _writeID++; } }
    Vector3 _orientation;
    public Vector3 Orientation { get => _orientation; set { _orientation = value; _writeID++; } }

    public Disk(int segments) {
      _segments = segments;
    }

    /// <summary>
    /// The box spans a full diameter, not the radius, from the center on each axis. Center (0,0,0)
    /// with diameter 1 gives (-1,-1,-1) to (1,1,1).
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
    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderDisk(this, engine);

    /// <summary>
    /// Orientation becomes the transformed point minus the transformed origin, then normalized, so
    /// a translation leaves it unchanged and only the direction survives. Center and Orientation
    /// each go through their setters.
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
