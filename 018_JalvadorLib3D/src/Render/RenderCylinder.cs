/*
 * Draws a cylinder described by a Model.Cylinder, using a unit mesh shared by segment count and a
 * per-instance matrix that places it. The constructor fetches the mesh data and the vertex counts
 * for the caps and the body, and BuildRenderObjects loads them into keyed vertex and index
 * buffers, which must happen before any drawing. UpdateData rebuilds the placing matrix only when
 * the model's WriteID changes: it scales by diameter and length, turns local +Z onto the
 * orientation, and moves the result to the base point. RenderInternal uses the HasCap bits to
 * choose which part of the index buffer to draw. For picking, HitTest returns false on every path,
 * RenderForHitTest draws the shape in a pick colour or plain, and UpdateHitExtents records only
 * the two axis end points.
 */
using System;
using SdxMatrix = SharpDX.Matrix;
using SdxVec3 = SharpDX.Vector3;

namespace Jalvador.Lib3D.Render
{
    public class RenderCylinder : RenderTarget, IHitTest
    {
        int _segments;
        /// <summary>
        /// Vertex counts reported by the generator for the body and for one cap; RenderInternal
        /// uses them as vertex offsets and ranges.
        /// </summary>
        int _bodyVtxCount;
        int _capVtxCount;
        PrimitiveGenerator<PosAndNormal>.VerticesAndIndices _vertexData;
        Model.Cylinder _dataSource;
        IRenderVertexBuffer _vertices;
        IRenderIndexBuffer _indices;
        /// <summary>
        /// Combined scale, rotation and translation from the unit mesh to the caller's local space,
        /// cached between WriteID changes.
        /// </summary>
        SdxMatrix _matDirection;
        bool _dataValid;
        /// <summary>
        /// Starting at -1 makes the first UpdateData rebuild the matrix, as long as the model's
        /// WriteID is never -1.
        /// </summary>
        int _dataModifiedID = -1;

        public RenderCylinder(Model.Cylinder cylinder, I3DEngine engine) : base(engine)
        {
            if (cylinder == null)
            {
                throw new ArgumentNullException(null, Properties.Localizable.StrCylinderCannotBeNull);
            }
            _dataSource = cylinder;
            _segments = cylinder.Segments;

            // Fewer than three segments is rejected before any mesh data is requested.
            if (_segments < 3)
            {
                throw new ApplicationException(Properties.Localizable.StrDiskSegmentsMustBeAtLeast3);
            }

            // Mesh data is looked up by vertex format and segment count, so cylinders with the
            // same count get the same data.
            _vertexData = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetOrCreate(FaceList.Format.Normal | FaceList.Format.Vertex, _segments);
            _capVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetCapVtxCount(_segments);
            _bodyVtxCount = PrimitiveGenerator<PosAndNormal>.CylinderGenerator.GetBodyVtxCount(_segments);
        }

        public override ISpatialObject DataOrigin => _dataSource;

        void UpdateData()
        {
            if (_dataSource.WriteID != _dataModifiedID)
            {
                SdxVec3 orientation = _dataSource.Orientation;
                // The length is read before normalising because it becomes the Z scale below.
                float length = orientation.Length();

                if (SharpDX.MathUtil.IsZero(length))
                {
                    _matDirection = SdxMatrix.Identity;
                    _dataValid = false;
                }
                else
                {
                    orientation.Normalize();
                    // The cross product is zero when the orientation lies along the Z axis, and
                    // the two cases below handle that.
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
                        // Negating the Y and Z diagonal entries turns the shape by 180° about X:
                        // for orientation (0, 0, -2), normalised to (0, 0, -1), the cross product
                        // is zero and Z < 0, so this branch runs.
                        _matDirection.M22 = _matDirection.M33 = -1;
                    }
                }
                _dataModifiedID = _dataSource.WriteID;

                // The unit mesh runs along Z, so X and Y scale by the diameter and Z by the
                // length; with diameter 2 and orientation (0, 0, 5) the scale is (2, 2, 5).
                SdxMatrix mScale = SdxMatrix.Scaling(_dataSource.Diameter, _dataSource.Diameter, length);
                // SharpDX matrices act on row vectors, so in mScale * _matDirection the scale is
                // applied first and the rotation second; the base point is then added to the
                // translation row.
                _matDirection = mScale * _matDirection;
                _matDirection.M41 += _dataSource.BasePoint.X;
                _matDirection.M42 += _dataSource.BasePoint.Y;
                _matDirection.M43 += _dataSource.BasePoint.Z;

                _dataValid = true;
            }
        }

        private void RenderInternal(DeviceState inheritedStates, RenderDevice d, ref SdxMatrix matTransform)
        {
            UpdateData();

            if (_dataValid)
            {
                d.RestoreStatesExcept(inheritedStates | DeviceState.WorldTransform);
                // The shape's own matrix goes before the caller's, so the cylinder is placed in
                // local space first and then carried into world space.
                d.WorldTransform = _matDirection * matTransform;
                _vertices.SetCurrent();
                _indices.SetCurrent();
                // Bit 1 and bit 2 select the two caps: 0 draws the body only, both bits draw the
                // whole buffer, 1 draws from index 0, and every other value falls to the last
                // branch.
                int cap = _dataSource.HasCap;
                if (cap == 0)
                {
                    // Body only: starts at vertex _capVtxCount and index _segments + 2, drawing 2
                    // triangles per segment, for example 16 with 8 segments.
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, _capVtxCount, _bodyVtxCount, _segments + 2, _segments * 2);
                }
                else if ((cap & 3) == 3)
                {
                    // Both caps: the full vertex buffer from index 0, 4·segments + 4 triangles,
                    // for example 36 with 8 segments.
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0, _vertices.VertexCount, 0, 4 * _segments + 4);
                }
                else if (cap == 1)
                {
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, 0, _bodyVtxCount + _capVtxCount, 0, 3 * _segments + 2);
                }
                else
                {
                    d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleStrip, _capVtxCount, _bodyVtxCount + _capVtxCount, _segments + 2, 3 * _segments + 2);
                }
            }
        }

        public override DeviceState Render(IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // Smooth shading is switched on here if the caller did not pass it in, and it is then
            // treated as inherited so the restore inside RenderInternal keeps it.
            if ((inheritedStates & DeviceState.SmoothShading) == 0)
            {
                fp.Device.SmoothShading = true;
            }

            RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matLocalToWorld);
            return inheritedStates;
        }

        public override void BuildRenderObjects()
        {
            if (_vertices == null)
            {
                // Buffers are keyed by the generator's keys, so cylinders whose data carries the
                // same keys share one buffer, and the IsBuilt checks fill it only once.
                _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
            }
            if (!_vertices.IsBuilt)
            {
                _vertices.Build(_vertexData.Vertices, true);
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

        public virtual bool HitTest(HitTestParams parms, ref SharpDX.Matrix matLocalToScreen, HitResult hit)
        {
            if (Hidden)
            {
                return false;
            }

            // A visible cylinder is not reported as a hit here either; this method returns false
            // on every path.
            return false;
        }

        public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref SharpDX.Matrix matLocalToWorld)
        {
            if (Hidden)
            {
                return;
            }

            if (parms.Mode == HitMode.Object)
            {
                //the test result will indicate the object, not the part so we route through a special state
                device.GlobalAmbient = (SharpDX.Color4)device.GetColorFromRenderTarget(this);
                // GlobalAmbient is passed as inherited so the restore inside RenderInternal keeps
                // the identifying colour set just above.
                RenderInternal(DeviceState.SmoothShading | DeviceState.GlobalAmbient, device, ref matLocalToWorld);
            }
            else
            {
                // The z-buffer write flag is kept unless the fill mode is Point.
                RenderInternal(DeviceState.SmoothShading | (device.Fill == RenderDevice.FillMode.Point ? 0 : DeviceState.ZBufferWriteEnable), device, ref matLocalToWorld);
            }
        }

        public void UpdateHitExtents(Extents2D hitArea, ref SharpDX.Viewport viewPort, ref SharpDX.Matrix matLocalToScreen, Extents3D hit)
        {
            if (Hidden)
            {
                return;
            }

            //record the 2 base positions (not the actual diameter)
            SdxVec3 pos = _dataSource.BasePoint;
            // The model's base and top points are projected straight through matLocalToScreen;
            // each one updates hit only if it falls inside hitArea.
            viewPort.Project(ref pos, ref matLocalToScreen, out pos);
            if (hitArea.IsHit(pos.X, pos.Y))
            {
                hit.Update(pos);
            }

            pos = _dataSource.TopPoint;
            viewPort.Project(ref pos, ref matLocalToScreen, out pos);
            if (hitArea.IsHit(pos.X, pos.Y))
            {
                hit.Update(pos);
            }
        }
    }
}
