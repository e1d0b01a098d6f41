/*
 * Defines a 56-byte vertex carrying position, normal, texture coordinate, tangent and bitangent.
 * VertexField attributes give each field's byte offset and usage, and every IVertexAccessor member
 * maps directly onto a stored field.
 */
using SharpDX;
using System.Diagnostics;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Use Position, Normal, Texture, Tangent and BiTangent as an elementary element of a structure containing a 3D vertex
	/// </summary>
	[DebuggerDisplay("V:{Position} N:{Normal} T:{TextureCoord} Ta:{Tangent} Bi:{BiTangent}")]
	public struct PosAndNormalAndTextureAndTangentAndBiTangent : IVertexAccessor
	{
		[VertexField(0)]
		public Vector3 Position;

		[VertexField(12, Usage = VertexFieldUsage.Normal)]
		public Vector3 Normal;

		[VertexField(24, Usage = VertexFieldUsage.TexCoord)]
		public Vector2 TextureCoord;

		/// <summary>
		/// Offset 32 is 24 bytes of position and normal plus the 8-byte Vector2 texture coordinate.
		/// </summary>
		[VertexField(32, Usage = VertexFieldUsage.Tangent)]
		public Vector3 Tangent;

		/// <summary>
		/// Offset 44 is 32 plus 12 for the tangent; the bitangent ends the vertex at 56 bytes.
		/// </summary>
		[VertexField(44, Usage = VertexFieldUsage.BiTangent)]
		public Vector3 BiTangent;

		#region IVertexAccessor Members

		Vector3 IVertexAccessor.Position { get { return Position; } set { Position = value; } }
		Vector3 IVertexAccessor.Normal { get { return Normal; } set { Normal = value; } }
		Vector2 IVertexAccessor.TextureCoord { get { return TextureCoord; } set { TextureCoord = value; } }
		Vector3 IVertexAccessor.Tangent { get { return Tangent; } set { Tangent = value; } }
		Vector3 IVertexAccessor.BiTangent { get { return BiTangent; } set { BiTangent = value; } }
		#endregion
	}
}
