using SharpDX;

namespace Jalvador.Lib3D.Render
{
	// An interface to make it easier to access arbitrary agnostic vertices
	public interface IVertexAccessor
	{
		Vector3 Position { get; set; }	    // 12
		Vector3 Normal { get; set; }	    // 12
		/// <summary>
		/// The byte counts give each field's size in the packed vertex.
		/// </summary>
		Vector2 TextureCoord { get; set; }	// 8 (so 4 left over)
		Vector3 Tangent { get; set; }		// 12
		/// <summary>
		/// These fields take up 56 bytes in all.
		/// </summary>
		Vector3 BiTangent { get; set; }		// 12 - so 36 left over
	}

	public interface IVerticesAccessor
	{
		int Count { get; }
		/// <summary>
		/// The accessor exposes a single vertex chosen by index, which runs from 0 to Count-1.
		/// </summary>
		IVertexAccessor this [ int index ] { get; }
	}
}
