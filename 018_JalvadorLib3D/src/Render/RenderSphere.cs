/*
 * Renders a sphere in one of two ways: as a generated triangle mesh (UV or icosahedron topology)
 * placed by a world matrix, or, for the shader topology, as one instanced quad whose instance data
 * holds the center and radius. BuildRenderObjects must run before any render call. It acquires the
 * shared vertex and index buffers and, in shader mode, the vertex layout and a per-object instance
 * buffer. Each draw goes through RenderInternal, which first refreshes the matrix or the instance
 * data when the sphere's WriteID has changed.
 */
using System;
using Jalvador.Lib3D.Model;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public class RenderSphere<TVertex> : RenderTarget, IHitTest where TVertex : struct, IVertexAccessor
	{
		/// <summary>
		/// The shader-mode quad: four corners spanning -1..1 in x and y, split into two triangles
		/// by the six indices. These fields are static, so they are shared per closed generic type.
		/// </summary>
		private static TVertex[] s_sphereShaderVertices;
		private static int[] s_sphereShaderIndices;
		private int _segments;
		private PrimitiveGenerator<TVertex>.VerticesAndIndices _vertexData;
	
		private Model.Sphere _dataSource;
		private bool _isShader;
	
		private IRenderVertexBuffer _vertices;
		private IRenderIndexBuffer _indices;
		private IRenderVertexBuffer _instances;
		private IRenderVertexLayout _layout;
		private InstanceOffset[] _offset = new InstanceOffset[1];
		
		private Matrix _matLocalToWorld = Matrix.Identity;
		/// <summary>
		/// Last WriteID applied; UpdateData writes again only when the model's WriteID differs from
		/// it.
		/// </summary>
		private int _dataModifiedID = -1;

        static RenderSphere()
        {
            s_sphereShaderVertices = new TVertex[]
            {
                new TVertex { Position = new Vector3(-1, -1, 0) },
                new TVertex { Position = new Vector3(-1, 1, 0) },
                new TVertex { Position = new Vector3(1, -1, 0) },
                new TVertex { Position = new Vector3(1, 1, 0) }
            };
            s_sphereShaderIndices = new int[] { 0, 1, 2, 1, 3, 2 };
        }

        public RenderSphere(Model.Sphere sphere, FaceList.Format format, I3DEngine engine)
            :base(engine)
        {
            if (sphere == null)
            {
                throw new ArgumentNullException(null, Properties.Localizable.StrSphereCannotBeNull);
            }

            this._dataSource = sphere;
            this._segments = sphere.Segments;
            // Meshes come from generator caches keyed by format and segment count; the shader
            // topology does not use the segment count.
            this._isShader = sphere.Topology == SphereTopology.Shader;

            switch (sphere.Topology)
            {
                case SphereTopology.UV:
                    _vertexData = PrimitiveGenerator<TVertex>.UVShpereGenerator.GetOrCreate(format, _segments);
                    break;

                case SphereTopology.Ico:
                    _vertexData = PrimitiveGenerator<TVertex>.GeoShpereGenerator.GetOrCreate(format, _segments, PrimitiveGenerator<TVertex>.StartPolyhedron.Icosahedron);
                    break;

                case SphereTopology.Shader:
                    _vertexData = new PrimitiveGenerator<TVertex>.VerticesAndIndices("Shader Sphere", s_sphereShaderVertices, s_sphereShaderIndices);
                    break;

                default:
                    throw new ArgumentException(Properties.Localizable.StrUnknownSphereTopology);
            }
        }

		// the node from which this target was created
        public override Jalvador.Lib3D.ISpatialObject DataOrigin { get { return _dataSource; } }

		private void UpdateData()
		{
			if (_dataSource.WriteID != _dataModifiedID)
			{
				_dataModifiedID = _dataSource.WriteID;

                // Example: center (1, 2, 3) and diameter 4 give the instance value (1, 2, 3, 2) in
                // shader mode, or otherwise a scale of 4 followed by a translation to (1, 2, 3).
                if (_isShader)
                {
                    _offset[0].Offset = new Vector4(_dataSource.Center, _dataSource.Diameter / 2);

                    // _instances exists only after BuildRenderObjects has run in shader mode.
                    _instances.SetData(_offset, 0, 1);
                }
                else
                {
                    this._matLocalToWorld = Matrix.Scaling(_dataSource.Diameter);
                    this._matLocalToWorld.TranslationVector = _dataSource.Center;
                }
			}
		}

		private void RenderInternal(DeviceState iheritedStates, RenderDevice d, ref Matrix matTransform)
		{
            this.UpdateData();

            // WorldTransform is kept because it is set right below; the local matrix comes first,
            // so the sphere is scaled and moved before the parent transform applies.
            d.RestoreStatesExcept(iheritedStates | DeviceState.WorldTransform);
            d.WorldTransform = this._matLocalToWorld * matTransform;

            this._vertices.SetCurrent();
            this._indices.SetCurrent();

            if (this._isShader)
            {
                this._instances.SetCurrent(1);
                this._layout.SetCurrent();

                // Draws 4 vertices as 6 / 3 = 2 triangles for a single instance.
                d.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, s_sphereShaderVertices.Length, 0, s_sphereShaderIndices.Length / 3, 0, 1);
            }
            else
            {
                d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList, 0, this._vertexData.Vertices.Length, 0, this._vertexData.Indices.Length / 3);
            }
		}
		
		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
            // Smooth shading is switched on only if the caller has not already done so, and is
            // then passed as kept so RenderInternal does not reset it. The returned mask lists
            // only the inherited states.
            if ((inheritedStates & DeviceState.SmoothShading)== 0)
            {
                fp.Device.SmoothShading = true;
            }

            this.RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matLocalToWorld);

			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
            if (this._isShader)
            {
                if (this._layout == null)
                {
                    // Shader mode pairs per-vertex positions with a per-instance offset stream,
                    // which RenderInternal binds with SetCurrent(1).
                    this._layout = this.Device.GetOrCreateVertexLayout<PosOnly, InstanceOffset>("spherePP1", null);
                }
                if (this._instances == null)
                {
                    // The hash code, cast to uint so it has no minus sign, makes this key per
                    // object, while the vertex and index keys come from the generated data and are
                    // shared.
                    this._instances = this.Device.GetOrCreateVertexBuffer("insb sphere shader " + ((uint)this.GetHashCode()));
                }
                if (!this._instances.IsBuilt)
                {
                    this._instances.BuildDynamic<InstanceOffset>(1, false, null, null);
                    // A fresh buffer holds no offset yet, so UpdateData must write it again.
                    this._dataModifiedID = -1;
                }
                
            }

			if (this._vertices == null)
            {
                this._vertices = this.Device.GetOrCreateVertexBuffer(this._vertexData.VertexBufferKey);
			}

			if (!this._vertices.IsBuilt)
            {
                this._vertices.Build<TVertex>(this._vertexData.Vertices, !this._isShader, null, null);
			}

            if (this._indices == null)
            {
                this._indices = this.Device.GetOrCreateIndexBuffer(this._vertexData.IndexBufferKey);
            }

            if (!this._indices.IsBuilt)
            {
                this._indices.Build(this._vertexData.Indices);
            }
		}

		public override void DestroyRenderObjects()
		{
            // Each resource is released and nulled, so a later BuildRenderObjects acquires it
            // again.
            if (this._layout != null)
            {
                this.Device.Resources.ReleaseResourceObject(this._layout);
                this._layout = null;
            }

			if (this._vertices != null)
			{
                this.Device.Resources.ReleaseResourceObject(this._vertices);
				this._vertices = null;
			}

			if (this._instances != null)
			{
                this.Device.Resources.ReleaseResourceObject(this._instances);
				this._instances = null;
			}

			if (this._indices != null)
            {
                this.Device.Resources.ReleaseResourceObject(this._indices);
				this._indices = null;
			}
		}

        public virtual bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            if (this.Hidden)
            {
                return false;
            }


            return false;
        }

		public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
		{
            if (this.Hidden)
            {
                return;
            }

            // In object mode the sphere is drawn with a global ambient color that the device
            // supplies for this target, and that ambient and smooth shading are kept. Other modes
            // keep the rasterizer state, and also the pixel shader unless the fill mode is Point.
            if (parms.Mode == HitMode.Object)
            {
                device.GlobalAmbient = (Color4)device.GetColorFromRenderTarget(this);
                this.RenderInternal(DeviceState.GlobalAmbient | DeviceState.SmoothShading, device, ref matLocalToWorld);
            }
            else
            {
                this.RenderInternal(DeviceState.RasterizerState | ((device.Fill == RenderDevice.FillMode.Point) ? (DeviceState)0 : DeviceState.PixelShader), device, ref matLocalToWorld);
            }
		}

        public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
        {
            if (this.Hidden)
            {
                return;
            }

            // Projects two opposite corners of the cube enclosing the sphere. Example: center (0,
            // 0, 0) and diameter 2 project (-1, -1, -1) and (1, 1, 1), and each corner that lands
            // inside hitArea updates hit.
            float diamiter = _dataSource.Diameter;
            Vector3 v = _dataSource.Center;
            v.X -= diamiter / 2;
            v.Y -= diamiter / 2;
            v.Z -= diamiter / 2;
            Vector3 p;
            viewPort.Project(ref v, ref matLocalToScreen, out p);
            if (hitArea.IsHit(p.X, p.Y))
            {
                hit.Update(p);
            }

            v.X += diamiter;
            v.Y += diamiter;
            v.Z += diamiter;
            viewPort.Project(ref v, ref matLocalToScreen, out v);
            if (hitArea.IsHit(v.X, v.Y))
            {
                hit.Update(v);
            }
        }
	}
}
