using SharpDX;

namespace Jalvador.Lib3D.Render
{
	/// Use this RenderTarget if you want to draw a pixel with color directly on the screen.
	/// The RenderTarget Position of such an object is in the vertice itself.
	public class RenderPixel : RenderTarget
	{
		PosAndColor[] _vertex = new PosAndColor[] { new PosAndColor() { Color = (ColorBGRA)Color.Green } };
		public RenderPixel(I3DEngine engine)
			: base(engine)
		{
		}

		///Scren X,Y. Choose a spot on the screen.
		public void SetPos(int wndX, int wndY)
		{
			_vertex[0].Position.X = wndX;
			_vertex[0].Position.Y = wndY;
		}

		public Vector2 Position
		{
			get { return new Vector2(_vertex[0].Position.X, _vertex[0].Position.Y); }
			set
			{
				_vertex[0].Position.X = value.X;
				_vertex[0].Position.Y = value.Y;
			}
		}
		public Color Color
		{
			get { return (Color)_vertex[0].Color; }
			set { _vertex[0].Color = (ColorBGRA)value; }
		}

        public override ISpatialObject DataOrigin { get { return null; } }

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			if (Hidden)
				return inheritedStates;

			//Set device as No DepthTest; identity view; orthographic screen projection.
			RenderDevice device = fp.Device;
			device.RestoreStatesExcept(DeviceState.DepthStencilState | DeviceState.LightingEnable |
				DeviceState.WorldTransform | DeviceState.ViewTransform | DeviceState.ProjectionTransform);
			var vp = device.Viewport;
			// A half-pixel shift is added unless the device already centers pixels, so the point
			// lands on the intended pixel.
			device.WorldTransform = Device.IsPixelCentered ? Matrix.Identity : Matrix.Translation(0.5f, 0.5f, 0);
			device.ViewTransform = Matrix.Identity;
			// Origin is top-left with y pointing down, matching window coordinates.
			device.ProjectionTransform = Matrix.OrthoOffCenterRH(0, vp.Width, vp.Height, 0, 0, 1);
			device.DefaultDepthStencilState = device.StockDepthAndWriteDisable;
			device.LightingEnable = false;
			device.DrawUserPrimitives(RenderDevice.PrimitiveType.PointList, 1, _vertex);
			return inheritedStates;
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
