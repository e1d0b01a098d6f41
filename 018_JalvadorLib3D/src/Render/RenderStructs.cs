using SharpDX;
using SharpDX.Direct3D11;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Jalvador.Lib3D.Render
{
	public enum RenderOrder
	{
		Normal,								// no change.  Just render in the object hierarchy
		/// <summary>
		/// Draws outside the normal hierarchy order so it lands over the rest of the scene.
		/// </summary>
		OnTop,
		/// <summary>
		/// Drawn after its normal siblings and before the OnTop ones, so blending shows what lies behind.
		/// </summary>
		Transparent,
		Scene = Normal,								// used to render a large white sphere around everything else to debug lights
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	[DebuggerDisplay("O:{Offset}")]
	public struct InstanceOffset
	{
		/// <summary>
		/// Usage index 1 keeps the instance data apart from per-vertex data at index 0.
		/// </summary>
		[VertexField(0, UsageIndex = 1)]	// offset of instance
		public Vector4 Offset;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	[DebuggerDisplay("T:{Transform}")]
	public struct InstanceTransform
	{
		/// <summary>
		/// A Matrix is 64 bytes. Each row goes in as its own Float4 element at a 16-byte step, with
		/// usage indices 1 to 4.
		/// </summary>
		[VertexField(0, Format = VertexFieldFormat.Float4, UsageIndex = 1)]		// Rows of instance transform
		[VertexField(16, Format = VertexFieldFormat.Float4, UsageIndex = 2)]
		[VertexField(32, Format = VertexFieldFormat.Float4, UsageIndex = 3)]
		[VertexField(48, Format = VertexFieldFormat.Float4, UsageIndex = 4)]
		public Matrix Transform;
	}

	/// <summary>
	/// Matches shader constant-buffer packing. Each Color3 or Vector3 is 12 bytes and takes a float
	/// after it to fill a 16-byte row, so these field sizes and their order must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct Light
	{
		public Color3 Diffuse;
		public float Range;
		public Color3 Specular;
		/// <summary>
		/// Padding to the 16-byte boundary; the value is not used.
		/// </summary>
		public float dummy1;
		public Color3 Ambient;
		public float dummy2;
		public Vector3 Direction;
		public float dummy3;
		public Vector3 Position;
		/// <summary>
		/// Fills the last 4 bytes of the Position row. Changing its size breaks the layout the
		/// shader expects.
		/// </summary>
		public LightType Type;
	};

	public enum LightType
	{
		/// <summary>
		/// Numbering starts at 1, so a zero-initialised Light has no valid type.
		/// </summary>
		Point = 1,
		Spot = 2,
		Directional = 3,
	};

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	[DebuggerDisplay("O:{Offset}")]
	public struct InstanceOffsetAndColor
	{
		[VertexField(0, UsageIndex = 1)]				// offset of instance
		public Vector4 Offset;
		/// <summary>
		/// The color sits at byte 16, straight after the 16-byte Vector4 offset.
		/// </summary>
		[VertexField(16, Usage = VertexFieldUsage.Color)]		// Color of instance
		public ColorBGRA Color;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	[DebuggerDisplay("T:{Transform}")]
	public struct InstanceTransformAndIT
	{
		[VertexField(0, Format = VertexFieldFormat.Float4, UsageIndex = 1)]				// Rows of instance transform
		[VertexField(16, Format = VertexFieldFormat.Float4, UsageIndex = 2)]
		[VertexField(32, Format = VertexFieldFormat.Float4, UsageIndex = 3)]
		[VertexField(48, Format = VertexFieldFormat.Float4, UsageIndex = 4)]
		public Matrix Transform;
		/// <summary>
		/// Matrix3x3 is 36 bytes, so its three Float3 rows sit at 64, 76 and 88, following the
		/// 64-byte transform. Usage indices continue at 5.
		/// </summary>
		[VertexField(64, Format = VertexFieldFormat.Float3, UsageIndex = 5)]					// Rows of (transposed) inverse transform
		[VertexField(76, Format = VertexFieldFormat.Float3, UsageIndex = 6)]
		[VertexField(88, Format = VertexFieldFormat.Float3, UsageIndex = 7)]
		public Matrix3x3 TransformInverseTranspose;
	}
}
