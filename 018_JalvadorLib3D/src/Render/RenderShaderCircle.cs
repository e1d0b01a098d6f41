using System.Runtime.CompilerServices;
using Jalvador.Lib3D.Model;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// Circle drawn by a shader on a single instanced quad.
	/// </summary>
	public class RenderShaderCircle : RenderTarget, IHitTest
	{
		/// <summary>
		/// A plane (4 vertices, 6 indices)
		/// </summary>
		private static PosOnly[] s_vertices = new[] 
		{
			new PosOnly {Position = new Vector3(-1, -1, 0)},
			new PosOnly {Position = new Vector3(-1,  1, 0)},
			new PosOnly {Position = new Vector3( 1, -1, 0)},
			new PosOnly {Position = new Vector3( 1,  1, 0)},
		};

		private static int[] s_indices = new[] {0, 1, 2, 1, 3, 2};

		private PrimitiveGenerator<PosOnly>.VerticesAndIndices _vertexData;
		private Circle _dataSource;
		private IRenderVertexBuffer _vertices;
		private IRenderIndexBuffer _indices;
		private IRenderVertexBuffer _instances;
		private IRenderVertexLayout _layout;
		private InstanceOffsetAndColor[] _offset = new InstanceOffsetAndColor[1];
		private Matrix _matLocalToWorld = Matrix.Identity;
		private int _dataModifiedID = -1;

		public RenderShaderCircle(Circle circle, I3DEngine engine) : base(engine)
		{
			if(circle == null) throw new System.ArgumentNullException(null, Localizable.StrSphereCannotBeNull);
			_dataSource = circle;
			_vertexData = new PrimitiveGenerator<PosOnly>.VerticesAndIndices("Shader Circle", s_vertices, s_indices);
		}

		public override ISpatialObject DataOrigin
		{
			get { return _dataSource; }
		}

		private void UpdateData()
		{
			if(_dataSource.WriteID != _dataModifiedID)
			{
				_dataModifiedID = _dataSource.WriteID;
				// The position of the sphere, in this case, the world position
				_offset[0].Offset = new Vector4(_dataSource.Center, _dataSource.Diameter / 2);
				// Center and radius are packed into one instance as (x, y, z, Diameter / 2), and
				// the buffer is refreshed only when WriteID changes.
				_instances.SetData(_offset, 0, 1);
			}
		}

		private void RenderInternal(DeviceState iheritedStates, RenderDevice d, ref Matrix matTransform)
		{
			UpdateData();
			d.RestoreStatesExcept(iheritedStates | DeviceState.WorldTransform);

			// No matter how big it really is, we want it to be 1 unit.
			// Note on scaling.  If you want it to non-uniformly scale, i.e no perfect sphere, then the formula for the 
			// center radius cannot be used and much more data has to be passed to the shader, as in what is considered 100% 
			// and how far along each axis it has to be on.
			d.WorldTransform = _matLocalToWorld * matTransform;

			_vertices.SetCurrent(0);
			_indices.SetCurrent();
			_instances.SetCurrent(1);
			_layout.SetCurrent();

			// One instance of the quad: 4 vertices and 6 indices give 2 triangles. The shader
			// works out the circle from the instance data.
			d.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, s_vertices.Length, 0, s_indices.Length / 3, 0, 1);
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			// smooth shading is required for this shader to work.
			if((inheritedStates & DeviceState.SmoothShading) == 0) fp.Device.SmoothShading = true;
			RenderInternal(inheritedStates | DeviceState.SmoothShading, fp.Device, ref matLocalToWorld);

			return inheritedStates;
		}

		public override void BuildRenderObjects()
		{
			if(_layout == null) _layout = Device.GetOrCreateVertexLayout<PosOnly, InstanceOffsetAndColor>("circlePP1C");

			// The hash code in the key gives each object its own dynamic instance buffer, because
			// the instance data differs for each circle.
			if(_instances == null) _instances = Device.GetOrCreateVertexBuffer("insb sphere shader " + ((uint)GetHashCode()));
			if(!_instances.IsBuilt) { _instances.BuildDynamic<InstanceOffsetAndColor>(1, false); _dataModifiedID = -1; }

			// The quad vertex and index buffers use fixed keys from _vertexData and may be shared
			// by every shader circle.
			if(_vertices == null) _vertices = Device.GetOrCreateVertexBuffer(_vertexData.VertexBufferKey);
			if(!_vertices.IsBuilt) _vertices.Build(_vertexData.Vertices, false);

			if(_indices == null) _indices = Device.GetOrCreateIndexBuffer(_vertexData.IndexBufferKey);
			if(!_indices.IsBuilt) _indices.Build(_vertexData.Indices);
		}

		public override void DestroyRenderObjects()
		{
			if(_layout   != null) { Device.Resources.ReleaseResourceObject(_layout);   _layout = null; }
			if(_vertices != null) { Device.Resources.ReleaseResourceObject(_vertices); _vertices = null; }
			if(_instances!= null) { Device.Resources.ReleaseResourceObject(_instances);_instances = null; }
			if(_indices  != null) { Device.Resources.ReleaseResourceObject(_indices);  _indices = null; }
		}

		#region Interface IHitTest

		public virtual bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
		{
			if(Hidden) return false;
			return false;
		}

		public virtual void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
		{
			if(Hidden) return;
			if(parms.Mode == HitMode.Object)
			{
				// In object mode the quad is drawn in a colour taken from this target, and
				// GlobalAmbient is kept so that the colour survives.
				device.GlobalAmbient = device.GetColorFromRenderTarget(this);
				RenderInternal(DeviceState.GlobalAmbient | DeviceState.SmoothShading, device, ref matLocalToWorld);
			}
			else
				RenderInternal(DeviceState.FillMode | ((device.Fill != RenderDevice.FillMode.Point) ? DeviceState.SmoothShading : DeviceState.None), device, ref matLocalToWorld);
		}

		public void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
		{
			if(Hidden) return;
			float rad = _dataSource.Diameter;
			Vector3 v = _dataSource.Center;
			// Only two opposite corners of the cube around the circle are projected: Center minus
			// and plus the radius on every axis. Here rad holds the full diameter.
			v.X -= rad / 2; v.Y -= rad / 2; v.Z -= rad / 2;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);
			v = _dataSource.Center;
			v.X += rad / 2; v.Y += rad / 2; v.Z += rad / 2;
			viewPort.Project(ref v, ref matLocalToScreen, out v);
			if(hitArea.IsHit(v.X, v.Y)) hit.Update(v);
		}

		#endregion
	}
}
