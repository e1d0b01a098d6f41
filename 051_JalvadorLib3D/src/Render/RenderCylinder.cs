/*
 * Draws a cylinder model from shared generated vertex and index data as an indexed triangle strip,
 * placed and sized by a cached direction matrix. UpdateData rebuilds that matrix only when the
 * model's WriteID changes. RenderInternal, which Render and RenderForHitTest both call, draws the
 * body with either cap, both or neither by choosing vertex and index ranges inside the shared
 * buffers. BuildRenderObjects obtains those buffers and must run before either render call;
 * DestroyRenderObjects releases them.
 */
using System;
using Jalvador.Lib3D.IOLib;
using Jalvador.Lib3D.Model;
using SharpDX;
using Data = Jalvador.Lib3D.Model.Cylinder;
using RenderObject = Jalvador.Lib3D.Render.RenderCylinder;
using RenderResourceParams = Jalvador.Lib3D.Render.ResourceOp<Jalvador.Lib3D.Render.RenderDevice>;

namespace Jalvador.Lib3D.Render
{
    public class RenderCylinder : RenderTarget, IHitTest
    {
        #region Private Fields

        /// <summary>
        /// The segment count is read from the model only in the constructor, so a later change to
        /// the model's Segments is not picked up here.
        /// </summary>
        private int _segments;
        private int _bodyVtxCount;
        /// <summary>
        /// Vertex counts of one cap and of the body. The draw calls treat the vertex buffer as base
        /// cap, then body, then top cap, and use these counts to select ranges within it.
        /// </summary>
        private int _capVtxCount;
        private PrimitiveGenerator<PosAndNormal>.VerticesAndIndices _vertexData;
        private Data         _dataSource;

        private IRenderVertexBuffer _vertices;
        private IRenderIndexBuffer  _indices;
        private Matrix       _matDirection;
        /// <summary>
        /// WriteID of the model when _matDirection was last built. It starts at -1, so the first
        /// UpdateData rebuilds unless the model itself reports -1.
        /// </summary>
        private int          _dataModifiedID = -1;
        private bool         _dataValid;
        #endregion

        public RenderCylinder( Data cylinder, RenderDevice device)
            : base( device )
        {
            if (cylinder == null)
            {
                throw new ArgumentNullException(null, Properties.Localizable.StrCylinderCannotBeNull);
            }

            _dataSource = cylinder;

            _segments = cylinder.Segments;

            // Fewer than three segments throws before any generator data is requested.
            if (_segments < 3)
                throw new ApplicationException(Properties.Localizable.StrDiskSegmentsMustBeAtLeast3);

            _vertexData  = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetOrCreate(
                FaceList.Format.Vertex | FaceList.Format.Normal, _segments);

            _capVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetCapVtxCount(_segments);
            _bodyVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetBodyVtxCount(_segments);
        }

        public override ISpatialObject DataOrigin
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// Builds the model-to-parent matrix: local +Z is turned onto the orientation, X and Y are
        /// scaled by Diameter and Z by the orientation's length, and the result is moved to
        /// BasePoint. Example: orientation (0,0,-5), diameter 2 and base (1,1,1) take the −Z branch
        /// and give diag(2, −2, −5) with translation (1,1,1).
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
                    // Crossing +Z with the direction gives an axis perpendicular to both. It is
                    // zero only when the direction is parallel to Z, and the two branches below
                    // handle that case.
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
                        // The direction is −Z: negating both Y and Z is a 180° turn about X, which
                        // maps +Z to −Z and keeps a right-handed frame, whereas negating Z alone
                        // would mirror the model.
                        _matDirection.M22 = _matDirection.M33 = -1;
                    }
                }

                _dataModifiedID = _dataSource.WriteID;

                // In SharpDX's row-vector order, Scaling * rotation applies the scale first.
                // length was taken before Normalize, so Z scales by the full orientation length;
                // writing M41–M43 then adds the translation after both.
                _matDirection = Matrix.Scaling(_dataSource.Diameter, _dataSource.Diameter, length) *
                                _matDirection;
                _matDirection.M41 += _dataSource.BasePoint.X;
                _matDirection.M42 += _dataSource.BasePoint.Y;
                _matDirection.M43 += _dataSource.BasePoint.Z;

                _dataValid = true;
            }
        }

        private void RenderInternal(DeviceState inheritedStates, RenderDevice dv, ref Matrix matTransform)
        {
            UpdateData();
            if (_dataValid)
            {
                dv.RestoreStatesExcept( inheritedStates | DeviceState.WorldTransform );
                dv.WorldTransform = _matDirection * matTransform;

                _vertices.SetCurrent(0);
                _indices.SetCurrent();

                // HasCap is a bit set. 0 draws the body only, bits 1 and 2 together draw
                // everything, 1 alone draws the base cap with the body, and any other value (such
                // as 2) draws the body with the top cap. The ranges imply that the index strip
                // runs base cap, body, top cap: with 8 segments the body is 16 triangles starting
                // at index 10, each cap adds 10, and both caps give 36.
                var hasCap = _dataSource.HasCap;

                //body only, no caps
                if (hasCap == 0)
                {
                    dv.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                        _capVtxCount, _bodyVtxCount, _segments + 2, 2 * _segments);
                }
                //both caps
                else if ((hasCap & 3) == 3)
                {
                    dv.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                    0, _vertices.VertexCount, 0, 4 * _segments + 4);
                }
                //base cap only
                else if (hasCap == 1)
                {
                    dv.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                        0, _capVtxCount + _bodyVtxCount, 0, 3 * _segments + 2);
                }
                //top cap only
                else
                {
                    dv.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                        _capVtxCount, _bodyVtxCount+_capVtxCount, _segments + 2, 3 * _segments + 2);
                }
            }
        }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matTransform, DeviceState inheritedStates)
        {
            if (Hidden)
                return inheritedStates;

            // Switches smooth shading on unless the caller already holds it, then flags it as
            // inherited so the restore in RenderInternal leaves it on.
            if ((inheritedStates & DeviceState.SmoothShading) == 0 )
                fp.Device.SmoothShading = true;

            RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matTransform);
            return inheritedStates;
        }

        /// <summary>
        /// Repeated calls keep the buffers already obtained, and upload generator data only to a
        /// buffer that reports it is not built.
        /// </summary>
        public override void BuildRenderObjects()
        {
            if (_vertices == null)
            {
                _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
            }

            if (!_vertices.IsBuilt)
            {
                _vertices.Build( _vertexData.Vertices );
            }

            if (_indices == null)
            {
                _indices = Device.GetOrCreateIndexBuffer(_vertexData.IndexBufferKey); 
            }

            if (!_indices.IsBuilt)
            {
                _indices.Build( _vertexData.Indices );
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

        


        public virtual bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            return false;
        }

        
        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
        {
            if (Hidden)
            {
                return;
            }
            
            // Object mode draws with the ambient colour the device derives for this target, and
            // keeps that colour and smooth shading out of the restore. Other modes keep the
            // read-only depth buffer and, unless points are in use, the current fill mode.
            if (parms.Mode == HitMode.Object)
            {
                device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
                RenderInternal(DeviceState.GlobalAmbient | DeviceState.SmoothShading, device, ref matLocalToWorld);
            }
            else
            {
                RenderInternal(DeviceState.ZBufferReadOnly | 
                    (device.Fill != RenderDevice.FillMode.Point ? DeviceState.FillMode : 0),
                    device, ref matLocalToWorld);
            }
        }

        /// <summary>
        /// Projects the base and top points to the screen and adds each one that falls inside
        /// hitArea to hit. Only these two points are tested, not the cylinder's outline.
        /// </summary>
        public void UpdateHitExtents(Extents2D hitArea, 
            ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
        {
            if (Hidden)
                return;

            var pnt = _dataSource.BasePoint;
            viewPort.Project(ref pnt, ref matLocalToScreen, out pnt);

            if (hitArea.IsHit( pnt.X, pnt.Y ) )
            {
                hit.Update( pnt );
            }

            pnt = _dataSource.TopPoint;
            viewPort.Project(ref pnt, ref matLocalToScreen, out pnt);

            if (hitArea.IsHit( pnt.X, pnt.Y ) )
            {
                hit.Update( pnt );
            }
        }
    }
}
