/*
 * Turns a Mesh's face and vertex data into device vertex and index buffers, draws them, and picks
 * its vertices for hit testing. BuildRenderObjects fetches the two buffers and, when either is not
 * built, rebuilds both through BuildBuffers and brings Material in line with the mesh's material.
 * Render and RenderForHitTest then bind both buffers and draw triangle lists, and both do nothing
 * until the buffers are built. BuildBuffers merges face corners that share position, texture and
 * normal indices into one vertex, and HitTest and UpdateHitExtents read the mesh data directly
 * rather than the buffers.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{

	public class RenderMesh : RenderTarget, IHitTest
	{
		public IRenderVertexBuffer VertexBuff;
		public IRenderIndexBuffer FaceBuff;

		/// <summary>
		/// These are copied from the mesh at construction, so they do not follow later changes to
		/// mesh.Faces.
		/// </summary>
		public readonly int FaceCount;
		public readonly int VerticesPerFace;
		public readonly string Name;
		public RenderMaterial Material;
		public readonly Mesh Mesh;

		public RenderMesh(Mesh mesh, RenderDevice device)
			: base(device)
		{
			Mesh = mesh;
			FaceCount = mesh.Faces.FaceCount;
			VerticesPerFace = mesh.Faces.VerticesPerFace;
			Name = mesh.Name;
		}

		public override ISpatialObject DataOrigin { get { return Mesh; } }

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// Nothing is drawn and no state is touched when the mesh is hidden or either buffer is
			// unbuilt, for example before BuildRenderObjects or after BuildBuffers returned early
			// for an empty mesh.
			if (Mesh.Hidden || !VertexBuff.IsBuilt || !FaceBuff.IsBuilt)
				return inheritedStates;

			RenderDevice device = fp.Device;
			// Collects the inherited states plus every state this draw sets itself: world
			// transform, smooth shading unless filling points, and material and four texture slots
			// when a material exists. RestoreStatesExcept then leaves those states alone.
			DeviceState validDeviceParams = (inheritedStates | DeviceState.WorldTransform | (device.Fill == RenderDevice.FillMode.Point ? 0 : DeviceState.SmoothShading));
			if (Material != null)
				validDeviceParams |= DeviceState.Material | DeviceState.Texture0 | DeviceState.Texture1 | DeviceState.Texture2 | DeviceState.Texture3;
			// A per-target override from the frame parameters may add its own states, and when
			// present it replaces Material.Set; Apply still receives Material.
			RenderParamsOverride po = fp.ParamOverride != null ? fp.ParamOverride(this) : null;
			if (po != null)
				validDeviceParams |= po.Validity;
			
			device.RestoreStatesExcept(validDeviceParams);

			if (po != null)
				po.Apply(device, Material); //if po.Material == null - the device material parameter is unchanged
			else if (Material != null)
				Material.Set();

			VertexBuff.SetCurrent(0);
			FaceBuff.SetCurrent();
			// Only triangle faces are drawn. Any other face size throws, and by then the buffers
			// have already been bound.
			if (VerticesPerFace == 3)
			{
				device.WorldTransform = matLocalToWorld;
				// In point fill, the vertex range referenced by the index buffer is drawn as plain
				// points, without indices or smooth shading.
				if (device.Fill == RenderDevice.FillMode.Point)
					device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, FaceBuff.MinVertexIndex, FaceBuff.RangeLength);
				else
				{
					device.SmoothShading = Mesh.SmoothShading;
					device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList, 0, FaceBuff.MinVertexIndex, FaceBuff.RangeLength, 0, FaceCount);
				}
			}
			else
				throw new NotSupportedException(string.Format(Localizable.StrRenderingOfFacesWith_0_VerticesNotSupportedYet, VerticesPerFace));

			// The inherited states are returned unchanged, so the states set here are not reported
			// to the caller.
			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			DataSet data = Mesh.DataSet;
			Mesh mesh = Mesh;

			// Each buffer is fetched once, by a key made from the mesh name and the mesh, and kept
			// until DestroyRenderObjects clears the field.
			if (VertexBuff == null)
			{
				string s = SpatialObject.GenerateKeyName("vb " + mesh.Name + ',', mesh);
				VertexBuff = Device.GetOrCreateVertexBuffer(s);
			}
			if (FaceBuff == null)
			{
				string s = SpatialObject.GenerateKeyName("ib " + mesh.Name + ',', mesh);
				FaceBuff = Device.GetOrCreateIndexBuffer(s);
			}
			// Both buffers are rebuilt together whenever either is unbuilt, so they always
			// describe the same vertex list.
			if (!VertexBuff.IsBuilt || !FaceBuff.IsBuilt)
			{
				VertexBuff.Dispose();
				FaceBuff.Dispose();

				// Tangents are requested only when the mesh material names a non-blank bump
				// texture map.
				var calcTangents = (mesh.Material != null && !string.IsNullOrWhiteSpace(mesh.Material.BumpTextureMap));
				BuildBuffers(mesh.Faces, data, calcTangents, ref VertexBuff, ref FaceBuff);

				// The render material is created lazily and built only once. When the mesh has no
				// material, any existing one is disposed so Render stops setting material states.
				if (mesh.Material != null)
				{
					if (Material == null)
						Material = new RenderMaterial(Device);
					if (!Material.IsBuilt)
						Material.Build(mesh.Material);
				}
				else if (Material != null)
				{
					Material.Dispose();
					Material = null;
				}
			}
		}

		/// <summary>
		/// Represents one unique buffer vertex. V, T and N index the data set's positions, texture
		/// coordinates and normals (-1 when the faces carry none), and a Next of -1 ends the chain
		/// for that position.
		/// </summary>
		private struct FaceVertex
		{
			public int V, T, N;
			public int Next; //0 or greater if there are vertexes with same Pos&DifTex but different normals.
		}

		/// <summary>
		/// Holds Size vertices in one interleaved float array, in the layout given by Format, with
		/// FloatsPerVertex floats each. Each vertex can also be reached through IVertexAccessor.
		/// </summary>
		private class VertexChunkBuffer : IVerticesAccessor
		{
			public readonly FaceList.Format Format;
			public readonly int FloatsPerVertex;
			public readonly int Size;
			public readonly float[] Buff;
			private readonly DataSet _data;
			private int _vertInBuffer;
			private int _pointer;
			public VertexChunkBuffer(int size, FaceList.Format format, DataSet data)
			{
				Size = size;
				Format = format;
				_data = data;
				int floats = format.GetFloatsPerVertex();
				FloatsPerVertex = floats;
				Buff = new float[floats * size];
				_vertInBuffer = 0;
			}

			public int Count { get { return _vertInBuffer; } }

			///<summary>Add all the vertexes in the given list that that has not been added yet</summary>
			///Returns the actual number of vertices added here
			public int Add(IList<FaceVertex> fv, int start, FaceList.Format format)
			{
				int originalCount = _vertInBuffer;
				int pointer = start;
				// Copies entries from fv, beginning at start, until the buffer holds Size vertices
				// or the list ends; the return value counts only this call's additions. Example:
				// Size 10, 4 already held and 8 entries left returns 6.
				while (_vertInBuffer < Size && pointer < fv.Count)
				{
					int v = fv[pointer].V;
					this[FaceList.Format.Vertex, _pointer] = _data.VertexPoints[v];
					// Normals and texture coordinates are copied only when both the requested
					// format and the data set have them. A negative normal index leaves that slot
					// unwritten, which is zero in a fresh buffer.
					if ((format & FaceList.Format.Normal) != 0 && _data.HasNormals)
					{
						int n = fv[pointer].N;
						if (n >= 0)
							this[FaceList.Format.Normal, _pointer] = _data.Normals[n];
					}
					if ((format & FaceList.Format.TexCoord) != 0 && _data.HasUVPoints)
					{
						int t1 = fv[pointer].T;
						this[FaceList.Format.TexCoord, _pointer] = new Vector3(_data.UVPoints[t1], 0);
					}
					_pointer++;
					pointer++;
					_vertInBuffer++;
				}
				return _vertInBuffer - originalCount;
			}

			public void Reset()
			{
				_vertInBuffer = _pointer = 0;
			}
			public Vector3 this[FaceList.Format subEntry, int index]
			{
				get
				{
					// The float position is the vertex index times the stride plus the sub-entry's
					// offset within one vertex. Texture coordinates take two floats, so their Z
					// reads as 0 and is never written.
					int p = (index * FloatsPerVertex) + Format.Offset(subEntry);
					return new Vector3(Buff[p], Buff[p + 1], (subEntry == FaceList.Format.TexCoord) ? 0 : Buff[p + 2]);
				}
				set
				{
					int p = (index * FloatsPerVertex) + Format.Offset(subEntry);

					Buff[p++] = value.X; Buff[p++] = value.Y;
					if (subEntry != FaceList.Format.TexCoord)
						Buff[p] = value.Z;
				}
			}

			/// <summary>
			/// Returns a struct view bound to this buffer and index; writes through it go straight
			/// into Buff.
			/// </summary>
			public IVertexAccessor this[int index]
			{
				get
				{
					return new VertexAccessor(this, index);
				}
			}

			private struct VertexAccessor : IVertexAccessor
			{
				VertexChunkBuffer _buffer;
				int _index;
				public VertexAccessor(VertexChunkBuffer buffer, int index)
				{
					_buffer = buffer;
					_index = index;
				}

				Vector3 IVertexAccessor.Position { get { return (_buffer[FaceList.Format.Vertex, _index]); } set { _buffer[FaceList.Format.Vertex, _index] = value; } }
				Vector3 IVertexAccessor.Normal { get { return (_buffer[FaceList.Format.Normal, _index]); } set { _buffer[FaceList.Format.Normal, _index] = value; } }
				Vector2 IVertexAccessor.TextureCoord { get { return (Vector2)(_buffer[FaceList.Format.TexCoord, _index]); } set { _buffer[FaceList.Format.TexCoord, _index] = (Vector3)value; } }
				Vector3 IVertexAccessor.Tangent { get { return (_buffer[FaceList.Format.Tangent, _index]); } set { _buffer[FaceList.Format.Tangent, _index] = value; } }
				Vector3 IVertexAccessor.BiTangent { get { return (_buffer[FaceList.Format.BiTangent, _index]); } set { _buffer[FaceList.Format.BiTangent, _index] = value; } }
			}
		}
		private static void BuildBuffers(FaceList faces, DataSet data, bool calcTangents, ref IRenderVertexBuffer renderVBuffer, ref IRenderIndexBuffer renderIBuffer)
		{
			if (renderVBuffer.IsBuilt)
				renderVBuffer.Dispose();
			if (renderIBuffer.IsBuilt)
				renderIBuffer.Dispose();

			// With no points or no faces the method returns right after disposing, leaving both
			// buffers unbuilt so the mesh is skipped when drawing.
			if (!data.HasPoints || faces.FaceCount <= 0)
				return;

			FaceList.Format f = faces.DataFormat;
			List<FaceVertex> fvList = new List<FaceVertex>(faces.FaceCount * 3);
			Dictionary<int, int> vFaceVertDict = new Dictionary<int, int>(); //key= index to Vertices; Value = index to FaceVertexList

			// Holds one entry per face corner, three per face, each pointing into fvList.
			int[] indexes = new int[faces.FaceCount * 3];
			int fIndex = 0;

			var facesHaveUVs = ((f & FaceList.Format.TexCoord) != 0);
			var facesHaveNormals = ((f & FaceList.Format.Normal) != 0);
			// Each face corner takes ComponentsPerVertex ints in faces.Values: the position index
			// first, then the texture index if the format has one, then the normal index.
			for (int i = 0; i < faces.Values.Length; i += faces.ComponentsPerVertex)
			{
				int v = faces.Values[i];
				int t1 = facesHaveUVs ? faces.Values[i + 1] : -1;
				int n = facesHaveNormals ? faces.Values[i + 1 + (facesHaveUVs ? 1 : 0)] : -1;

				int faceV = -1;
				// A corner reuses a vertex only when its position matches and every index the
				// faces carry also matches. The chain is walked, and prevFaceV ends on its last
				// entry when nothing matches. Example: corners (v5,t2), (v5,t2), (v5,t7) create
				// entry 0 with dict[5]=0, reuse it, then append entry 1 linked from entry 0,
				// giving indexes 0, 0, 1.
				if (vFaceVertDict.TryGetValue(v, out faceV))
				{
					int prevFaceV = faceV;//just for keeping track of the last one in the cycle.
					do
					{
						FaceVertex temp = fvList[faceV];
						if ((!facesHaveNormals || n == temp.N) && (!facesHaveUVs || t1 == temp.T))
							break;
						prevFaceV = faceV;
						faceV = temp.Next;
					} while (faceV >= 0);

					if (faceV < 0)
					{
						FaceVertex newOne = new FaceVertex { V = v, T = t1, N = n, Next = -1 };
						faceV = fvList.Count;
						fvList.Add(newOne);

						// FaceVertex is a struct, so the list element is copied, changed and
						// written back; changing only the copy would leave the new entry unlinked.
						FaceVertex temp = fvList[prevFaceV];
						temp.Next = faceV;
						fvList[prevFaceV] = temp;
					}
				}
				else
				{
					FaceVertex newOne = new FaceVertex { V = v, T = t1, N = n, Next = -1 };
					faceV = fvList.Count;
					fvList.Add(newOne);
					vFaceVertDict.Add(v, faceV);
				}
				indexes[fIndex] = faceV;
				fIndex++;
			}
			// Tangents need positions and texture coordinates, and are dropped if either is
			// missing. Otherwise the format is widened with normal, tangent and bitangent slots so
			// the buffer has room for them, and normals are computed too when the faces carry
			// none.
			Boolean calcNormals = false;
			if (calcTangents)
			{
				if ((f & (FaceList.Format.Vertex | FaceList.Format.TexCoord)) == (FaceList.Format.Vertex | FaceList.Format.TexCoord))
				{
					calcNormals = ((f & FaceList.Format.Normal) != FaceList.Format.Normal);
					f |= FaceList.Format.Normal | FaceList.Format.Tangent | FaceList.Format.BiTangent;
				}
				else
					calcTangents = false;
			}
			// The buffer is sized for every unique vertex, so one Add call copies them all before
			// tangents are filled in place.
			var vertexBuffer = new VertexChunkBuffer(fvList.Count, f, data);
			vertexBuffer.Add(fvList, 0, f);

			if (calcNormals || calcTangents)
				TangentGenerator.CalculateNormalsAndTangents(vertexBuffer, indexes, calcNormals, calcTangents);
			renderVBuffer.Build(f, vertexBuffer.Buff, vertexBuffer.Count);
			renderIBuffer.Build(indexes);
		}

		/// <summary>
		/// The buffers are handed back through Device.Resources rather than disposed directly. The
		/// fields are nulled so the next BuildRenderObjects fetches them again.
		/// </summary>
		public override void DestroyRenderObjects()
		{
			if (FaceBuff != null)
			{
				Device.Resources.ReleaseResourceObject(FaceBuff);
				FaceBuff = null;
			}
			if (VertexBuff != null)
			{
				Device.Resources.ReleaseResourceObject(VertexBuff);
				VertexBuff = null;
			}
			if (Material != null)
			{
				Material.Dispose();
				Material = null;
			}
		}

		/// <summary>
		/// Each face corner is projected to the screen, and the one nearest the hit window position
		/// in squared pixels wins if it beats the distance already in hit and passes the depth
		/// test. Example: a hit at (100,100) and a vertex at (103,104) gives 9 + 16 = 25.
		/// </summary>
		public bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
		{
			if (Mesh.Hidden || !Mesh.HasContent)
				return false;

			int vertexIndex = -1;
			var prevHit = hit.ViewSquaredDistance;

			// A position shared by several faces is projected once for each corner that uses it.
			for (int i = 0; i < Mesh.Faces.Values.Length; i += Mesh.Faces.ComponentsPerVertex)
			{
				var v = Mesh.Faces.Values[i];
				Vector3 onScreenVertex;
				parms.ViewPort.Project(ref Mesh.DataSet.VertexPoints[v], ref matLocalToScreen, out onScreenVertex);

				var newX = onScreenVertex.X - parms.HitWndPos.X;
				var newY = onScreenVertex.Y - parms.HitWndPos.Y;
				var newDist = (newX * newX) + (newY * newY);
				if (newDist < prevHit)
				{
					if (parms.DepthTest(onScreenVertex.X, onScreenVertex.Y, onScreenVertex.Z))
					{
						prevHit = newDist;
						vertexIndex = v;
					}
				}
			}
			// On success the hit records this mesh, no parent, the data-set vertex index, its
			// local position and the squared distance. On failure hit is left unchanged.
			if (vertexIndex >= 0)
			{
				hit.Initialize(this, null, vertexIndex, Mesh.DataSet.VertexPoints[vertexIndex], prevHit);
				return true;
			}
			return false;
		}

		public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
		{
			if (Mesh.Hidden || !VertexBuff.IsBuilt || !FaceBuff.IsBuilt)
				return;

			if (VerticesPerFace != 3)
				throw new NotSupportedException(string.Format(Localizable.StrRenderingOfFacesWith_0_VerticesNotSupportedYet, VerticesPerFace));

			VertexBuff.SetCurrent(0);
			FaceBuff.SetCurrent();
			// In object mode every triangle is drawn in the single color the device gives this
			// render target, passed as global ambient.
			if (parms.Mode == HitMode.Object)
			{ //note that the triangles are all drawn in the same object color.
				device.RestoreStatesExcept(DeviceState.GlobalAmbient | DeviceState.WorldTransform);
				device.WorldTransform = matLocalToWorld;
				device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
				device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList, 0, FaceBuff.MinVertexIndex, FaceBuff.RangeLength, 0, FaceCount);
			}
			else
			{
				// Otherwise the triangles are drawn with lighting. Unless the device is already in
				// point fill, all VertexCount vertices are then drawn again as points.
				device.RestoreStatesExcept((device.Fill == RenderDevice.FillMode.Point 
					? 0 
					: DeviceState.LightingEnable) | DeviceState.WorldTransform | DeviceState.SmoothShading);
				device.WorldTransform = matLocalToWorld;
				device.SmoothShading = Mesh.SmoothShading;
				device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList, 0, FaceBuff.MinVertexIndex, FaceBuff.RangeLength, 0, FaceCount);
				if (device.Fill != RenderDevice.FillMode.Point)
				{
					device.Fill = RenderDevice.FillMode.Point;
					device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 0, VertexBuff.VertexCount);
				}
			}


		}

		/// <summary>
		/// Grows the 3D extents in hit by the local position of each face corner whose projection
		/// falls inside hitArea. Hidden meshes and meshes with children are skipped.
		/// </summary>
		public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
		{
			if (Mesh.Hidden || Mesh.HasChildren)
				return;

			for (int i = 0; i < Mesh.Faces.Values.Length; i += Mesh.Faces.ComponentsPerVertex)
			{
				var v = Mesh.Faces.Values[i];
				Vector3 onScreenVertex;
				viewPort.Project(ref Mesh.DataSet.VertexPoints[v], ref matLocalToScreen, out onScreenVertex);
				
				if (hitArea.IsHit(onScreenVertex.X, onScreenVertex.Y))
					hit.Update(Mesh.DataSet.VertexPoints[v]);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
