using SharpDX;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
using Vector4 = SharpDX.Vector4;
using Jalvador.MathLib;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Extension methods to convert SharpDX Vectors to DVectors and vice versa
	/// </summary>
	public static class ConvertExtensions
	{
		/// <summary>
		/// Extension method to convert a DVector to an SharpDX Vector4
		/// </summary>
		public static Vector4 AsVector4(this DVector4 v) {
            // Narrowing to float loses precision and turns values beyond float range into
            // infinity.
            return new Vector4((float)v.X, (float)v.Y, (float)v.Z, (float)v.W);
        }
		/// <summary>
		/// Extension method to convert a DVector to an SharpDX Vector3
		/// </summary>
		public static Vector3 AsVector3(this DVector3 v) {
            return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }
		/// <summary>
		/// Extension method to convert a DVector to an SharpDX Vector2
		/// </summary>
		public static Vector2 AsVector2(this DVector2 v) {
            return new Vector2((float)v.X, (float)v.Y);
        }

        /// <summary>
        /// Extension method to convert an SharpDX Vector to a DVector4
        /// </summary>
        public static DVector4 AsDVector4(this Vector4 v) {
            // Widening to double is exact, so a round trip from float loses nothing.
            return new DVector4((double)v.X, (double)v.Y, (double)v.Z, (double)v.W);
        }
        /// <summary>
        /// Extension method to convert an SharpDX Vector to a DVector3
        /// </summary>
        public static DVector3 AsDVector3(this Vector3 v) {
            return new DVector3((double)v.X, (double)v.Y, (double)v.Z);
        }
        /// <summary>
        /// Extension method to convert an SharpDX Vector to a DVector2
        /// </summary>
        public static DVector2 AsDVector2(this Vector2 v) {
            return new DVector2((double)v.X, (double)v.Y);
        }
	}
}
