/*
 * Computes smooth per-vertex normals and tangent frames for an indexed triangle list. The public
 * method first clears the requested channels. It then adds each triangle's unit face normal,
 * tangent and bitangent to the triangle's three vertices. Finally it normalizes the sums and
 * removes the normal's component from the tangents, so each vertex ends with the averaged
 * direction of its triangles.
 */
using System;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	internal static class TangentGenerator
	{
		/// <summary>
		/// Calculate Normals from vertices using indices
		/// </summary>
		/// <param name="vertices">Array of vertices to update</param>
		/// <param name="indices">Array of indices (triangles)</param>
        /// <param name="normals">Calculate normals into vertices</param>
        /// <param name="tangents">Calculate tangents into vertices</param>
        public static void CalculateNormalsAndTangents<T>(this T vertices, int[] indices, bool normals, bool tangents) where T : IVerticesAccessor
		{
			// The loop below steps by three, so indices.Length must be a multiple of three, or
			// indices[i + 1] or indices[i + 2] reads past the end.
			int nbTriangles = indices.Length;

			for (int i = 0; i < vertices.Count; i++)
            {
                if (normals)
                {
                    vertices[i].Normal = Vector3.Zero;
                }
                if (tangents)
                {
                    vertices[i].Tangent = Vector3.Zero;
                    vertices[i].BiTangent = Vector3.Zero;
				}
			}

			for (int i = 0; i < nbTriangles; i += 3)
            {
				vertices.CalculateNormalsAndTangents(indices[i], indices[i+1], indices[i+2], normals, tangents);
			}

			vertices.NormalizeNormalsAndTangents(normals, tangents);
		}

		private static void NormalizeNormalsAndTangents<T>(this T vertices, bool normals, bool tangents) where T : IVerticesAccessor
		{
			for (int i = 0; i < vertices.Count; i++)
			{
                // The normal is normalized even when normals is false, because the tangents are
                // made perpendicular to it; in that case the stored normal stays as it was.
                Vector3 n = vertices[i].Normal;
				n.Normalize();
                if (normals)
                {
                    vertices[i].Normal = n;
                }

				if (tangents)
				{
                    Vector3 t = vertices[i].Tangent;
					// Removes the part of t along n. Example: n = (0, 0, 1) and t = (1, 0, 1) give
					// (1, 0, 0).
					t -= n * Vector3.Dot(t, n);
					t.Normalize();
                    vertices[i].Tangent = t;

                    Vector3 bt = vertices[i].BiTangent;
					bt -= n * Vector3.Dot(bt, n);
					bt.Normalize();
					vertices[i].BiTangent = bt;
				}
			}
		}

		private static void CalculateNormalsAndTangents<T>(this T vertices, int i1, int i2, int i3, bool normals, bool tangents) where T : IVerticesAccessor
		{
            Vector3 vecEdge1 = vertices[i2].Position - vertices[i1].Position;
            Vector3 vecEdge2 = vertices[i3].Position - vertices[i1].Position;
			
            if (normals)
			{
                // calculate normal
                Vector3 vecNormal = Vector3.Cross(vecEdge1, vecEdge2);
                // The face normal has unit length, so each triangle adds equally whatever its
                // area; its direction follows the winding order i1, i2, i3.
                vecNormal.Normalize();

				// add normal to array
				vertices[i1].Normal += vecNormal;
				vertices[i2].Normal += vecNormal;
				vertices[i3].Normal += vecNormal;
			}
			
			// tangents
			if (tangents)
			{
                Vector2 uv1Dif = vertices[i2].TextureCoord - vertices[i1].TextureCoord;
                Vector2 uv2Dif = vertices[i3].TextureCoord - vertices[i1].TextureCoord;

                float r = uv1Dif.X * uv2Dif.Y - uv2Dif.X * uv1Dif.Y; // could be 0.0 so don't divide by r by 0 -> div by 0
                // The tangent and bitangent are normalized afterwards, so div only sets their
                // sign; a near-zero r uses 1 and keeps the unscaled direction.
                float div = Math.Abs(r) < 0.0001 ? 1.0f : 1.0f / r;

                // Example: UV deltas (1, 0) and (0, 1) give r = 1; with edges (1, 0, 0) and (0, 1,
                // 0) the tangent is (1, 0, 0) and the bitangent is (0, 1, 0).
                float tangentX = (uv2Dif.Y * vecEdge1.X - uv1Dif.Y * vecEdge2.X) * div;
                float tangentY = (uv2Dif.Y * vecEdge1.Y - uv1Dif.Y * vecEdge2.Y) * div;
                float tangentZ = (uv2Dif.Y * vecEdge1.Z - uv1Dif.Y * vecEdge2.Z) * div;

                float biTangentX = (uv1Dif.X * vecEdge2.X - uv2Dif.X * vecEdge1.X) * div;
                float biTangentY = (uv1Dif.X * vecEdge2.Y - uv2Dif.X * vecEdge1.Y) * div;
                float biTangentZ = (uv1Dif.X * vecEdge2.Z - uv2Dif.X * vecEdge1.Z) * div;

                Vector3 vecTangent = new Vector3(tangentX, tangentY, tangentZ);
                vecTangent.Normalize();

                vertices[i1].Tangent += vecTangent;
                vertices[i2].Tangent += vecTangent;
                vertices[i3].Tangent += vecTangent;

                Vector3 biTangent = new Vector3(biTangentX, biTangentY, biTangentZ);
                biTangent.Normalize();

                vertices[i1].BiTangent += biTangent;
                vertices[i2].BiTangent += biTangent;
                vertices[i3].BiTangent += biTangent;
			}
		}
	}
}
