using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public enum VertexFieldFormat
	{
		/// <summary>
		/// Auto works the format out from the field's byte size, such as 12 bytes giving three
		/// floats.
		/// </summary>
		Auto,		// infer from field size
		Float1,		// explicit 1-4 floats
		Float2,
		Float3,
		Float4,
		/// <summary>
		/// Stored as four bytes in BGRA order, not as floats.
		/// </summary>
		ColorBGRA,	// ColorBGRA (bytes in BGRA order)
	}

	public enum VertexFieldUsage
	{
		Position,
		Normal,
		Color,
		TexCoord,
		Tangent,
		BiTangent,
	}
}
