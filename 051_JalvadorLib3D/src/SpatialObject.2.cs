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
		public readonly DataSet DataSet;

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

		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new Jalvador.Lib3D.Render.RenderMesh(this, device);
		}
		#endregion
	}
}
