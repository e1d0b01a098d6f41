/*
 * Draws a circle as one instance of a four-vertex quad, passing the circle's center and radius to
 * the shader through a one-element per-instance buffer. BuildRenderObjects creates the layout,
 * instance, vertex and index buffers. UpdateData writes into the instance buffer, so it must run
 * after them. Render and RenderForHitTest both go through RenderInternal, which refreshes the
 * instance data when the WriteID changes, restores device states and issues the instanced draw.
 * Hit extents come from the circle's bounding cube, not from HitTest.
 */
namespace Jalvador.Lib3D.Render
{
	using System;
	using Jalvador.Lib3D.Model;
	using Jalvador.Lib3D.Properties;
	using SD = System.Drawing;
	using SDXGI = SharpDX.DXGI;
	using SDXDW = SharpDX.DirectWrite;
	using SDX = SharpDX;

	/// <summary>RenderShaderCircle renders a <see cref="Circle"/> data object.</summary>
	public class RenderShaderCircle: RenderTarget, IHitTest {
		PrimitiveGenerator<PosOnly>.VerticesAndIndices _vertexData;
		Circle _dataSource;
		IRenderVertexBuffer _vertices;
		IRenderIndexBuffer _indices;
		IRenderVertexBuffer _instances;
		IRenderVertexLayout _layout;
		InstanceOffsetAndColor[] _offset = new InstanceOffsetAndColor[1];
		/// <summary>
		/// Never reassigned in this class, so it stays identity and only the caller's transform is
		/// applied.
		/// </summary>
		SDX.Matrix _matLocalToWorld = SDX.Matrix.Identity;

		/// <summary>Constructor</summary>
		/// <param name="circle"><see cref="Circle"/> data this object takes topology information from.</param>
		/// <param name="device">The <see cref="RenderDevice"/> of this object.</param>
		/// <exception cref="System.ArgumentNullException">If param <paramref name="circle"/> is <c>null</c>.</exception>
		public RenderShaderCircle(Circle circle, RenderDevice device): base(device) {
			if(circle == null) throw new ArgumentNullException(null, Localizable.StrSphereCannotBeNull);
			_dataSource = circle;
			_vertexData = new PrimitiveGenerator<PosOnly>.VerticesAndIndices("Shader Circle",
				s_vertices, s_indices);
		}
		/// <summary>
		/// A square from -1 to 1 in the XY plane; the indices split it into two triangles.
		/// </summary>
		static PosOnly[] s_vertices = new PosOnly[] { 
			new PosOnly { Position = new SDX.Vector3(-1, -1, 0) },
			new PosOnly { Position = new SDX.Vector3(-1, 1, 0) },
			new PosOnly { Position = new SDX.Vector3(1, -1, 0) },
			new PosOnly { Position = new SDX.Vector3(1, 1, 0) },
		};
		static int[] s_indices = new int[] { 0, 1, 2,  1, 3, 2 };

		/// <inheritdoc />
		public override ISpatialObject DataOrigin { get { return _dataSource; } }

		/// <summary>
		/// Starts at -1 to force the first update, unless the WriteID is itself -1.
		/// </summary>
		int _dataModifiedID = -1;
		void UpdateData() {
			if(_dataSource.WriteID != _dataModifiedID) {
				_dataModifiedID = _dataSource.WriteID;
				// XYZ carries the center and W the radius. For example, center (1,2,3) with
				// diameter 4 gives (1,2,3,2).
				_offset[0].Offset = new SDX.Vector4(_dataSource.Center, _dataSource.Diameter / 2);
				_instances.SetData(_offset, 0, 1);
			}
		}

		void RenderInternal(DeviceState iheritedStates, RenderDevice d, ref SDX.Matrix matTransform) {
			UpdateData();
			// WorldTransform is left out of the restore because it is set on the next line.
			d.RestoreStatesExcept(iheritedStates | DeviceState.WorldTransform);
			d.WorldTransform = _matLocalToWorld * matTransform;
			_vertices.SetCurrent(0);
			_indices.SetCurrent();
			_instances.SetCurrent(1);
			_layout.SetCurrent();
			// Draws one instance of two triangles from the four quad vertices.
			d.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList,
				0, 0, s_vertices.Length, 0, s_indices.Length / 3, 0, 1);
		}

		/// <inheritdoc />
		public override DeviceState Render(IFrameParameters fp, ref SDX.Matrix matTransform, 
			DeviceState inheritedStates) 
		{
			if(Hidden) return inheritedStates;

			// Turns smooth shading on only when the caller has not already set it. The flag is
			// then passed on so that the restore step keeps it.
			if((inheritedStates & DeviceState.SmoothShading) == 0)
				fp.Device.SmoothShading = true;

			RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matTransform);

			return inheritedStates;
		}

		/// <inheritdoc />
		public override void BuildRenderObjects() {
			// vertex layout
			if(_layout == null) _layout = Device.GetOrCreateVertexLayout<PosOnly, InstanceOffsetAndColor>("circlePP1C");

			// instances: no real vertex data, but instance buffer may be added to this render object
			if(_instances == null) _instances = Device.GetOrCreateVertexBuffer(
				"insb sphere shader " + GetHashCode().ToString());
			// Makes room for exactly one instance; UpdateData fills it in.
			if(!_instances.IsBuilt) _instances.BuildDynamic<InstanceOffsetAndColor>(1);

			// vertices
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
			if(!_vertices.IsBuilt) _vertices.Build(_vertexData.Vertices, false);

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
				// Object mode paints the circle in a color tied to this render target. Leaving
				// GlobalAmbient out of the restore keeps that color.
				device.GlobalAmbient = (SDX.Color4)device.GetColorFromRenderTarget(this);
				RenderInternal(DeviceState.GlobalAmbient | DeviceState.SmoothShading, device, ref matLocalToWorld);
			} else {
				// Other modes keep the current fill mode, and also keep the point size unless the
				// fill mode is Point.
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
			// r holds the diameter, so each corner lies r/2 from the center on every axis. For
			// example, diameter 2 at the origin gives corners (-1,-1,-1) and (1,1,1).
			var o = _dataSource.Center;
			var v = o;
			v.X -= r / 2;
			v.Y -= r / 2;
			v.Z -= r / 2;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			// Only corners whose projection falls inside the hit area widen the hit extents.
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);

			// Adding half the diameter to the center gives the maximum corner.
			v = o;
			v.X += r / 2;
			v.Y += r / 2;
			v.Z += r / 2;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);
		}
	} // RenderShaderCircle
} // Jalvador.Lib3D.Render
