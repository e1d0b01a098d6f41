/*
 * Renders a Cone model as a scaled, rotated and translated copy of a generated unit cone mesh. The
 * constructor fetches the mesh data and its cap and body vertex counts for the cone's segment
 * count. BuildRenderObjects turns that data into device buffers, which must exist before Render or
 * RenderForHitTest draw. Both drawing paths go through RenderInternal, which first calls
 * UpdateData to rebuild the placement matrix whenever the cone's WriteID has changed.
 * UpdateHitExtents works from the cone's base and tip points only, not from the mesh.
 */
using SharpDX;
using System;
using Jalvador.Lib3D.Model;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Cone, with cap option.
    /// </summary>
    /// <remarks>Note that the data unfortunately cannot easily be shared amongst different instances 
    /// with the only difference being the direction vector.</remarks>
    public class RenderCone : RenderTarget, IHitTest
    {
        /// <summary>
        /// Starts at -1 so the first UpdateData computes the placement matrix. Afterwards it holds
        /// the WriteID seen at the last rebuild.
        /// </summary>
        private int _dataModifiedID = -1;
        private int _segments;
        private int _bodyVtxCount;
        private int _capVtxCount;
        PrimitiveGenerator<PosAndNormal>.VerticesAndIndices _vertexData;
        Cone _dataSource;
        IRenderVertexBuffer _vertices;
        IRenderIndexBuffer _indices;
        /// <summary>
        /// Placement matrix that carries mesh space to the cone's size, direction and tip position;
        /// RenderInternal applies it before the parent transform.
        /// </summary>
        Matrix _matDirection;
        bool _dataValid;

        public RenderCone(Cone cone, I3DEngine engine)
            : base(engine)
        {
            if (cone == null)
            {
                throw new ArgumentNullException(null, Properties.Localizable.StrConeCannotBeNull);
            }
            _dataSource = cone;
            _segments = cone.Segments;
            // Fewer than three segments cannot enclose a base, so a cone with Segments = 2 throws
            // before any mesh data is requested.
            if (_segments < 3)
            {
                throw new ApplicationException(Properties.Localizable.StrDiskSegmentsMustBeAtLeast3);
            }
            _vertexData = PrimitiveGenerator<PosAndNormal>.ConeGenerator.GetOrCreate(FaceList.Format.Normal | FaceList.Format.Vertex, _segments, true);
            _bodyVtxCount = PrimitiveGenerator<PosAndNormal>.ConeGenerator.GetBodyVtxCount(_segments);
            _capVtxCount = PrimitiveGenerator<PosAndNormal>.ConeGenerator.GetCapVtxCount(_segments);
        }

        public override ISpatialObject DataOrigin
        {
            get { return _dataSource; }
        }

        private void UpdateData()
        {
            // WriteID acts as a change counter: the matrix is recomputed only when it differs from
            // the value stored at the last rebuild.
            if (_dataSource.WriteID != _dataModifiedID)
            {
                Vector3 vecDir = _dataSource.Orientation;
                float vecLength = vecDir.Length();

                // A zero-length orientation has no direction, so the rotation falls back to
                // identity.
                if (MathUtil.IsZero(vecLength))
                {
                    _matDirection = Matrix.Identity;
                    _dataValid = false;
                }
                else
                {
                    vecDir.Normalize();

                    // find a perpendicular vector to use as the x-axis
                    Vector3 v3Up = Vector3.UnitZ;
                    // Crossing with the Z axis gives a vector perpendicular to the direction. It
                    // is zero only when the direction is parallel to Z, which the two cases below
                    // handle.
                    Vector3 v3Cross = Vector3.Cross(v3Up, vecDir);

                    if (!MathUtil.IsZero(v3Cross.Length()))
                    {
                        _matDirection = Joint.CalcLocalToWorld(Vector3.Zero, -vecDir, v3Cross);
                    }
                    else if (vecDir.Z >= 0)
                    {
                        // For a direction along +Z, the matrix negates Y and Z, which is a half
                        // turn about X. A direction along -Z keeps identity, so identity
                        // corresponds to pointing down -Z.
                        _matDirection = Matrix.Identity;
                        _matDirection.M22 = _matDirection.M33 = -1;
                    }
                    else
                        _matDirection = Matrix.Identity;
                }

                _dataModifiedID = _dataSource.WriteID;

                // we need to move both the BasePoint and the TipPoint according to the current parameters. 
                // For this we need the inverse matrix of the direction. we encode the translation as part of
                // this inverse matrix and then revert to the normal direction.
                Matrix matSize = Matrix.Scaling(_dataSource.Diameter, _dataSource.Diameter, vecLength);
                // In SharpDX's row-vector matrices, M41..M43 hold the translation, so this shifts
                // the scaled mesh by -length along its Z before the rotation. Example: diameter 2
                // and orientation (0,0,-5) give an identity rotation. A mesh point at z=1 scales
                // to 5, shifts to 0 and lands on TipPoint, while a point at z=0 lands 5 units
                // below TipPoint.
                matSize.M43 -= vecLength;
                _matDirection = matSize * _matDirection;
                // The tip is added after the rotation, so it is neither rotated nor scaled.
                _matDirection.M41 += _dataSource.TipPoint.X;
                _matDirection.M42 += _dataSource.TipPoint.Y;
                _matDirection.M43 += _dataSource.TipPoint.Z; 

                _dataValid = true;
            }
        }

        private void RenderInternal(DeviceState iheritedStates, RenderDevice d, ref Matrix matTransform)
        {
            UpdateData();
            if (_dataValid)
            {
                // Keeps the states the caller has already set, plus the world transform that is
                // replaced next. All other states are restored.
                d.RestoreStatesExcept(iheritedStates | DeviceState.WorldTransform);
                // The cone's own placement is applied first, then the parent's transform.
                d.WorldTransform = _matDirection * matTransform;
                _vertices.SetCurrent(0);
                _indices.SetCurrent();

                // Example with 8 segments: the capped draw starts at index 0 and emits 26 strip
                // primitives. The uncapped draw passes the cap vertex count, starts at index 10
                // and emits 16.
                if (_dataSource.HasCap)
                {
                    // with cap we cannot reuse the vertices making up the cone
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0,
                        _capVtxCount + _bodyVtxCount, 0, _segments * 3 + 2);
                }
                else
                {
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, _capVtxCount,
                        _bodyVtxCount, _segments + 2, _segments * 2);
                }
            }
        }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matTransform, DeviceState inheritedStates)
        {
            if (Hidden)
            {
                return inheritedStates;
            }
            // Smooth shading is turned on only if the caller has not set it already. Adding it to
            // the state set passed down keeps RenderInternal's restore from undoing it, while the
            // method still returns the caller's original set.
            if ((inheritedStates & DeviceState.SmoothShading) == 0)
            {
                fp.Device.SmoothShading = true;
            }
            RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matTransform);
            return inheritedStates;
        }

        public override void BuildRenderObjects()
        {
            // Buffers are fetched by the keys that come with the generated mesh data and are
            // filled only while not yet built, so repeated calls do no extra work.
            if (_vertices == null)
            {
                _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
            }
            if (!_vertices.IsBuilt)
            {
                _vertices.Build(_vertexData.Vertices, true, null, null);
            }
            if (_indices == null)
            {
                _indices = Device.GetOrCreateIndexBuffer(_vertexData.IndexBufferKey);
            }
            if (!_indices.IsBuilt)
            {
                _indices.Build(_vertexData.Indices);
            }
        }

        public override void DestroyRenderObjects()
        {
            // Releases each buffer through the device's resource manager and clears the field, so
            // the next BuildRenderObjects fetches it again.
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

        #region  IHitTest Members

        /// <summary>
        /// Hit testing on normal rendering.
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="matLocalToScreen"></param>
        /// <param name="hit"></param>
        /// <returns></returns>
        public virtual bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            if (Hidden)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Renders for hit testing, distinguishing object and vertex based hit testing.
        /// </summary>
        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
        {
            if (Hidden)
            {
                return;
            }
            // In object mode, the global ambient is set to the colour the device derives for this
            // render target, and that state and smooth shading are kept from being restored. In
            // vertex mode, FillMode is kept unless the current fill is Point, in which case it is
            // restored with the rest.
            if (parms.Mode == HitMode.Object)
            {
                device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
                RenderInternal(DeviceState.SmoothShading | DeviceState.GlobalAmbient, 
                    device, ref matLocalToWorld);
            }
            else
            {
                // vertex based: 
                RenderInternal(((device.Fill != RenderDevice.FillMode.Point) ? DeviceState.FillMode : 0) | DeviceState.SmoothShading, 
                    device, ref matLocalToWorld);
            }
        }

        // Update the extents, scaled to screen space, if not null.
        public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, 
            ref Matrix matLocalToScreen, Extents3D hit)
        {
            if (Hidden)
            {
                return;
            }

            // Only the base and tip points are projected. Each one that falls inside hitArea
            // extends the hit extents; the rest of the cone surface does not contribute.
            Vector3 p = _dataSource.BasePoint;
            viewPort.Project(ref p, ref matLocalToScreen, out p);
            if (hitArea.IsHit(p.X, p.Y))
            {
                hit.Update(p);
            }

            p = _dataSource.TipPoint;
            viewPort.Project(ref p, ref matLocalToScreen, out p);
            if (hitArea.IsHit(p.X, p.Y))
            {
                hit.Update(p);
            }
        }

        #endregion

    }
}
