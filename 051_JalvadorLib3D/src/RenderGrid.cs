using System;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Класс, предназначенный для визуализации координатной сетки на развертке.
	/// </summary>
	public class RenderGrid : RenderTarget
	{
		private readonly int _numX;
		private readonly int _numY;
		private readonly PosAndNormal[] _data;
		private IRenderVertexBuffer _vertices;
		private Material _material = new Material { Emissive = SharpDX.Color3.White, Alpha = 1f };

		/// <summary>
		/// Цвет сетки.
		/// </summary>
		public SharpDX.Color4 Color
		{
			get { return new SharpDX.Color4(_material.Emissive, _material.Alpha);}
			set
			{
				_material.Emissive = (SharpDX.Color3)value;
				_material.Alpha = value.Alpha;
			} 
		}

		/// <summary>
		/// Инициализует новый экземпляр класса <see cref="RenderGrid"/> .
		/// </summary>
		/// <param name="device">Устройство рисования.</param>
		/// <param name="numX">Количество делений по оси U.</param>
		/// <param name="numY">Количество делений по оси V.</param>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public RenderGrid(RenderDevice device, int numX, int numY)
			: base(device)
		{
			if (0 >= numX) throw new ArgumentOutOfRangeException("numX");
			if (0 >= numY) throw new ArgumentOutOfRangeException("numY");
			_numX = numX;
			_numY = numY;
			int cnt = 0;
			// Each of the numX+1 and numY+1 lines needs two endpoints, e.g. numX=2, numY=3 gives
			// 2*(2+3+2)=14 vertices.
			_data = new PosAndNormal[2 * (numX + numY + 2)];
			// Horizontal lines at V = i/numX running from U 0 to 1, including both edges; e.g.
			// numX=4 gives V 0, 0.25, 0.5, 0.75, 1.
			for (int i = 0; i <= numX; ++i)
			{
				var pos = (float) i/numX;
				_data[cnt++] = new PosAndNormal { Position = new SharpDX.Vector3(0, pos, 0) };
				_data[cnt++] = new PosAndNormal { Position = new SharpDX.Vector3(1, pos, 0) };
			}
			// Vertical lines at U = i/numY running from V 0 to 1.
			for (int i = 0; i <= numY; ++i)
			{
				var pos = (float) i/numY;
				_data[cnt++] = new PosAndNormal { Position = new SharpDX.Vector3(pos, 0, 0) };
				_data[cnt++] = new PosAndNormal { Position = new SharpDX.Vector3(pos, 1, 0) };
			}
		}

		public override ISpatialObject DataOrigin
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Визуализвация объекта
		/// </summary>
		/// <param name="fp">The fp.</param>
		/// <param name="matLocalToWorld">The mat local to world.</param>
		public override DeviceState Render(IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			var device = fp.Device;
			// Blending is switched on only for partial transparency, and the blend state is added
			// to the inherited set only in that case.
			bool withBlending = _material.Alpha != 1;
			inheritedStates |= DeviceState.Material | DeviceState.WorldTransform;
			if(withBlending) inheritedStates |= DeviceState.BlendState;
			// Restores every state except those this grid sets itself, so that states left from
			// earlier draws do not leak in.
			device.RestoreStatesExcept(inheritedStates);
			_vertices.SetCurrent(0);
			device.WorldTransform = matLocalToWorld;
			device.Material = _material;
			if (withBlending)
			{
				device.BlendState = device.StockBlendEnable;
			}
			// Every pair of vertices forms one line, so the primitive count is half the vertex
			// count.
			device.DrawPrimitives(RenderDevice.PrimitiveType.LineList, 0, _data.Length/2);
			return inheritedStates;
		}

		/// <summary>
		/// Builds the grid's vertex buffer.
		/// </summary>
		public override void BuildRenderObjects()
		{
			if (_vertices == null)
			{
				// The key depends only on the division counts, so grids with the same counts share
				// one vertex buffer on the device.
				string key = string.Format("vb grid {0}x{1}", _numX, _numY);
				_vertices = Device.GetOrCreateVertexBuffer(key);
			}

			// A shared buffer may have been built already by another grid with the same key.
			if(!_vertices.IsBuilt) _vertices.Build(_data);
		}

		/// <summary>
		/// Releases the grid's vertex buffer.
		/// </summary>
		public override void DestroyRenderObjects()
		{
			if (_vertices != null)
			{
				Device.Resources.ReleaseResourceObject(_vertices);
				_vertices = null;
			}
		}
	}


}
