/*
 * Turns a Mesh's face list and data set into device vertex and index buffers, draws them as
 * triangles or points, and answers vertex-level hit tests. BuildRenderObjects fetches both buffers
 * by generated keys, rebuilds them through BuildBuffers when either is unbuilt, and then creates
 * or drops the RenderMaterial to match the mesh. BuildBuffers packs vertices into a
 * VertexChunkBuffer, an interleaved float array. It either uses the face indices as they are or
 * merges repeated vertex/texture/normal index combinations into shared vertices, and can let
 * TangentGenerator fill in normals and tangents. Render and RenderForHitTest draw nothing until
 * both buffers are built, and they throw for faces that don't have three vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;
using D3D = SharpDX.Direct3D11;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// 3D renderer for Mesh.
    /// </summary>
    public class RenderMesh : RenderTarget, IHitTest
    {
        public RenderMesh(Mesh mesh, I3DEngine engine)
            : base(engine)
        {
            Mesh = mesh;
            _faceCount = mesh.Faces.FaceCount;
            _verticesPerFace = mesh.Faces.VerticesPerFace;
            Name = mesh.Name;
        }

        private IRenderVertexBuffer _vertexBuff;
        public IRenderIndexBuffer _faceBuff;
        /// <summary>
        /// Captured at construction; draw calls use these values even if the mesh's face list
        /// changes later.
        /// </summary>
        private readonly int _faceCount;
        private readonly int _verticesPerFace;
        public readonly string Name;

        public IRenderVertexBuffer VertexBuff { get { return _vertexBuff; } }
        public IRenderIndexBuffer FaceBuff { get { return _faceBuff; } }
        public int FaceCount { get { return _faceCount; } }
        public int VerticesPerFace { get { return _verticesPerFace; } }

        private RenderMaterial _material;
        public readonly Mesh Mesh;

        public RenderMaterial Material { get { return _material; } }

        public override ISpatialObject DataOrigin { get { return Mesh; } }

        /// <summary>
        /// One distinct combination of vertex, texture and normal index from the face list; Next
        /// links to another entry with the same V, and -1 ends the chain.
        /// </summary>
        private struct FaceVertex { public int V, T, N, Next; }

        /// <summary>
        /// Push points to vertex buffer before rendering
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            if (_vertexBuff.IsBuilt && _faceBuff.IsBuilt)
            {
                RenderDevice device = fp.Device;
                // Face culling, and vertex colour except in point fill, join the states kept out
                // of the restore below, along with the material's and the override's states.
                DeviceState states = inheritedStates | DeviceState.FaceCull
                    | (device.Fill == RenderDevice.FillMode.Point ? 0: DeviceState.VertexColor);

                if (_material != null) states |= _material.Validity;
                RenderParamsOverride po = fp.ParamOverride != null ? fp.ParamOverride(this) : null;
                if (po != null) states |= po.Validity;

                // Every device state not in states is restored before this mesh sets its own.
                device.RestoreStatesExcept(states);

                // An override takes precedence and is handed the mesh material, which may be null.
                if (po != null)
                    po.Apply(device, _material);
                else if (_material != null)
                    _material.Set();

                _vertexBuff.SetCurrent();
                _faceBuff.SetCurrent();

                if (_verticesPerFace == 3)
                {
                    device.WorldTransform = matLocalToWorld;
                    if (device.Fill == RenderDevice.FillMode.Point)
                    {
                        // Point fill draws the referenced vertex range as points without using the
                        // index buffer.
                        device.DrawPrimitives(RenderDevice.PrimitiveType.PointList,
                            _faceBuff.MinVertexIndex, _faceBuff.RangeLength);
                    }
                    else
                    {
                        device.SmoothShading = Mesh.SmoothShading;
                        device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList,
                            _faceBuff.MinVertexIndex, _faceBuff.RangeLength,
                            0, _faceCount);
                    }
                }
                else throw new NotSupportedException(
                    string.Format(Localizable.StrRenderingOfFacesWith_0_VerticesNotSupportedYet, _verticesPerFace));
            }
            // The mesh's own states are not passed on; callers get the inherited set back as it
            // came in.
            return inheritedStates;
        }

        public override void BuildRenderObjects()
        {
            DataSet data = Mesh.DataSet;
            Mesh mesh = Mesh;

            if (_vertexBuff == null)
            {
                // The key is generated from the mesh name with a "vb " prefix and from the mesh
                // itself; the "ib " prefix below keeps the index buffer key distinct.
                string key = SpatialObject.GenerateKeyName("vb " + mesh.Name + ",", mesh);
                _vertexBuff = Device.GetOrCreateVertexBuffer(key);
            }
            if (_faceBuff == null)
            {
                string key = SpatialObject.GenerateKeyName("ib " + mesh.Name + ",", mesh);
                _faceBuff = Device.GetOrCreateIndexBuffer(key);
            }

            // While both buffers are built nothing is rebuilt, and the material step below is
            // skipped as well, so a changed mesh material is only picked up on a pass that also
            // rebuilds the buffers.
            if (_vertexBuff.IsBuilt && _faceBuff.IsBuilt) return;

            // An unbuilt buffer on either side forces both to be rebuilt together, because the
            // index data refers to slots in this particular vertex layout.
            _vertexBuff.Dispose();
            _faceBuff.Dispose();

            // Tangents are wanted only for a bump texture map, and only computed when the data set
            // lacks tangents or bitangents.
            bool computeTangents = mesh.Material != null &&
                !string.IsNullOrWhiteSpace(mesh.Material.BumpTextureMap) &&
                (!data.HasTangents || !data.HasBiTangents);
            BuildBuffers(mesh.Faces, data, computeTangents, ref _vertexBuff, ref _faceBuff);

            if (mesh.Material != null)
            {
                if (_material == null) _material = new RenderMaterial(this.Device);
                if (!_material.IsBuilt) _material.Build(mesh.Material);
            }
            else if (_material != null)
            {
                // A mesh that no longer has a material releases the RenderMaterial it had before.
                _material.Dispose();
                _material = null;
            }
        }

        /// <summary>
        /// Fill vertex buffer with data from mesh.
        /// Vertex buffer cannot be used directly, it has to be filled with data in format depending on face description and 
        /// enhanced by transform matrices and data manually.
        /// </summary>
        private class VertexChunkBuffer : IVerticesAccessor
        {
            public readonly FaceList.Format Format;
            /// <summary>
            /// Stride of one vertex in floats, taken from Format; Buff holds Size such strides.
            /// </summary>
            public readonly int FloatsPerVertex;
            public readonly int Size;
            public readonly float[] Buff;
            DataSet _data;
            /// <summary>
            /// _vertInBuffer is the number of filled vertices reported by Count, and _pointer is
            /// the next slot Add writes; they advance together.
            /// </summary>
            int _vertInBuffer;
            int _pointer;

            public int Count { get { return _vertInBuffer; } }

            public VertexChunkBuffer(int size, FaceList.Format format, DataSet data, bool init)
            {
                Size = size;
                Format = format;
                _data = data;
                int floatsPerVertex = format.GetFloatsPerVertex();
                FloatsPerVertex = floatsPerVertex;
                Buff = new float[floatsPerVertex * size];
                _vertInBuffer = 0;

                if (init)
                {
                    // Copies the data set one-to-one, so buffer vertex i is data-set vertex i. An
                    // optional attribute is copied only when both the format and the data set have
                    // it, otherwise its floats stay zero. Any optional array that is present must
                    // be at least as long as VertexPoints.
                    for (int i = 0; i < size; ++i)
                    {
                        this[FaceList.Format.Vertex, i] = _data.VertexPoints[i];
                        if (format.HasFlag(FaceList.Format.Normal) && _data.HasNormals)
                            this[FaceList.Format.Normal, i] = _data.Normals[i];
                        if (format.HasFlag(FaceList.Format.TexCoord) && _data.HasUVPoints)
                            this[FaceList.Format.TexCoord, i] = new Vector3(_data.UVPoints[i], 0f);
                        if ((format & FaceList.Format.Tangent) != 0 && _data.HasTangents)
                            this[FaceList.Format.Tangent, i] = _data.Tangents[i];
                        if ((format & FaceList.Format.BiTangent) != 0 && _data.HasBiTangents)
                            this[FaceList.Format.BiTangent, i] = _data.BiTangents[i];
                    }


                    _vertInBuffer = _pointer = size;
                }
            }

            /// <summary>
            /// Copies entries from start until the list ends or the buffer is full, resolving V, N
            /// and T through the data set, and returns the number copied. E.g. capacity 10 with 4
            /// filled and 8 entries available copies 6. The format argument, not Format, decides
            /// whether normals and texture coordinates are read, and tangents are never copied
            /// here.
            /// </summary>
            public int Add(IList<FaceVertex> fv, int start, FaceList.Format format)
            {
                int offset = _vertInBuffer;
                int i = start;
                while (_vertInBuffer < Size && i < fv.Count)
                {
                    int vertex = fv[i].V;

                    this[FaceList.Format.Vertex, _pointer] = _data.VertexPoints[vertex];
                    if ((format & FaceList.Format.Normal) != 0 && _data.HasNormals)
                    {
                        int normal = fv[i].N;
                        this[FaceList.Format.Normal, _pointer] = _data.Normals[normal];
                    }
                    if ((format & FaceList.Format.TexCoord) != 0 && _data.HasUVPoints)
                    {
                        int tex = fv[i].T;
                        this[FaceList.Format.TexCoord, _pointer] =
                            new Vector3(_data.UVPoints[tex], 0f);
                    }

                    _pointer++;
                    ++i;
                    _vertInBuffer++;
                }

                return _vertInBuffer - offset;
            }

            /// <summary>
            /// Discard all data
            /// </summary>
            public void Reset()
            {
                _vertInBuffer = _pointer = 0;
            }

            /// <summary>
            /// The float position is index times FloatsPerVertex plus the sub-entry's offset, e.g.
            /// a stride of 8 and offset 3 put vertex 2's entry at float 19. Texture coordinates
            /// take two floats: Z is ignored on write and reads back as 0.
            /// </summary>
            public Vector3 this[FaceList.Format subEntry, int index]
            {
                get
                {
                    int p = index * FloatsPerVertex + Format.FloatDataOffset(subEntry);
                    return new Vector3(Buff[p], Buff[p + 1], subEntry == FaceList.Format.TexCoord ? 0f : Buff[p + 2]);
                }
                set
                {
                    int p = index * FloatsPerVertex + Format.FloatDataOffset(subEntry);
                    Buff[p++] = value.X;
                    Buff[p++] = value.Y;
                    if (subEntry != FaceList.Format.TexCoord) Buff[p] = value.Z;
                }
            }

            /// <summary>
            /// Returns a small view of one vertex; writes through it go straight into Buff, which
            /// lets TangentGenerator work on the packed data.
            /// </summary>
            public IVertexAccessor this[int index] { get { return new VertexAccessor(this, index); } }

            private struct VertexAccessor : IVertexAccessor
            {
                private VertexChunkBuffer _buffer;
                private int _index;

                public VertexAccessor(VertexChunkBuffer buffer, int index)
                {
                    _buffer = buffer;
                    _index = index;
                }

                Vector3 IVertexAccessor.Position { get { return _buffer[FaceList.Format.Vertex, _index]; } 
                    set { _buffer[FaceList.Format.Vertex, _index] = value; } }
                Vector3 IVertexAccessor.Normal { get { return _buffer[FaceList.Format.Normal, _index]; } 
                    set { _buffer[FaceList.Format.Normal, _index] = value; } }
                Vector2 IVertexAccessor.TextureCoord
                {
                    // The conversions carry only X and Y across, matching the two-float storage of
                    // texture coordinates.
                    get { return (Vector2)_buffer[FaceList.Format.TexCoord, _index]; }
                    set { _buffer[FaceList.Format.TexCoord, _index] = (Vector3)value; }
                }

                Vector3 IVertexAccessor.Tangent { get { return _buffer[FaceList.Format.Tangent, _index]; }
                    set { _buffer[FaceList.Format.Tangent, _index] = value; } }
                Vector3 IVertexAccessor.BiTangent { get { return _buffer[FaceList.Format.BiTangent, _index]; }
                    set { _buffer[FaceList.Format.BiTangent, _index] = value; } }
            }
        }

        private static void BuildBuffers(FaceList faces, DataSet data, bool calcTangents, 
            ref IRenderVertexBuffer renderVBuffer, ref IRenderIndexBuffer renderIBuffer)
        {
            // Built buffers are released first. With no points or no faces the method returns and
            // leaves both unbuilt, so Render then draws nothing.
            if (renderVBuffer.IsBuilt) renderVBuffer.Dispose();
            if (renderIBuffer.IsBuilt) renderIBuffer.Dispose();
            if (!data.HasPoints || faces.FaceCount <= 0) return;

            // Face data structure to be stored in vertex buffer
            FaceList.Format format = faces.DataFormat;

            bool calcNormals = false;

            // Tangents need both positions and texture coordinates, since HasFlag with combined
            // flags requires every flag. The layout then gains normal, tangent and bitangent
            // slots, and normals are computed only if the face list had none. Without both flags
            // tangent generation is dropped.
            if (calcTangents)
            {
                if (format.HasFlag(FaceList.Format.Vertex | FaceList.Format.TexCoord))
                {
                    calcNormals = !format.HasFlag(FaceList.Format.Normal);
                    format |= FaceList.Format.Normal | FaceList.Format.Tangent | FaceList.Format.BiTangent;
                }
                else calcTangents = false;
            }

            int[] indexData;
            VertexChunkBuffer renderVList;

            bool    allIndicesAreSame = format.HasFlag(FaceList.Format.AllIndicesAreSame);
            // Face values already index the data set, so they serve directly as index data and the
            // whole data set is copied in order.
            if (allIndicesAreSame)
            {
                indexData = faces.Values;
                renderVList = new VertexChunkBuffer(data.VertexPoints.Length, format, data, true);
            }
            else
            {
                // Dictionary of vertices in FaceList in the form vertx index -> { tex index U, V, normal index}
                // There can be multiple vertices in list for a single vertex index
                List<FaceVertex> vertices = new List<FaceVertex>(faces.FaceCount * 3);
                // dict maps a data-set vertex index to the first slot that uses it; other slots
                // with the same vertex but different texture or normal indices are chained from
                // there through Next.
                Dictionary<int, int> dict = new Dictionary<int, int>();

                // Sized for three indices per face, matching the triangle-only drawing.
                indexData = new int[faces.FaceCount * 3];
                int iIndexData = 0;
                bool takeTex = (format & FaceList.Format.TexCoord) != 0;
                bool takeNormals = (faces.DataFormat & FaceList.Format.Normal) != 0;

                // Each face vertex spans ComponentsPerVertex values: the vertex index first, then
                // the texture index if present, then the normal index if present.
                for (int i = 0; i < faces.Values.Length; i += faces.ComponentsPerVertex)
                {
                    int vi = faces.Values[i];
                    int ti = takeTex ? faces.Values[i + 1] : -1;
                    // The normal index follows the texture index when both exist, e.g. components
                    // (5,2,9) give vi 5, ti 2, ni 9, while (5,9) without textures gives ni 9.
                    int ni = takeNormals ? faces.Values[i + 1 + (takeTex ? 1 : 0)] : -1;
                    int vfi;
                    bool exists = dict.TryGetValue(vi, out vfi);
                    if (exists)
                    {
                        if (!allIndicesAreSame)
                        {
                            int prev = vfi;
                            // Walks the chain looking for matching texture and normal indices; on
                            // a miss, prev ends on the chain's last slot.
                            while (vfi >= 0)
                            {
                                FaceVertex vf = vertices[vfi];
                                if ((!takeNormals || ni == vf.N) && (!takeTex || ti == vf.T)) break;
                                prev = vfi;
                                vfi = vf.Next;
                            }
                            if (vfi < 0)
                            {
                                // An unmatched combination becomes a new slot linked after the
                                // chain's end. FaceVertex is a struct, so the previous entry is
                                // copied, changed and written back. E.g. vertex 5 with texture 2
                                // and then texture 7 yields slots (5,2) and (5,7) linked by Next,
                                // and a later (5,7) reuses the second slot.
                                vfi = vertices.Count;
                                FaceVertex vf = new FaceVertex() { V = vi, T = ti, N = ni, Next = -1 };
                                vertices.Add(vf);
                                var fvp = vertices[prev];
                                fvp.Next = vfi;
                                vertices[prev] = fvp;
                            }
                        }
                    }
                    if (!exists)
                    {
                        FaceVertex vf = new FaceVertex() { V = vi, T = ti, N = ni, Next = -1 };

                        vfi = vertices.Count;
                        vertices.Add(vf);
                        dict[vi] = vfi;
                    }
                    // Each face vertex is indexed by its slot, which is also its position in the
                    // vertex buffer filled below.
                    indexData[iIndexData] = vfi;
                    ++iIndexData;
                }

                renderVList = new VertexChunkBuffer(vertices.Count, format, data, false);
                // Passing faces.DataFormat rather than the extended format copies only the
                // attributes the face list indexes; generated normals and tangents are written
                // afterwards.
                renderVList.Add(vertices, 0, faces.DataFormat);
            }

            if (calcNormals | calcTangents)
            {
                // Normals and tangents are computed over the packed vertices through the final
                // index data, so they match what the index buffer draws.
                TangentGenerator.CalculateNormalsAndTangents(
                    renderVList, indexData, calcNormals, calcTangents);
            }

            // The vertex count is taken from Count, the filled vertices, not from the array
            // length.
            renderVBuffer.Build(format, renderVList.Buff, renderVList.Count, true);
            renderIBuffer.Build(indexData);
        }

        public override void DestroyRenderObjects()
        {
            if (_faceBuff != null)
            {
                // Buffers are returned to the device's resource store rather than disposed here,
                // and nulled so BuildRenderObjects fetches them by key again.
                Device.Resources.ReleaseResourceObject(_faceBuff);
                _faceBuff = null;
            }
            if (_vertexBuff != null)
            {
                Device.Resources.ReleaseResourceObject(_vertexBuff);
                _vertexBuff = null;
            }
            if (_material != null)
            {
                _material.Dispose();
                _material = null;
            }
        }

        /// <summary>
        /// Standard hit test, called always when layer is in select mode.
        /// </summary>
        public bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            // Only vertex positions are tested, not face areas. Each face-vertex entry is
            // projected, and the nearest one inside hit.ViewSquaredDistance that passes the depth
            // test wins. The mesh therefore replaces an earlier hit only when it is closer, and a
            // shared vertex is projected once for each face that uses it.
            if (Mesh.Hidden || !Mesh.HasContent) return false;

            int vertex = -1;
            float viewDist = hit.ViewSquaredDistance;
            for (int i = 0; i < Mesh.Faces.Values.Length; i += Mesh.Faces.ComponentsPerVertex)
            {
                int pref = Mesh.Faces.Values[i];

                Vector3 pv;
                parms.ViewPort.Project(ref Mesh.DataSet.VertexPoints[pref],
                    ref matLocalToScreen, out pv);
                float dx = pv.X - parms.HitWndPos.X;
                float dy = pv.Y - parms.HitWndPos.Y;
                // Squared pixel distance, e.g. a projection 3 px right of and 4 px below the
                // cursor gives 25.
                float dv = dx * dx + dy * dy;
                if (dv < viewDist && parms.DepthTest(pv.X, pv.Y, pv.Z))
                {
                    viewDist = dv;
                    vertex = pref;
                }
            }

            if (vertex >= 0)
            {
                // Reports the data-set vertex index and its local, unprojected position together
                // with the winning squared distance.
                hit.Initialize(this, null, vertex, Mesh.DataSet.VertexPoints[vertex], viewDist);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Complex hit test, called in vertex select/edit mode.
        /// </summary>
        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
        {
            if (Mesh.Hidden || !_vertexBuff.IsBuilt || !_faceBuff.IsBuilt) return;

            if (_verticesPerFace != 3) throw new NotSupportedException(
                string.Format(Localizable.StrRenderingOfFacesWith_0_VerticesNotSupportedYet, _verticesPerFace));

            _vertexBuff.SetCurrent();
            _faceBuff.SetCurrent();

            // Object mode draws the whole mesh in a flat ambient colour that the device derives
            // for this render target, keeping only that colour and the world transform from the
            // restore.
            if (parms.Mode == HitMode.Object)
            {
                device.RestoreStatesExcept(DeviceState.GlobalAmbient | DeviceState.WorldTransform);

                device.WorldTransform = matLocalToWorld;
                device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
                device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList,
                            _faceBuff.MinVertexIndex, _faceBuff.RangeLength,
                            0, _faceCount);
            }
            else
            {
                // Other modes draw the shaded mesh, keeping face culling, vertex colour and,
                // outside point fill, the material as they are.
                device.RestoreStatesExcept(DeviceState.FaceCull |
                    (device.Fill != RenderDevice.FillMode.Point ? DeviceState.Material : 0) | DeviceState.VertexColor);

                device.WorldTransform = matLocalToWorld;
                device.SmoothShading = Mesh.SmoothShading;
                device.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList,
                            _faceBuff.MinVertexIndex, _faceBuff.RangeLength,
                            0, _faceCount);

                if (device.Fill != RenderDevice.FillMode.Point)
                {
                    // Vertices are then drawn as points over the whole vertex buffer, and the
                    // device is left in point fill mode.
                    device.Fill = RenderDevice.FillMode.Point;
                    device.DrawPrimitives(RenderDevice.PrimitiveType.PointList, 0, _vertexBuff.VertexCount);
                }
            }
        }

        public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
        {
            // Meshes with children are skipped. Otherwise hit grows to cover every vertex whose
            // projection falls in hitArea, using local, unprojected positions.
            if (Mesh.Hidden || Mesh.HasChildren) return;

            for (int i = 0; i < Mesh.Faces.Values.Length; i += Mesh.Faces.ComponentsPerVertex)
            {
                int vi = Mesh.Faces.Values[i];
                Vector3 pv;
                viewPort.Project(ref Mesh.DataSet.VertexPoints[vi],
                    ref matLocalToScreen, out pv);
                if (hitArea.IsHit(pv.X, pv.Y))
                    hit.Update(Mesh.DataSet.VertexPoints[vi]);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
