using System;
using Drawing = System.Drawing;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;
using Jalvador.SharedLibrary;

namespace Jalvador.Lib3D.Render
{
	#region Face builders

	// http://mathworld.wolfram.com/Cylinder.html
	// 
	//  X = a cos v
	//  Y = a sin v
	//  Z = u

	/// <summary>
	/// Generates common face data.
	/// </summary>
	public static class BufferDataGenerator
	{
		public const float UnitSize = 0.5f;

		public static int GetFanIndexListCount(int segments)
		{
			return segments * 3;
		}

		/// <summary>
		/// Writes a triangle fan index list that can be used with <see cref="PrimitiveType.TriangleList"/> type primitive.
		/// </summary>
		/// <param name="segments">Number of segments of the fan (in addition to the tip).</param>
		/// <param name="startIndex">Starting index of the fan.</param>
		/// <param name="tipIndex">If the tip is part of the fan rim, specify it's index.</param>
		/// <param name="output">Target index array.</param>
		/// <param name="writeAt">Offset to the index array for writing.</param>
		/// <returns>How many indices have been written.</returns>
		public static int WriteFanIndexList(int segments, int startIndex, int tipIndex, int[] output, int writeAt)
		{
			if (segments < 1)
				throw new ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrSegmentsMustBePositive);

			// With the tip outside the rim range, the rim is a consecutive run from startIndex. If
			// the tip equals startIndex, the run starts one later so the tip is not reused as a
			// rim vertex. E.g. segments 3, start 0, tip 4 gives (0,1,4),(1,2,4),(2,3,4). The rim
			// needs segments+1 vertices.
			if (tipIndex <= startIndex || tipIndex > startIndex + segments)
			{
				int start = (tipIndex == startIndex) ? startIndex + 1 : startIndex;
				for(int i = 0; i < segments; i++)
				{
					int offs = (i * 3) + writeAt;
					output[offs] = i + start;
					output[offs + 1] = i + 1 + start;
					output[offs + 2] = tipIndex;
				}
			}
			else
			{
				int start = startIndex;
				for(int i = 0; i < segments; i++)
				{
					// Here the tip sits inside the rim run, and indices step past it once they
					// reach it.
					int offs = (i * 3) + writeAt;
					if (i + startIndex == tipIndex)
						start = startIndex + 1;
					output[offs] = i + start;
					if (i + 1 + startIndex == tipIndex) start = startIndex + 1;
					output[offs + 1] = i + 1 + start;
					output[offs + 2] = tipIndex;
				}
			}
			return GetFanIndexListCount(segments);
		}

		public static int GetCapIndexListCount(int segments)
		{
			return (segments - 2) * 3;
		}

		/// <summary>
		/// Writes a generic n-sided bottom or top cap index list that can be used with <see cref="PrimitiveType.TriangleList"/> type primitive.
		/// </summary>
		/// <param name="segments">Number of segments of the cap.</param>
		/// <param name="startIndex">Starting index of the cap.</param>
		/// <param name="output">Target index array.</param>
		/// <param name="writeAt">Offset to the index array for writing.</param>
		/// <returns>How many indices have been written.</returns>
		public static int WriteCapIndexList(int segments, int startIndex, int[] output, int writeAt)
		{
			if (segments <= 2)
				throw new ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrSegmentsMustBeGreaterThan2);

			// A fan from the first vertex: segments 5 gives (s,s+1,s+2),(s,s+2,s+3),(s,s+3,s+4),
			// which is 9 indices.
			for(int i = 2; i < segments; i++)
			{
				int offs = ((i * 3) - 6) + writeAt;
				output[offs] = startIndex;
				output[offs + 1] = i - 1 + startIndex;
				output[offs + 2] = i + startIndex;
			}

			return GetCapIndexListCount(segments);
		}

		public static int GetCapIndexStripCount(int segments)
		{
			return segments;
		}

		/// <summary>
		/// Writes a generic n-sided bottom or top cap index strip that can be used with <see cref="PrimitiveType.TriangleStrip"/> type primitive.
		/// </summary>
		/// <param name="segments">Number of segments of the cap.</param>
		/// <param name="startIndex">Starting index of the cap.</param>
		/// <param name="output">Target index array.</param>
		/// <param name="writeAt">Offset to the index array for writing.</param>
		/// <returns>How many indices have been written.</returns>
		public static int WriteCapIndexStrip(int segments, int startIndex, int[] output, int writeAt)
		{
			if (segments <= 2)
				throw new ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrSegmentsMustBeGreaterThan2);

			output[writeAt] = startIndex;
			output[writeAt + 1] = startIndex + 1;
			output[writeAt] = startIndex;

			// Zigzags inward from both ends of the rim: segments 5, start 0 gives 0,1,4,2,3. An
			// odd middle vertex is written once at the end, so exactly segments indices are
			// written.
			int wi = writeAt + 2;
			int img = startIndex + 2 ; 
			int ctr = startIndex + segments - 1;

			while (img < ctr)
			{
				output[wi] = ctr;
				output[wi + 1] = img;
				wi += 2;
				img++;
				ctr--;
			}

			if (img == ctr)
				output[wi] = img;

			return segments;
		}

		public static int GetRingVertexCount(int segments)
		{
			// One extra vertex: the seam vertex is duplicated so it can carry u=1 while the first
			// keeps u=0.
			return segments + 1; // Duplicate starting point at end for proper uv mapping
		}

		/// <summary>
		/// Writes ring vertices that can be used either to build a ring or the side of a cylinder.
		/// </summary>
		/// <typeparam name="T"><see cref="IVertexAccessor"/> type that specifies the vertex format type.</typeparam>
		/// <param name="segments">How many segments the ring has.</param>
		/// <param name="output">Target vertex array.</param>
		/// <param name="writeAt">Offset to the vertex array for writing.</param>
		/// <param name="writeMask">
		/// Vertex elements to write information to. For each of the elements the
		/// vertex accessor instance must support generics and must have same
		/// property names that <see cref="FaceList.Format"/> flag field implies.
		/// </param>
		/// <returns>How many vertices have been written.</returns>
		public static int WriteRingVertices<T>(int segments, T[] output, int writeAt, FaceList.Format writeMask)
			where T : IVertexAccessor
		{
			return WriteRingVertices<T>(segments, output, writeAt, writeMask, Matrix.Identity, Matrix.Identity);
		}

		/// <summary>
		/// Writes ring vertices that can be used either to build a ring or the side of a cylinder.
		/// </summary>
		/// <typeparam name="T"><see cref="IVertexAccessor"/> type that specifies the vertex format type.</typeparam>
		/// <param name="segments">How many segments the ring has.</param>
		/// <param name="output">Target vertex array.</param>
		/// <param name="writeAt">Offset to the vertex array for writing.</param>
		/// <param name="writeMask">
		/// Vertex elements to write information to. For each of the elements the
		/// vertex accessor instance must support generics and must have same
		/// property names that <see cref="FaceList.Format"/> flag field implies.
		/// </param>
		/// <param name="vertexModifier">Matrix to be applied to each vertex coordinate (float3 semantic) written.</param>
		/// <param name="normalModifier">Matrix to be applied to each normal coordinate (usually float3 semantic) written.</param>
		/// <returns>How many vertices have been written.</returns>
		public static int WriteRingVertices<T>(int segments, T[] output, int writeAt, FaceList.Format writeMask, Matrix vertexModifier, Matrix normalModifier)
			where T : IVertexAccessor
		{
			Vector3 pos, norm;
			// The ring has radius UnitSize, 0.5, giving a unit diameter. Vertices go
			// counter-clockwise from +X in the XY plane at z 0.
			float seg = MathUtil.TwoPi / (float)segments;
			double ang = 0;
			for (int i = 0; i < segments; i++)
			{
				// The normal starts equal to the position, radial outward, and gets its own matrix
				// plus renormalization because a scale in vertexModifier would change its length.
				norm.X = pos.X = (float)Math.Cos(ang) * UnitSize;
				norm.Y = pos.Y = (float)Math.Sin(ang) * UnitSize;
				norm.Z = pos.Z = 0;

				Vector3.Transform(ref pos, ref vertexModifier, out pos);
				output[i + writeAt].Position = pos;

				if (writeMask.HasFlag(FaceList.Format.Normal))
				{
					Vector3.Transform(ref norm, ref normalModifier, out norm);
					norm.Normalize();
					output[i + writeAt].Normal = norm;
				}
				if (writeMask.HasFlag(FaceList.Format.TexCoord))
					output[i + writeAt].TextureCoord = new Vector2((float)i / (float)segments, 0);

				ang += seg;
			}

			// This copies the whole first vertex, transformed position and normal included; only
			// its texture coordinate is then set to u=1.
			output[segments + writeAt] = output[writeAt];
			if (writeMask.HasFlag(FaceList.Format.TexCoord))
				output[segments + writeAt].TextureCoord = new Vector2(1, 0);

			return GetRingVertexCount(segments);
		}

		public static int GetCylinderIndexStripCount(int segments)
		{
			return ((segments + 1) * 2);
		}

		/// <summary>
		/// Writes strip index list required for cylinder surface drawing with <see cref="PrimitiveType.TriangleStrip"/> type primitive.
		/// </summary>
		/// <param name="segments">How many segments the ring has.</param>
		/// <param name="startIndexRing1">Starting index of the first end cap of the cylinder.</param>
		/// <param name="startIndexRing2">Starting index of the second end cap of the cylinder.</param>
		/// <param name="output">Target index array.</param>
		/// <param name="writeAt">Offset to the index array for writing.</param>
		/// <returns>How many indices have been written.</returns>
		public static int WriteCylinderIndexStrip(int segments, int startIndexRing1, int startIndexRing2, int[] output, int writeAt)
		{
			// The two rings must be at least segments indices apart, or their index ranges
			// overlap.
			if (Math.Abs(startIndexRing1 - startIndexRing2) < segments)
				throw new ArgumentException(Jalvador.Lib3D.Properties.Localizable.StrSegmentsOverlap);

			// The loop runs to segments inclusive so the duplicated seam vertex closes the strip:
			// segments 3 gives 8 indices.
			for (int i = 0; i <= segments; i++)
			{
				int offs = writeAt + (i * 2);
				output[offs] = startIndexRing1 + i;
				output[offs + 1] = startIndexRing2 + i;
			}

			return (segments + 1) * 2;
		}
	}
	#endregion
}
