/*
 * Draws a flat disk model as an indexed triangle strip over a ring of vertices, placed at the
 * model's centre, turned to its orientation and scaled by its diameter. Ring vertices and cap
 * indices are generated once per segment count into static caches. They are uploaded into device
 * buffers whose keys carry that count. UpdateData rebuilds the placement matrix only when the
 * model's WriteID changes. It marks the disk invalid while the orientation has zero length, and
 * Render then draws nothing. BuildRenderObjects must run before Render.
 */
using System;
using System.Collections.Generic;
using Jalvador.Lib3D.IOLib;
using Jalvador.Lib3D.Model;
using SharpDX;
using Data = Jalvador.Lib3D.Model.Disk;
using RenderObject = Jalvador.Lib3D.Render.RenderDisk;
using RenderResourceParams = Jalvador.Lib3D.Render.ResourceOp<Jalvador.Lib3D.Render.RenderDevice>;

namespace Jalvador.Lib3D.Render
{
    public class RenderDisk : RenderTarget
    {

        #region Private Fields

        private Data         _dataSource;

        private int          _segments;
        private string       _vertexBufferKey;
        private string       _indexBufferKey;

        private PosAndNormal[] _vertexData;
        private int[]          _indexData;

        private IRenderVertexBuffer _vertices;
        private IRenderIndexBuffer  _indices;

        private Matrix       _matDirection;
        private int          _dataModifiedID = -1;
        private bool         _dataValid;
        #endregion
        /// <summary>
        /// Both caches are keyed by segment count. An entry is filled on the first request, and the
        /// same array is returned for later requests.
        /// </summary>
        static Dictionary<int, PosAndNormal[]> s_vertices = new Dictionary<int, PosAndNormal[]>();
        static Dictionary<int, int[]>          s_indicesCap = new Dictionary<int, int[]>();

        /// <summary>
        /// Returns segments + 1 position-and-normal vertices written by
        /// BufferDataGenerator.WriteRingVertices, generating them only on the first call for a
        /// given count. Unlike GetCapIndices, this method does not check the count.
        /// </summary>
        public static PosAndNormal[] GetRingVertices(int segments)
        {
            PosAndNormal[] vtx = null;

            if (!s_vertices.TryGetValue(segments, out vtx))
            {
                Matrix matUnitZ    = Matrix.Zero;
                    matUnitZ.TranslationVector = Vector3.UnitZ;
                vtx                = new PosAndNormal[segments + 1];
                BufferDataGenerator.WriteRingVertices(segments, vtx, 0,
                    FaceList.Format.Vertex | FaceList.Format.Normal,
                    Matrix.Identity, matUnitZ);
                s_vertices[segments] = vtx;
            }
            return vtx;
        }

        /// <summary>
        /// Returns strip indices for a cap, one index per segment, cached per count. A count of 2
        /// or less throws before the cache is touched.
        /// </summary>
        public static int[] GetCapIndices(int segments)
        {
            if (segments <= 2)
                throw new ArgumentException(Properties.Localizable.StrDiskSegmentsMustBeGreaterThan2);

            int[] idx = null;

            if (!s_indicesCap.TryGetValue(segments, out idx))
            {
                idx = new int[segments];
                BufferDataGenerator.WriteCapIndexStrip(segments, 0, idx, 0);
                s_indicesCap[segments] = idx;
            }
            return idx;
        }

        public RenderDisk(Data disk, RenderDevice device)
            : base( device )
        {
            if (disk == null)
            {
                throw new ArgumentNullException("disk");
            }

            _dataSource = disk;

            var segments = disk.Segments;

            if (segments <= 2)
                throw new ApplicationException(Properties.Localizable.StrDiskSegmentsMustBeAtLeast3);

            // The keys include the segment count: 12 segments give "vb disk12" and "ib cap12", so
            // disks with different counts never share a buffer.
            _vertexBufferKey = string.Format("vb disk{0}", segments);
            _indexBufferKey  = string.Format("ib cap{0}",  segments);
            _vertexData      = GetRingVertices(segments);
            _indexData       = GetCapIndices(segments);
            _segments        = segments;
        }

        public override ISpatialObject DataOrigin
        {
            get 
            {
                return _dataSource;
            }
        }

        /// <summary>
        /// Uses the same direction logic as the cylinder: +Z is turned onto the normalised
        /// orientation, with identity for +Z and a 180° turn about X for −Z. Only the orientation's
        /// direction matters here, because the disk scales uniformly by Diameter and moves to
        /// Center.
        /// </summary>
        private void UpdateData()
        {
            if (_dataSource.WriteID != _dataModifiedID)
            {
                var dataDir = _dataSource.Orientation;
                var length  = dataDir.Length();

                if (MathUtil.IsZero(length))
                {
                    _matDirection = Matrix.Identity;
                    _dataValid    = false;
                }
                else
                {
                    dataDir.Normalize();
                    var perpenDir = Vector3.Cross( Vector3.UnitZ, dataDir );

                    if (!MathUtil.IsZero( perpenDir.Length() ))
                    {
                        _matDirection = Joint.CalcLocalToWorld( Vector3.Zero, dataDir, perpenDir );
                    }
                    else if (dataDir.Z >= 0)
                    {
                        _matDirection = Matrix.Identity;
                    }
                    else
                    {
                        _matDirection = Matrix.Identity;
                        _matDirection.M22 = _matDirection.M33 = -1;
                    }
                }

                _dataModifiedID = _dataSource.WriteID;

                _matDirection = Matrix.Scaling(_dataSource.Diameter) *
                                _matDirection;
                _matDirection.M41 += _dataSource.Center.X;
                _matDirection.M42 += _dataSource.Center.Y;
                _matDirection.M43 += _dataSource.Center.Z;

                // A zero-length orientation leaves the disk invalid. The WriteID has already been
                // stored, so the disk stays undrawn until the model is written again.
                _dataValid = !MathUtil.IsZero(length);
            }
        }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            UpdateData();

            if (_dataValid)
            {
                _vertices.SetCurrent(0);
                _indices.SetCurrent();

                var dv = fp.Device;
                dv.RestoreStatesExcept( inheritedStates | DeviceState.WorldTransform );
                dv.WorldTransform = _matDirection * matLocalToWorld;
                // A strip over k indices gives k − 2 triangles, so the cap's segments indices draw
                // segments − 2 triangles; for example, 6 segments give 4. The vertex range comes
                // from the index buffer's own minimum index and range length.
                dv.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                    _indices.MinVertexIndex, _indices.RangeLength, 0, _segments-2);
            }
            return inheritedStates;
        }

        /// <summary>
        /// Both buffers are obtained before either is filled. Each one is built only while it
        /// reports IsBuilt as false.
        /// </summary>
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

            if (!_vertices.IsBuilt)
            {
                _vertices.Build( _vertexData );
            }

            if (!_indices.IsBuilt)
            {
                _indices.Build( _indexData );
            }
        }

        public override void DestroyRenderObjects()
        {
            if (_vertices != null)
            {
                Device.Resources.ReleaseResourceObject( _vertices );
                _vertices = null;
            }

            if (_indices != null)
            {
                Device.Resources.ReleaseResourceObject( _indices );
                _indices = null;
            }
        }
    }
}
