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
	}
}
