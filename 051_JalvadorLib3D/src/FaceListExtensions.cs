using System;
using System.Linq;
using System.Text;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Util functions (extension) for FaceList.Format type
	/// </summary>
	static class FaceListExtensions
	{
		/// <summary>
		/// Count how many components per vertex (including the vertex itself). This can be used to determine whether or not to enable certain shading feature) 
		/// </summary>
		public static int GetComponentsPerVertex(this FaceList.Format f)
		{
			int count = 0;
			if((f & FaceList.Format.Vertex) != 0)
				count++;
			if((f & FaceList.Format.Normal) != 0)
				count++;
			if((f & FaceList.Format.TexCoord) != 0)
				count++;
			if((f & FaceList.Format.Tangent) != 0)
				count++;
			if((f & FaceList.Format.BiTangent) != 0)
				count++;

			return count;
		}

		/// <summary>
		/// Count how many float values make up by each piece of data
		/// </summary>
		public static int GetFloatsPerVertex(this FaceList.Format f)
		{
			int count = 0;
			if((f & FaceList.Format.Vertex) != 0)
				count += 3;
			if((f & FaceList.Format.Normal) != 0)
				count += 3;
			if((f & FaceList.Format.TexCoord) != 0)
				count += 2;
			if((f & FaceList.Format.Tangent) != 0)
				count += 3;
			if((f & FaceList.Format.BiTangent) != 0)
				count += 3;

			return count;
		}

		/// <summary>
		/// Calculate offset by number of floats
		/// 
		/// Vertex Buffer
		/// -------------------------------
		/// Order | offset | offset(bytes)
		/// -------------------------------
		///    P  |   0    |    0
		///    N  |   3    |   12
		///    T  |   6    |   24
		///   Tn  |   8    |   32
		///   Bi  |   11   |   44
		/// 
		/// Float Count: 14
		/// 
		/// But it depends if the data is packed or not.
		/// 
		/// Packed (PNT)
		/// ------------------------------------
		/// Order      | offset | offset(bytes)
		/// ------------------------------------
		///    P       |   0    |    0
		///    N       |   3    |   12
		///    T       |   6    |   24
		/// 
		/// Packed (PN)
		/// ------------------------------------
		/// Order      | offset | offset(bytes)
		/// ------------------------------------
		///    P       |   0    |    0
		///    N       |   3    |   12
		/// 
		/// Not Packed (PT)
		/// ------------------------------------
		/// Order      | offset | offset(bytes)
		/// ------------------------------------
		///    P       |   0    |    0
		///    T       |   3    |   12
		///
		/// </summary>
		/// <param name="mask">Whole vertex data layout</param>
		/// <param name="flag">Sub-item</param>
		/// <returns>The offset in float units</returns>
		public static int Offset(this FaceList.Format mask, FaceList.Format flag)
		{
			switch(flag)
			{
				case FaceList.Format.Vertex: return 0;
				case FaceList.Format.Normal: return 3;
				case FaceList.Format.TexCoord: return 3 + (mask.HasFlag(FaceList.Format.Normal) ? 3 : 0);
				case FaceList.Format.Tangent: return 8;
				case FaceList.Format.BiTangent: return 11;
			}

			throw new ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrInvalidSubItemAcquired, "flag");
		}

		public static int GetBytesPerVertex(this FaceList.Format f)
		{
			// each floatg take 4-bytes
			return f.GetFloatsPerVertex() * 4;
		}

		public static string GetShortString(this FaceList.Format f)
		{
			// Always begins with "P", even when Vertex is not set.
			var sb = new StringBuilder("P", 10);
			if(f.HasFlag(FaceList.Format.Normal))
				sb.Append('N');
			if(f.HasFlag(FaceList.Format.TexCoord))
				sb.Append("Tc");
			if(f.HasFlag(FaceList.Format.Tangent))
				sb.Append("Tn");
			if(f.HasFlag(FaceList.Format.BiTangent))
				sb.Append("Bi");

			return sb.ToString();
		}
	}
}
