using System;
using Jalvador.BaseLib;
using SharpDX;
using System.Windows;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Parent change event is raised when a parent change is requested,
	/// BEFORE any changes are made to the scene.
	/// 
	/// Main intention is to capture "DataOrigin" changes, before the scene realizes those changes
	/// </summary>
	/// <param name="oldParent">Parent before the change</param>
	/// <param name="newParent">Parent after the change</param>
	public class ParentChangedEventArgs : System.EventArgs
	{
		public readonly ISpatialObject OldParent;
		public readonly ISpatialObject NewParent;

		public ParentChangedEventArgs(ISpatialObject oldParent, ISpatialObject newParent)
		{
			OldParent = oldParent;
			NewParent = newParent;
		}
	}

	//3D data defining the mesh to be rendered
	public class Mesh : SpatialObject, IRenderable
	{
		public readonly string KeyName;
		public FaceList Faces { get; private set; }
		public DataSet DataSet { get; private set; }

		// obsolete: will be moved out to owner
		public ObjectMaterial Material;
		public Boolean SmoothShading;

		public Mesh(string name, FaceList faces, DataSet dataSet)
		{
			Name = name;
			Faces = faces;
			DataSet = dataSet;
			KeyName = GenerateKey(this);
		}

		/// <summary>
		/// An empty mesh, filled in by ReadBinary.
		/// </summary>
		public Mesh()
		{
			KeyName = GenerateKey(this);
		}

		/// <summary>
		/// Bits of CustomState that importers set on the meshes they create.
		/// </summary>
		[Flags]
		public enum CustomStates : long
		{
			UseDefaultShadersForThis = 0x40000000L,
		}

		#region Binary geometry (.tbg3d)

		internal void RegisterCommonObjects(BinarySerializer.ObjectMap register)
		{
			if (DataSet != null) DataSet.RegisterCommonObjects(register);
			if (Faces != null) Faces.RegisterCommonObjects(register);
			if (Material != null) Material.RegisterCommonObjects(register);
		}

		/// <summary>
		/// Writes the mesh section: references to its data set, face list and material, which
		/// the common-objects section holds, then the rendering flags.
		/// </summary>
		internal void WriteBinary(System.IO.BinaryWriter writer, BinarySerializer.ObjectMap shared, string refKey)
		{
			uint sectionCount = 1;
			if (DataSet != null) sectionCount++;
			if (Faces != null) sectionCount++;
			if (Material != null) sectionCount++;

			using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Jalvador_Mesh_Id, Name ?? string.Empty, sectionCount, refKey))
			{
				if (DataSet != null)
					using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Jalvador_DataSet_Id, BinarySerializer.DataSet_Name, 0, BinarySerializer.ObjectMap.GenerateRefKey(DataSet))) { }
				if (Faces != null)
					using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Jalvador_FaceList_Id, BinarySerializer.FaceList_Name, 0, BinarySerializer.ObjectMap.GenerateRefKey(Faces))) { }
				if (Material != null)
					using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Jalvador_ObjectMaterial_Id, BinarySerializer.ObjMaterial_Name, 0, BinarySerializer.ObjectMap.GenerateRefKey(Material))) { }
				using (new BinarySerializer.SectionWriteContext(writer, BinarySerializer.Jalvador_RenderingFlags32_Id, BinarySerializer.Jalvador_RawFields_Name, 0, BinarySerializer.ObjectMap.GenerateRawRefKey(this)))
					writer.Write((uint)(SmoothShading ? BinarySerializer.RenderFlags32.Smooth : BinarySerializer.RenderFlags32.None));
			}
		}

		/// <summary>
		/// Reads what WriteBinary wrote; the referenced objects are taken from the common map.
		/// </summary>
		public void ReadBinary(System.IO.BinaryReader reader, string name, uint sectionCount, BinarySerializer.ObjectMap shared)
		{
			Name = string.IsNullOrEmpty(name) ? null : name;
			BinarySerializer.ReadObjectSequence(reader, (r, h, s) =>
			{
				switch (h.SectionId)
				{
					case BinarySerializer.Jalvador_DataSet_Id:
						DataSet = s.Get<DataSet>(h.KeyRef);
						break;
					case BinarySerializer.Jalvador_FaceList_Id:
						Faces = s.Get<FaceList>(h.KeyRef);
						break;
					case BinarySerializer.Jalvador_ObjectMaterial_Id:
						Material = s.Get<ObjectMaterial>(h.KeyRef);
						break;
					case BinarySerializer.Jalvador_RenderingFlags32_Id:
						SmoothShading = (r.ReadUInt32() & (uint)BinarySerializer.RenderFlags32.Smooth) != 0;
						break;
					default:
						BinarySerializer.SkipSection(r, h);
						break;
				}
				return true;
			}, sectionCount, shared);
		}

		#endregion

		public static string GenerateKey(Mesh m)
		{
			// The key comes from GetHashCode, so two meshes can produce the same key.
			return string.Format("m_{0}", m.GetHashCode());
		}

		#region ISpatialObject

		public override bool HasContent
		{
			// Throws if Faces is set but its Values is null.
			get { return Faces != null && Faces.Values.Length != 0; }
		}

		public override void AddExtents(ref Extents3D ext)
		{
			if (HasContent && DataSet != null && DataSet.HasPoints)
			{
				var values = Faces.Values;
				var vertices = DataSet.VertexPoints;

				Matrix world = this.LocalTransform;

				Vector3 xformed;
				// The loop reads the first component of each vertex as the point index. Indices
				// outside the point array are skipped rather than throwing.
				for (int i = 0; i < Faces.Values.Length; i += Faces.ComponentsPerVertex)
				{
					int verticeIndex = values[i];
					if(verticeIndex >= 0 && verticeIndex < vertices.Length)
					{
						Vector3.TransformCoordinate(ref vertices[verticeIndex], ref world, out xformed);
						ext.Update(ref xformed);
					}
				}
			}
		}

		public override IRenderTarget CreateRenderTarget(I3DEngine engine)
		{
			return new Jalvador.Lib3D.Render.RenderMesh(this, engine);
		}
		#endregion

		/// <summary>
		/// Adds the faces of other to this mesh (the union of the two): other's points are moved into
		/// this mesh's coordinates and its indices shifted past this mesh's data. Meshes of another
		/// face layout do not join; msg then says why and false is returned. other is left as it was.
		/// </summary>
		public bool Join(ref Mesh other, ref string msg)
		{
			if (other == null || ReferenceEquals(other, this) || !other.HasContent || other.DataSet == null || !other.DataSet.HasPoints)
			{
				msg = "nothing to join";
				return false;
			}
			if (!HasContent || DataSet == null || !DataSet.HasPoints)
			{
				msg = "the target mesh is empty";
				return false;
			}
			if (Faces.DataFormat != other.Faces.DataFormat || Faces.VerticesPerFace != other.Faces.VerticesPerFace)
			{
				msg = string.Format("face layout {0}/{1} differs from {2}/{3}", other.Faces.DataFormat.GetShortString(), other.Faces.VerticesPerFace, Faces.DataFormat.GetShortString(), Faces.VerticesPerFace);
				return false;
			}

			var format = Faces.DataFormat;
			var toThis = WorldTransform(other) * Matrix.Invert(WorldTransform(this));
			var a = DataSet;
			var b = other.DataSet;
			var points = Append(a.VertexPoints, b.VertexPoints, v => Vector3.TransformCoordinate(v, toThis));
			var normals = Append(a.Normals, b.Normals, v => Vector3.Normalize(Vector3.TransformNormal(v, toThis)));
			var uv = Append(a.UVPoints, b.UVPoints, v => v);
			var tangents = Append(a.Tangents, b.Tangents, v => Vector3.Normalize(Vector3.TransformNormal(v, toThis)));
			var bitangents = Append(a.BiTangents, b.BiTangents, v => Vector3.Normalize(Vector3.TransformNormal(v, toThis)));

			// The index offset of each component: the length of this mesh's array it points into.
			var components = new[] { FaceList.Format.Vertex, FaceList.Format.Normal, FaceList.Format.TexCoord, FaceList.Format.Tangent, FaceList.Format.BiTangent };
			var lengths = new[] { a.VertexPoints?.Length, a.Normals?.Length, a.UVPoints?.Length, a.Tangents?.Length, a.BiTangents?.Length };
			var added = new[] { points, normals, uv, tangents, bitangents };
			int cpv = Faces.ComponentsPerVertex;
			var offsets = new int[cpv];
			for (int c = 0; c < components.Length; c++)
			{
				if (!format.HasFlag(components[c]))
					continue;
				if (added[c] == null)
				{
					msg = string.Format("{0} data missing", components[c]);
					return false;
				}
				if (format.HasFlag(FaceList.Format.AllIndicesAreSame))
					offsets[0] = lengths[0].Value;
				else
					offsets[format.IndexDataOffset(components[c])] = lengths[c].Value;
			}

			var values = new int[Faces.Values.Length + other.Faces.Values.Length];
			Faces.Values.CopyTo(values, 0);
			for (int i = 0; i < other.Faces.Values.Length; i++)
				values[Faces.Values.Length + i] = other.Faces.Values[i] + offsets[i % cpv];

			DataSet = new DataSet((Vector3[])points, (Vector3[])normals, (Vector2[])uv, (Vector3[])tangents, (Vector3[])bitangents);
			Faces = new FaceList(format, values, Faces.VerticesPerFace);
			return true;
		}

		static Matrix WorldTransform(ISpatialObject o)
		{
			var m = Matrix.Identity;
			for (; o != null; o = o.Parent)
				m *= o.LocalTransform;
			return m;
		}

		/// <summary>
		/// first followed by second's items converted; null when either is missing.
		/// </summary>
		static Array Append<T>(T[] first, T[] second, Func<T, T> convert)
		{
			if (first == null || second == null)
				return null;
			var r = new T[first.Length + second.Length];
			first.CopyTo(r, 0);
			for (int i = 0; i < second.Length; i++)
				r[first.Length + i] = convert(second[i]);
			return r;
		}
	}
}
