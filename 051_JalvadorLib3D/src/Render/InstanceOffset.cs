/*
 * Per-instance vertex structs with sequential layout matching their VertexField byte offsets. One
 * holds a Vector4 offset at byte 0; the other adds a BGRA color at byte 16, directly after the
 * 16-byte offset.
 */
using SharpDX;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Jalvador.Lib3D.Render
{
	[StructLayout(LayoutKind.Sequential, Pack = 16, CharSet = CharSet.Ansi)]
	[DebuggerDisplay("O:{Offset}")]
	public struct InstanceOffset
	{
		[VertexField(0, UsageIndex = 1)]
		public Vector4 Offset;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 16, CharSet = CharSet.Ansi)]
	[DebuggerDisplay("O:{Offset}")]
	public struct InstanceOffsetAndColor
	{
		[VertexField(0, UsageIndex = 1)]
		public Vector4 Offset;
		[VertexField(16, Usage = VertexFieldUsage.Color)]
		public ColorBGRA Color;
	}
}
