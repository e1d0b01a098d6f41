/*
 * Defines a 24-byte vertex of position and normal, exposed through IVertexAccessor, where only
 * position and normal work. Its VertexField attributes give each field's byte offset and usage.
 */
using SharpDX;
using System.Diagnostics;
using Jalvador.Lib3D.Render;
namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Use Position and Normal as an elementary element of a structure containing a 3D vertex
	/// </summary>
	[DebuggerDisplay("V:{Position} N:{Normal}")]
	public struct PosAndNormal : IVertexAccessor
	{
		[VertexField(0)]
		public Vector3 Position;
		/// <summary>
		/// Offset 12 follows the 12-byte Vector3 position.
		/// </summary>
		[VertexField(12, Usage = VertexFieldUsage.Normal)]
		public Vector3 Normal;

		#region IVertexAccessor Members

		Vector3 IVertexAccessor.Position { get { return Position; } set { Position = value; } }
		Vector3 IVertexAccessor.Normal { get { return Normal; } set { Normal = value; } }
		/// <summary>
		/// Texture coordinate, tangent and bitangent throw NotImplementedException, so callers must
		/// not use them on this layout.
		/// </summary>
		Vector2 IVertexAccessor.TextureCoord { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
		Vector3 IVertexAccessor.Tangent { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
		Vector3 IVertexAccessor.BiTangent { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }
		#endregion
	}
}
