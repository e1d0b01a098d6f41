/*
 * Light record in sequential layout where each Color3 or Vector3 is followed by one float, forming
 * 16-byte groups. Range and Type fill the fourth slot of two of those groups. LightType numbering
 * starts at Point = 1.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace Jalvador.Lib3D.Render
{
	[StructLayout(LayoutKind.Sequential, Pack = 16, CharSet = CharSet.Ansi)]
	public struct Light
	{
		public Color3 Diffuse;
		public float Range;

		public Color3 Specular;
		public float dummy1; // v4 alignment

		public Color3 Ambient;
		public float dummy2; // v4 alignment

		public Vector3 Direction;
		public float dummy3; // v4 alignment

		public Vector3 Position;
		public LightType Type;
	}

	public enum LightType
	{
		Point = 1,
		Spot,
		Directional
	}
}
