/*
 * Draws a cube-mapped background around the viewer. SetTexture loads a cube texture from a file or
 * drops it, BuildRenderObjects uploads one shared cube of 34 strip vertices, and Render draws that
 * cube only while a texture is loaded. View and projection are rebuilt only when the camera's
 * WriteId changes, and the cube is drawn with depth writes off and no culling.
 */
using System.IO;
using System.Runtime.CompilerServices;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public class RenderCubeMap : RenderTarget
	{
		private IRenderVertexBuffer _vbCube;
		private IRenderTexture _texCubeMap;
		private Matrix _view;
		private Matrix _proj;
		private int _lastCameraId = -1;

		public RenderCubeMap(I3DEngine engine)
			: base(engine)
		{}

		public override ISpatialObject DataOrigin
		{
			get { return null; }
		}

		public void SetTexture(string textureName)
		{
			// An empty name or a missing file removes the current texture, which turns drawing
			// off.
			if(string.IsNullOrEmpty(textureName) || !File.Exists(textureName))
			{
				Utilities.Dispose(ref _texCubeMap);
				return;
			}

			_texCubeMap = Device.GetOrCreateTexture(textureName);
			_texCubeMap.Load(textureName, Device.settings.UseSRgb, true);
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			if(_texCubeMap != null)
			{
				RenderDevice dev = fp.Device;
				// Each state in this list is assigned just below, so it is left out of the
				// restore.
				dev.RestoreStatesExcept(DeviceState.DepthStencilState | DeviceState.FillMode | DeviceState.SmoothShading | DeviceState.Cull |
					DeviceState.ViewTransform | DeviceState.ProjectionTransform | DeviceState.TextureCubeMap);

				UpdateTransforms(fp.CameraParameters);

				dev.ViewTransform = _view;
				dev.ProjectionTransform = _proj;
				dev.Fill = RenderDevice.FillMode.Solid;
				// No culling, because the cube's faces are seen from inside.
				dev.Cull = RenderDevice.CullMode.None;
				// Depth writes are off so the background never hides geometry drawn after it.
				dev.DepthStencilState = dev.StockDepthAndWriteDisable;
				dev.SmoothShading = true;
				dev.SetTexture(7, _texCubeMap);

				_vbCube.SetCurrent(0);
				// Repeated vertices in the strip make degenerate triangles that join one face to
				// the next without showing.
				dev.DrawPrimitives(RenderDevice.PrimitiveType.TriangleStrip, 0, s_numStrips);
			}

			return inheritedStates;
		}

		private void UpdateTransforms(ICameraParameters cp)
		{
			if(cp.WriteId != _lastCameraId)
			{
				_lastCameraId = cp.WriteId;

				Size2 viewSize = cp.ViewSize;
				float w = viewSize.Width;
				float h = viewSize.Height;
				// The aspect is normalized so the longer side is 1; a 1920x1080 view gives w = 1
				// and h = 0.5625.
				if(w > h) { h /= w;	w = 1; }
				else { w /= h; h = 1; }

				_view = cp.GetFrontMatrix(true) * cp.Rotation * Matrix.LookAtRH(Vector3.Zero, -Vector3.UnitZ, Vector3.UnitY);
				// Near 0.5 and far 2 bracket the unit cube seen from its center: its face centers
				// lie 1 away and its corners about 1.73.
				_proj = Matrix.PerspectiveRH(w, h, 0.5f, 2.0f);
			}
		}

		public override void BuildRenderObjects()
		{
			if(_vbCube == null) _vbCube = Device.GetOrCreateVertexBuffer("vb cube map");
			if(!_vbCube.IsBuilt) _vbCube.Build(s_verticesCube, true, "cubemap");
		}

		public override void DestroyRenderObjects()
		{
			if(_vbCube != null) { Device.Resources.ReleaseResourceObject(_vbCube); _vbCube = null;	}
		}

		public override void Dispose()
		{
			DestroyRenderObjects();
			// Releases the shared vertex buffer before the base cleanup.
			base.Dispose();
		}
		private static PosOnly[] s_verticesCube = new PosOnly[]
		{
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(-1.0f, 1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, -1.0f)},
			new PosOnly{Position = new Vector3(1.0f, -1.0f, 1.0f)},
			new PosOnly{Position = new Vector3(1.0f, 1.0f, 1.0f)},
		};
		/// <summary>
		/// A triangle strip of n vertices yields n - 2 triangles, so 34 vertices give 32.
		/// </summary>
		private static int s_numStrips = s_verticesCube.Length - 2;
	}
}
