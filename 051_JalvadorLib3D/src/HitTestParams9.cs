/*
 * Reads the Direct3D 9 hit-test render target back into system memory and decodes each 32-bit
 * pixel into a depth or a color by the surface's channel order. HitTestParams9 keeps the
 * RenderDevice9 so InitMap can build a Map9, whose constructor does the lock, copy and unlock. An
 * unsupported format or empty rectangle skips the readback and leaves _mapFormat at its default,
 * so decoding falls through to float.MaxValue and InvalidColor.
 */
using SharpDX;
using SharpDX.Direct3D9;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	internal class HitTestParams9 : HitTestParams
	{
		class Map9 : Map<uint>
		{
			private Format _mapFormat;

			public Map9(HitTestParams9 params9) :
				base(params9)
			{
				var surface = params9._device9.GetHitTestRenderTarget();
				var desc = surface.Description;
				// Only 8-bit-per-channel 32-bit formats fit the one-uint-per-pixel map.
				if (desc.Format != Format.A8R8G8B8 &&
					desc.Format != Format.X8R8G8B8 &&
					desc.Format != Format.A8B8G8R8 &&
					desc.Format != Format.X8B8G8R8)
					return;

				InitRect(desc.Width, desc.Height);

				var rect = Rect;
				if (rect.Width <= 0 || rect.Height <= 0)
					return;

				// when rect is empty, cause crash
				DataStream stream;
				var sysBits = surface.LockRectangle(rect, LockFlags.ReadOnly, out stream);
				// Rows are copied using Pitch, which can exceed Width times four because of row
				// padding.
				CopyMapData(stream, 0, 0, rect.Width, rect.Height, sysBits.Pitch);
				stream.Close();
				stream.Dispose();
				surface.UnlockRectangle();

				// Set only after a successful copy, since the decode switches rely on it.
				_mapFormat = desc.Format;
			}

			protected override float RawToDepth(uint color)
			{
				switch (_mapFormat)
				{
					case Format.A8R8G8B8:
					case Format.X8R8G8B8:
						// The final flag tells ColorToDepth which channel order the pixel uses.
						return ColorToDepth(color, false);
					case Format.A8B8G8R8:
					case Format.X8B8G8R8:
						return ColorToDepth(color, true);
				}

				return float.MaxValue;
			}

			protected override Color RawToColor(uint raw)
			{
				switch (_mapFormat)
				{
					case Format.A8R8G8B8:
					case Format.X8R8G8B8:
						return Color.FromBgra(raw);
					case Format.A8B8G8R8:
					case Format.X8B8G8R8:
						return Color.FromRgba(raw);
				}

				return InvalidColor;
			}
		}

		RenderDevice9 _device9;
		public HitTestParams9(HitMode mode, RenderDevice9 device, Vector2 ptWnd, int wndAreaRadius,
			float pixelToWorldScale, TraverseContentDelegate filter)
			: base(mode, device, ptWnd, wndAreaRadius, pixelToWorldScale, filter)
		{
			_device9 = device;
		}

		#region Override function

		public override void InitMap()
		{
			_map = new Map9(this);
		}

		#endregion
	}
}
