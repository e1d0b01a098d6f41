/*
 * Holds a model's raw geometry arrays (positions, normals and texture coordinates) plus its named
 * materials. The Has* checks treat a null array and an empty one alike.
 */
using System;
using System.Collections.Generic;
using SharpDX;

namespace Jalvador.Lib3D
{
	public class DataSet
	{
		/// <summary>
		/// Read only vertices
		/// </summary>
		public Vector3[] VertexPoints;

		public Vector3[] Normals;

		public Vector2[] UVPoints;

		// materials: for obj, mtllib, usemtl
		public Dictionary<String, ObjectMaterial> Materials;

		public bool HasPoints
		{
			get { return VertexPoints != null && VertexPoints.Length > 0; }
		}

		public bool HasNormals
		{
			get { return Normals != null && Normals.Length > 0; }
		}

		public bool HasUVPoints
		{
			get { return UVPoints != null && UVPoints.Length > 0; }
		}

		public bool HasMaterials
		{
			get { return Materials != null && Materials.Count > 0; }
		}


		public DataSet(Vector3[] vertexPoints, Vector3[] normals, Vector2[] uvPoints, Dictionary<String, ObjectMaterial> materials)
		{
			VertexPoints = vertexPoints;
			Normals = normals;
			UVPoints = uvPoints;
			Materials = materials;
		}

		/// <summary>
		/// Builds a key from the prefix "ds " and this instance through
		/// SpatialObject.GenerateKeyName; the key's form depends on that method.
		/// </summary>
		public static String GenerateKey(DataSet ms)
		{
			return SpatialObject.GenerateKeyName("ds ", ms);
		}
	}
}
