/*
 * Defines a 32-byte vertex of position, normal and texture coordinate, reachable through
 * IVertexAccessor. It is laid out by the byte offsets in its VertexField attributes.
 */
using SharpDX;
using System.Diagnostics;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Use Position, Normal and Texture as an elementary element of a structure containing a 3D vertex
	/// </summary>
	[DebuggerDisplay("V:{Position} N:{Normal} T:{TextureCoord}")]
	public struct PosAndNormalAndTexture : IVertexAccessor
	{
		[VertexField(0)]
		public Vector3 Position;
		[VertexField(12, Usage = VertexFieldUsage.Normal)]
		public Vector3 Normal;
		/// <summary>
		/// Offset 24 is 12 bytes of position plus 12 bytes of normal; the 8-byte Vector2 ends the
		/// vertex at 32 bytes.
		/// </summary>
		[VertexField(24, Usage = VertexFieldUsage.TexCoord)]
		public Vector2 TextureCoord;

		#region IVertexAccessor Members

		Vector3 IVertexAccessor.Position { get { return Position; } set { Position = value; } }

		Vector3 IVertexAccessor.Normal { get { return Normal; } set { Normal = value; } }

		Vector2 IVertexAccessor.TextureCoord { get { return TextureCoord; } set { TextureCoord = value; } }
		/// <summary>
		/// Tangent and bitangent throw NotImplementedException because this layout stores neither.
		/// </summary>
		Vector3 IVertexAccessor.Tangent { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
		Vector3 IVertexAccessor.BiTangent { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
		#endregion
	}
}
