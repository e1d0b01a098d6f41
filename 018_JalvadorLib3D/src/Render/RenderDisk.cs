/*
 * Draws a flat segmented disk from a Model.Disk. Ring vertices and a cap index strip for each
 * segment count are built once, cached in static dictionaries, and shared by every disk with that
 * count. BuildRenderObjects loads them into buffers keyed by segment count, and it must run before
 * Render. UpdateData rebuilds the placing matrix (uniform scale, rotation from +Z to the
 * orientation, move to the centre) only when the model's WriteID changes, and Render skips the
 * draw while the orientation is a zero vector.
 */
using System;
using System.Collections.Generic;

using SdxMatrix = SharpDX.Matrix;
using SdxVec3 = SharpDX.Vector3;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Concrete implementation of an IRenderTarget that represents a simple segmented disk.
    /// </summary>
    public class RenderDisk : RenderTarget
    {
        Model.Disk _dataSource;
        int _segments;
        string _vertexBufferKey;
        string _indexBufferKey;
        PosAndNormal[] _vertexData;
        int[] _indexData;
        IRenderVertexBuffer _vertices;
        IRenderIndexBuffer _indices;
        SdxMatrix _matDirection;
        int _dataModifiedID = -1;
        bool _dataValid;
        /// <summary>
        /// Static caches keyed by segment count; the same array is handed to every disk with that
        /// count, so changing one array's contents changes all of them.
        /// </summary>
        static Dictionary<int, PosAndNormal[]> s_vertices = new Dictionary<int, PosAndNormal[]>();
        static Dictionary<int, int[]> s_indicesCap = new Dictionary<int, int[]>();

        public static PosAndNormal[] GetRingVertices(int segments)
        {
            PosAndNormal[] vertices = null;
            if (s_vertices.TryGetValue(segments, out vertices))
            {
                return vertices;
            }

            SdxMatrix zeroDirection = SdxMatrix.Zero;
            zeroDirection.TranslationVector = SdxVec3.UnitZ;

            // One vertex more than the segment count; unlike GetCapIndices, this method does not
            // check the count.
            vertices = new PosAndNormal[segments + 1];
            BufferDataGenerator.WriteRingVertices<PosAndNormal>(segments, vertices, 0, FaceList.Format.Normal | FaceList.Format.Vertex, SdxMatrix.Identity, zeroDirection);
            s_vertices[segments] = vertices;
            return vertices;
        }

        public static int[] GetCapIndices(int segments)
        {
            // A strip needs at least three indices to make a triangle, so two or fewer segments
            // are rejected.
            if (segments <= 2)
            {
                throw new ArgumentException(Properties.Localizable.StrDiskSegmentsMustBeGreaterThan2);
            }

            int[] indices = null;
            if (s_indicesCap.TryGetValue(segments, out indices))
            {
                return indices;
            }

            // One index per segment, read as a strip, gives segments − 2 triangles, which is the
            // count Render draws: 6 segments give 6 indices and 4 triangles.
            indices = new int[segments];
            BufferDataGenerator.WriteCapIndexStrip(segments, 0, indices, 0);
            s_indicesCap[segments] = indices;
            return indices;
        }

        public RenderDisk(Model.Disk disk, I3DEngine engine) : base(engine)
        {
            if (disk == null)
            {
                throw new ArgumentNullException("disk");
            }
            _dataSource = disk;
            int segments = disk.Segments;
            if (segments <= 2)
            {
                throw new ApplicationException(Properties.Localizable.StrDiskSegmentsMustBeAtLeast3);
            }

            // Keys include the segment count, so 12 segments give "vb disk12" and "ib cap12", and
            // disks with equal counts share buffers.
            _vertexBufferKey = string.Format("vb disk{0}", segments);
            _indexBufferKey = string.Format("ib cap{0}", segments);
            _vertexData = GetRingVertices(segments);
            _indexData = GetCapIndices(segments);
            _segments = segments;
        }

        public override ISpatialObject DataOrigin
        {
            get { return _dataSource; }
        }

        void UpdateData()
        {
            if (_dataSource.WriteID != _dataModifiedID)
            {
                SdxVec3 orientation = _dataSource.Orientation;

                // A zero-length orientation gives no direction to rotate toward, so the identity
                // is used and the draw is turned off.
                if (SharpDX.MathUtil.IsZero(orientation.Length()))
                {
                    _matDirection = SdxMatrix.Identity;
                    _dataValid = false;
                }
                else
                {
                    orientation.Normalize();
                    SdxVec3 baseAxis = SdxVec3.Cross(SdxVec3.UnitZ, orientation); //the axis to rotate around to change from Z to orientation
                    if (!SharpDX.MathUtil.IsZero(baseAxis.Length()))
                    {
                        _matDirection = Model.Joint.CalcLocalToWorld(SdxVec3.Zero, orientation, baseAxis);
                    }
                    else if (orientation.Z >= 0)
                    {
                        _matDirection = SdxMatrix.Identity; //no rotation required
                    }
                    else
                    {
                        //rotate 180 degrees around the X axis
                        _matDirection = SdxMatrix.Identity;
                        _matDirection.M22 = _matDirection.M33 = -1;
                    }
                }
                _dataModifiedID = _dataSource.WriteID;

                // The scale is uniform, so Z is scaled by the diameter as well.
                SdxMatrix mScale = SdxMatrix.Scaling(_dataSource.Diameter);
                _matDirection = mScale * _matDirection;
                _matDirection.M41 += _dataSource.Center.X;
                _matDirection.M42 += _dataSource.Center.Y;
                _matDirection.M43 += _dataSource.Center.Z;

                // Normalised in the else branch and left as zero in the other, the orientation has
                // length zero only in the zero-orientation case, so this matches the branch taken
                // above.
                _dataValid = !SharpDX.MathUtil.IsZero(orientation.Length());
            }
        }

        public override DeviceState Render(IFrameParameters fp, ref SdxMatrix matLocalToWorld, DeviceState inheritedStates)
        {
            UpdateData();

            if (_dataValid)
            {
                _vertices.SetCurrent(0);
                _indices.SetCurrent();

                RenderDevice d = fp.Device;
                d.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);

                d.WorldTransform = _matDirection * matLocalToWorld;
                // Draws segments − 2 triangles from index 0, over the vertex range that the index
                // buffer reports.
                d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, _indices.MinVertexIndex, _indices.RangeLength, 0, _segments - 2);
            }

            return inheritedStates;
        }

        public override void BuildRenderObjects()
        {
            if (_vertices == null)
            {
                _vertices = Device.GetOrCreateVertexBuffer(_vertexBufferKey);
            }

            if (_indices == null)
            {
                _indices = Device.GetOrCreateIndexBuffer(_indexBufferKey);
            }

            // Another disk with the same segment count may have filled these shared buffers
            // already; the IsBuilt checks keep them from being filled twice.
            if (_vertices.IsBuilt == false)
            {
                _vertices.Build(_vertexData, true);
            }

            if (_indices.IsBuilt == false)
            {
                _indices.Build(_indexData);
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vertices != null)
            {
                Device.Resources.ReleaseResourceObject(_vertices);
                _vertices = null;
            }

            if (_indices != null)
            {
                Device.Resources.ReleaseResourceObject(_indices);
                _indices = null;
            }
        }
    }
}
