/*
 * Computes smooth per-vertex normals and tangent frames for an indexed triangle list. The public
 * method zeroes the requested accumulators. CalculateTangents then adds each triangle's unit face
 * normal, tangent and bitangent to its three vertices. Finally NormalizeTangents turns the sums
 * into unit vectors and orthogonalises tangent and bitangent against the normal.
 */
namespace Jalvador.Lib3D.Render {
	using System;
	using SDX = SharpDX;

	internal static class TangentGenerator {

		#region Generic implementation
		/// <summary>
		/// An extension method on any vertex accessor; normals and tangents choose which outputs
		/// are rewritten.
		/// </summary>
		public static void CalculateNormalsAndTangents<T>(this T vertices, int[] indices, 
				bool normals, bool tangents) 
				where T: IVerticesAccessor {
			// The index array is read in triples, one triangle each, so its length should be a
			// multiple of three.
			var faceCount = indices.Length;
			for (int i = 0; i < vertices.Count; ++i) {
				if(normals) vertices[i].Normal = SDX.Vector3.Zero;
				if(tangents) {
					vertices[i].Tangent = SDX.Vector3.Zero;
					vertices[i].BiTangent = SDX.Vector3.Zero;
				}
			}
			for (int f = 0; f < faceCount; f += 3)
				CalculateTangents(vertices, indices[f], indices[f + 1], indices[f + 2], normals, tangents);
			NormalizeTangents(vertices, normals, tangents);
		}

		private static void NormalizeTangents<T>(this T vertices, bool normals, bool tangents) 
				where T: IVerticesAccessor {
			for (int i = 0; i < vertices.Count; ++i) {
				// The normal is read even when normals is false, so the stored normal then guides
				// the orthogonalisation. Example: summed face normals (0,0,1) and (0,1,0) give
				// (0,1,1), which normalizes to about (0,0.707,0.707).
				var n = vertices[i].Normal;
				n.Normalize();
				if(normals) vertices[i].Normal = n;
				if(tangents) {
					// Gram-Schmidt orthogonalize: T = (T - N * (N dot T)).Normalized();
					var t = vertices[i].Tangent;
					t -= n * SDX.Vector3.Dot(n, t);
					t.Normalize();
					vertices[i].Tangent = t;
					// Gram-Schmidt orthogonalize BiTangent: X = (X - N * (N dot X)).Normalized();
					var x = vertices[i].BiTangent;
					x -= n * SDX.Vector3.Dot(n, x);
					x.Normalize();
					vertices[i].BiTangent = x;
				}
			}
		}

		private static void CalculateTangents<T>(this T vertices, int i1, int i2, int i3, 
				bool normals, bool tangents) 
				where T : IVerticesAccessor {
			// positions
			var dP0 = vertices[i2].Position - vertices[i1].Position;
			var dP1 = vertices[i3].Position - vertices[i1].Position;
			if(normals) {
				// Unit face normals are added, so every adjacent triangle counts equally whatever
				// its area. The normal's direction follows the winding order i1, i2, i3.
				var n = SDX.Vector3.Cross(dP0, dP1);
				n.Normalize();
				vertices[i1].Normal += n;
				vertices[i2].Normal += n;
				vertices[i3].Normal += n;
			}

			// texcoords
			if(tangents) {
				var st0 = vertices[i2].TextureCoord - vertices[i1].TextureCoord;
				var st1 = vertices[i3].TextureCoord - vertices[i1].TextureCoord;
				// Treats each edge as the tangent times its U change plus the bitangent times its
				// V change; det is the determinant of the two texture-coordinate differences.
				float det = st0.X * st1.Y - st1.X * st0.Y;
				// When det is near zero, as with repeated texture coordinates, a factor of 1 is
				// used instead of dividing, and the results are normalized anyway.
				var f = Math.Abs(det) < 0.0001 ? 1 : (1 / det);
				float tu = (st1.Y * dP0.X - st0.Y * dP1.X) * f;
				float tv = (st1.Y * dP0.Y - st0.Y * dP1.Y) * f;
				float tw = (st1.Y * dP0.Z - st0.Y * dP1.Z) * f;
				float bu = (st0.X * dP1.X - st1.X * dP0.X) * f;
				float bv = (st0.X * dP1.Y - st1.X * dP0.Y) * f;
				float bw = (st0.X * dP1.Z - st1.X * dP0.Z) * f;
				var t = new SDX.Vector3(tu, tv, tw);
				t.Normalize();
				vertices[i1].Tangent += t;
				vertices[i2].Tangent += t;
				vertices[i3].Tangent += t;
				var x = new SDX.Vector3(bu, bv, bw);
				x.Normalize();
				vertices[i1].BiTangent += x;
				vertices[i2].BiTangent += x;
				vertices[i3].BiTangent += x;
			}
		}
	}
	#endregion Generic implementation

} // Jalvador.Lib3D.Render
