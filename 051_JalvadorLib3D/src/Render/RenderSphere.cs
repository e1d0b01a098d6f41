/*
 * Draws a Sphere in one of three topologies. UV and Ico meshes come from generators. A shader quad
 * is drawn as one instance whose center and radius come from a per-instance buffer. The
 * constructor picks the mesh from the topology, and _isShader then decides in later methods which
 * buffers are built, how UpdateData passes position and size, and which draw call is used.
 * UpdateData runs inside RenderInternal only when the sphere's WriteID changes, which happens on
 * every set of Center or Diameter. BuildRenderObjects must run first.
 */
using System;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Properties;
using SD = System.Drawing;
using SDXGI = SharpDX.DXGI;
using SDXDW = SharpDX.DirectWrite;
using SDX = SharpDX;
using System.Linq;

namespace Jalvador.Lib3D.Render {
	/// <summary>RenderSphere renders a <see cref="Sphere"/> data object.</summary>
	public class RenderSphere<TVertex> : RenderTarget, IHitTest where TVertex : struct, IVertexAccessor {
		int _segments;
		PrimitiveGenerator<TVertex>.VerticesAndIndices _vertexData;
		Sphere _dataSource;
		bool _isShader;
		IRenderVertexBuffer _vertices;
		IRenderIndexBuffer _indices;
		IRenderVertexBuffer _instances;
		IRenderVertexLayout _layout;
		InstanceOffset[] _offset = new InstanceOffset[1];
		SDX.Matrix _matLocalToWorld = SDX.Matrix.Identity;

		/// <summary>Constructor</summary>
		/// <param name="sphere"><see cref="Sphere"/> data this object takes topology information from.</param>
		/// <param name="format">Vertex mask for the underlying mesh.</param>
		/// <param name="device">The <see cref="RenderDevice"/> of this object.</param>
		/// <exception cref="ArgumentNullException">If param <paramref name="sphere"/> is <c>null</c>.</exception>
		public RenderSphere(Sphere sphere, FaceList.Format format, RenderDevice device) : base(device) {
			if (sphere == null) throw new ArgumentNullException(null, Localizable.StrSphereCannotBeNull);
			_dataSource = sphere;
			_segments = sphere.Segments;
			// Stored once so later methods branch on a flag instead of comparing the topology
			// again.
			_isShader = sphere.Topology == SphereTopology.Shader;

			switch (sphere.Topology) {
				case SphereTopology.UV:
					// Meshes are requested by vertex format and segment count through GetOrCreate.
					_vertexData = PrimitiveGenerator<TVertex>.UVShpereGenerator.GetOrCreate(format, _segments);
					break;
				case SphereTopology.Ico:
					_vertexData = PrimitiveGenerator<TVertex>.GeoShpereGenerator.GetOrCreate(format, _segments);
					break;
				case SphereTopology.Shader:
					_vertexData = new PrimitiveGenerator<TVertex>.VerticesAndIndices("Shader Sphere",
						s_sphereShaderVertices, s_sphereShaderIndices);
					break;
				default:
					// Any topology other than the three handled here is rejected at construction.
					throw new ArgumentException(Localizable.StrUnknownSphereTopology);
			}
		}
		/// <summary>
		/// The same screen-facing square as in the shader circle: -1 to 1 in XY, split into two
		/// triangles by the indices.
		/// </summary>
		static TVertex[] s_sphereShaderVertices = new TVertex[] { 
			new TVertex { Position = new SDX.Vector3(-1, -1, 0) },
			new TVertex { Position = new SDX.Vector3(-1, 1, 0) },
			new TVertex { Position = new SDX.Vector3(1, -1, 0) },
			new TVertex { Position = new SDX.Vector3(1, 1, 0) },
		};
		static int[] s_sphereShaderIndices = new int[] { 0, 1, 2,  1, 3, 2 };

		/// <inheritdoc />
		public override ISpatialObject DataOrigin { get { return _dataSource; } }

		/// <summary>
		/// Starts at -1 to force the first update; Sphere's WriteID starts at 0 and only counts up.
		/// </summary>
		int _dataModifiedID = -1;
		void UpdateData() {
			if (_dataSource.WriteID != _dataModifiedID) {
				_dataModifiedID = _dataSource.WriteID;
				if (_isShader) {
					// Shader path: XYZ is the center and W the radius, so diameter 3 at (1,0,0)
					// gives (1,0,0,1.5). The world matrix stays identity here.
					_offset[0].Offset = new SDX.Vector4(_dataSource.Center, _dataSource.Diameter / 2);
					_instances.SetData(_offset, 0, 1);
				} else {
					// Mesh path: a uniform scale by the diameter with the center as translation.
					// For example, diameter 3 at (1,0,0) scales by 3 and then moves by (1,0,0).
					_matLocalToWorld = SDX.Matrix.Scaling(_dataSource.Diameter);
					_matLocalToWorld.TranslationVector = _dataSource.Center;
				}
			}
		}

		void RenderInternal(DeviceState iheritedStates, RenderDevice d, ref SDX.Matrix matTransform) {
			UpdateData();
			d.RestoreStatesExcept(iheritedStates | DeviceState.WorldTransform);
			d.WorldTransform = _matLocalToWorld * matTransform;
			_vertices.SetCurrent(0);
			_indices.SetCurrent();
			if (_isShader) {
				_instances.SetCurrent(1);
				_layout.SetCurrent();
				// Draws one instance of two triangles.
				d.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList,
					0, 0, s_sphereShaderVertices.Length, 0, s_sphereShaderIndices.Length / 3, 0, 1);
			} else {
				// The triangle count is the index count divided by three.
				d.DrawIndexedPrimitive(RenderDevice.PrimitiveType.TriangleList, 0, 0,
					_vertexData.Vertices.Length, 0, _vertexData.Indices.Length / 3);
			}
		}

		/// <inheritdoc />
		public override DeviceState Render(IFrameParameters fp, ref SDX.Matrix matTransform, 
			DeviceState inheritedStates) 
		{
			if(Hidden) return inheritedStates;

			// Turns smooth shading on only when it is not inherited. The flag is then passed on so
			// that the restore keeps it.
			if((inheritedStates & DeviceState.SmoothShading) == 0)
				fp.Device.SmoothShading = true;

			RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matTransform);

			return inheritedStates;
		}

		/// <inheritdoc />
		public override void BuildRenderObjects() {
			// vertex layout
			if (_isShader) {
				// This layout pairs per-vertex positions with per-instance offsets and is needed
				// only by the instanced draw.
				if(_layout == null) {
					_layout = Device.GetOrCreateVertexLayout<PosOnly, InstanceOffset>("spherePP1");
				}
			}

			// instances: no real vertex data, but instance buffer may be added to this render object
			if (_isShader) {
				if (_instances == null) _instances = Device.GetOrCreateVertexBuffer(
					"insb sphere shader " + GetHashCode().ToString());
				// A single dynamic instance slot, filled in by UpdateData.
				if (!_instances.IsBuilt) _instances.BuildDynamic<InstanceOffset>(1);
			}

			// vertices
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
			if(!_vertices.IsBuilt) _vertices.Build(_vertexData.Vertices, !_isShader);

			// indices
			if(_indices == null) _indices = Device.GetOrCreateIndexBuffer(_vertexData.IndexBufferKey);
			if(!_indices.IsBuilt) _indices.Build(_vertexData.Indices);
		}
		/// <inheritdoc />
		public override void DestroyRenderObjects() {
			if(_layout != null) { 
				Device.Resources.ReleaseResourceObject(_layout);
				_layout = null;
			}
			if(_vertices != null) { 
				Device.Resources.ReleaseResourceObject(_vertices);
				_vertices = null;
			}
			if(_instances != null) { 
				Device.Resources.ReleaseResourceObject(_instances);
				_instances = null;
			}
			if(_indices != null) { 
				Device.Resources.ReleaseResourceObject(_indices);
				_indices = null;
			}
		}

		/// <inheritdoc />
		public virtual bool HitTest(HitTestParams parms, ref SDX.Matrix matLocalToScreen, HitResult hit) {
			return Hidden && false; // to avoid warning
			// hit extent is composed by UpdateHitExtents
		}
		/// <inheritdoc />
		public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, 
			ref SDX.Matrix matLocalToWorld) 
		{
			if(Hidden) return;

			if(parms.Mode == HitMode.Object) {
				// Object mode paints the sphere in a color tied to this render target, and
				// GlobalAmbient is left out of the restore so the color is kept.
				device.GlobalAmbient = (SDX.Color4)device.GetColorFromRenderTarget(this);
				RenderInternal(DeviceState.GlobalAmbient | DeviceState.SmoothShading, device, ref matLocalToWorld);
			} else {
				// Other modes keep the fill mode, plus the point size unless the fill mode is
				// Point.
				var iheritedStates = DeviceState.FillMode | DeviceState.SmoothShading;
				if(device.Fill != RenderDevice.FillMode.Point) iheritedStates |= DeviceState.PointSize;
				RenderInternal(iheritedStates, device, ref matLocalToWorld);
			}
		}
		/// <inheritdoc />
		public void UpdateHitExtents(Extents2D hitArea, ref SDX.Viewport viewPort, 
			ref SDX.Matrix matLocalToScreen, Extents3D hit) 
		{
			if(Hidden) return;
			// update extents with the two opposite corners of the bounding cube
			var r = _dataSource.Diameter;
			// r holds the diameter, so the minimum corner lies r/2 below the center on each axis.
			var o = _dataSource.Center;
			var v = o;
			v.X -= r / 2;
			v.Y -= r / 2;
			v.Z -= r / 2;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			// Only a corner whose projection falls inside the hit area widens the hit extents.
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);

			v.X += r;
			v.Y += r;
			v.Z += r;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);
		}
	} // RenderSphere
} // Jalvador.Lib3D.Render
