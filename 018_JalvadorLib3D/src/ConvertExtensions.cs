/*
 * Converts vectors in both directions between the double-precision vector types of
 * Jalvador.MathLib and SharpDX's single-precision vectors, one extension method per component
 * count.
 */
using Jalvador.MathLib;

namespace Jalvador.Lib3D {
  public static class ConvertExtensions {
    /// <summary>
    /// Each component is cast from double to float, so precision is lost and values beyond the
    /// float range become infinity; the As*D methods in the other direction widen exactly.
    /// </summary>
    public static SharpDX.Vector4 AsVector4(this DVector4 v) {
      return new SharpDX.Vector4((float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
    }
    public static SharpDX.Vector3 AsVector3(this DVector3 v) {
      return new SharpDX.Vector3((float)v.X, (float)v.Y, (float)v.Z);
    }
    public static SharpDX.Vector2 AsVector2(this DVector2 v) {
      return new SharpDX.Vector2((float)v.X, (float)v.Y);
    }

    public static DVector4 AsDVector4(this SharpDX.Vector4 v) {
      return new DVector4(v.X, v.Y, v.Z, v.W);
    }
    public static DVector3 AsDVector3(this SharpDX.Vector3 v) {
      return new DVector3(v.X, v.Y, v.Z);
    }
    public static DVector2 AsDVector2(this SharpDX.Vector2 v) {
      return new DVector2(v.X, v.Y);
    }

  }
}
