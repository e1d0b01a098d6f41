/*
 * Answers hit-test queries (depth at a pixel, depth match of a 3D point, object under the cursor)
 * from a small window-space buffer read back around the hit position. A subclass implements
 * InitMap to create a Map, which sizes its rectangle with InitRect and fills it with CopyMapData.
 * Until then _map is null, and the public methods return false, InvalidDepth or null. The Map<T>
 * subclasses choose the raw pixel type and how it becomes a depth or a color. The object lookup
 * maps a sampled color back to a render target through the device.
 */
using SharpDX;
using System;
using System.Diagnostics.CodeAnalysis;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Render.D3D9;

namespace Jalvador.Lib3D
{
	public abstract class HitTestParams
	{
		#region Variables

		private RenderDevice _device;

		public readonly HitMode Mode;
		
		public readonly Vector2 HitWndPos;
		public readonly int HitWndAreaRadius;

		public readonly Viewport ViewPort;
		public readonly float PixelToWorldScale;

		public TraverseContentDelegate Filter;

		protected Map _map;

		#endregion Variables

		#region Class methods
		/// <summary>
		/// Returned by GetColor outside the map rectangle, and never resolved to an object by
		/// GetObject.
		/// </summary>
		public static readonly Color InvalidColor = new Color(0, 0, 0, 64);

		/// <summary>
		/// Equals 2^-24, one step of the 24-bit depth scale that ColorToDepth divides by 0x1000000.
		/// </summary>
		public const float depthTestEpsilon = (1F / 16777216F);
		public const float InvalidDepth = Single.MaxValue;

		public abstract void InitMap();
		protected abstract class Map
		{
			#region Member variables
			protected HitTestParams _params;
			protected Rectangle Rect;
			#endregion

			public abstract float GetDepth(int x, int y);
			public abstract Color GetColor(int x, int y);

			public abstract void DbgMapToTexture(RenderImage ri);
			public abstract void DbgMapToPixels(RenderPixel[] pixels);

			#region Methods
			public Map(HitTestParams @params)
			{
				_params = @params;
			}

			/// <summary>
			/// Truncates the point to a pixel and accepts a match at that pixel or any of its eight
			/// neighbours. Neighbours outside the rectangle give InvalidDepth, which no finite Z
			/// matches within the epsilon.
			/// </summary>
			public bool DepthTest(float X, float Y, float Z)
			{
				int ix = (int)X;
				int iy = (int)Y;

				return   HitTestParams.WithinDepthEpsilon(GetDepth(ix, iy), Z) 
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix - 1, iy), Z) 
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix + 1, iy), Z) 
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix, iy - 1), Z) 
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix, iy + 1), Z)
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix - 1, iy - 1), Z)
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix + 1, iy - 1), Z)
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix - 1, iy + 1), Z)
						|| HitTestParams.WithinDepthEpsilon(GetDepth(ix + 1, iy + 1), Z);
			}

			public IRenderTarget GetObject()
			{
				int ix = (int)_params.HitWndPos.X;
				int iy = (int)_params.HitWndPos.Y;

				// Tries the centre pixel first, then the four edge neighbours, then the diagonals,
				// and the first hit wins.
				return GetObject(ix, iy) 
					?? GetObject(ix - 1, iy) 
					?? GetObject(ix + 1, iy) 
					?? GetObject(ix, iy - 1) 
					?? GetObject(ix, iy + 1) 
					?? GetObject(ix - 1, iy - 1) 
					?? GetObject(ix + 1, iy - 1) 
					?? GetObject(ix - 1, iy + 1) 
					?? GetObject(ix + 1, iy + 1);
			}

			private IRenderTarget GetObject(int x, int y)
			{
				var c = GetColor(x, y);
				return (c != InvalidColor) ? _params._device.GetRendererTargetFromColor(c) : null;
			}
			#endregion
		}
		
		protected abstract class Map<T> : Map where T : struct
		{
			#region Member variables
			public T[] _map;
			#endregion

			#region Methods

			protected abstract float RawToDepth(T raw);
			protected abstract Color RawToColor(T raw);

			public Map(HitTestParams @params) : base(@params)
			{ }

			/// <summary>
			/// Clips a (2r+1)-square around the hit position to the surface. Example: position
			/// (1,10), r=3, width 4 gives X=-2, W=7; the left clip makes X=0, W=5; Right=5&gt;4
			/// trims W to 4. If nothing remains, _map is not allocated.
			/// </summary>
			public void InitRect(int width, int height)
			{
				int ar = _params.HitWndAreaRadius;

				Rect.X = (int)_params.HitWndPos.X - ar;
				Rect.Y = (int)_params.HitWndPos.Y - ar;
				Rect.Width = 2 * ar + 1;
				Rect.Height = 2 * ar + 1;

				if (Rect.X < 0)
				{
					Rect.Width += Rect.X;
					Rect.X = 0;
				}

				if (Rect.Y < 0)
				{
					Rect.Height += Rect.Y;
					Rect.Y = 0;
				}

				if (Rect.Right > width)
					Rect.Width -= Rect.Right - width;

				if (Rect.Bottom > height)
					Rect.Height -= Rect.Bottom - height;

				if ((Rect.Width <= 0) || (Rect.Height <= 0))
					return;

				_map = new T[Rect.Width * Rect.Height];
			}

			/// <summary>
			/// Seeks to each source row via pitch, taking 4 bytes per pixel for the X offset, and
			/// packs W elements per row contiguously into _map. W should equal Rect.Width for
			/// GetDepth indexing to match.
			/// </summary>
			public void CopyMapData(DataStream stream, int X, int Y, int W, int H, int pitch)
			{
				for (int yy = 0; yy < H; yy++)
				{
					stream.Seek((yy + Y) * pitch + X * 4, System.IO.SeekOrigin.Begin);
					stream.ReadRange<T>(_map, yy * W, W);
				}
			}

			public override float GetDepth(int x, int y)
			{
				// Coordinates are window-space; outside the clipped rectangle the result is
				// InvalidDepth, not an exception.
				if ((x < Rect.X) || (x >= Rect.Right) || (y < Rect.Y) || (y >= Rect.Bottom))
					return InvalidDepth;

				x -= Rect.X;
				y -= Rect.Y;

				float mapDepth = RawToDepth(_map[x + Rect.Width * y]);

				return mapDepth;
			}

			public override Color GetColor(int x, int y)
			{
				if ((x < Rect.X) || (x >= Rect.Right) || (y < Rect.Y) || (y >= Rect.Bottom))
					return HitTestParams.InvalidColor;

				x -= Rect.X;
				y -= Rect.Y;

				Color mapColor = RawToColor(_map[x + Rect.Width * y]);

				return mapColor;
			}

			public override void DbgMapToTexture(RenderImage ri)
			{
				var tex = ri.Texture;

				if (tex == null)
					ri.Texture = tex = ri.Device.GetOrCreateTexture("HitTest debug texture");

				// Recreates the texture only when its size differs from the rectangle, so repeated
				// calls reuse it.
				if ((tex.Width != Rect.Width) || (tex.Height != Rect.Height))
				{
					tex.Dispose();
					tex.CreateDynamic(Rect.Width, Rect.Height);
				}

				int count = Rect.Width * Rect.Height;
				uint[] rgba = new uint[count];

				int i;
				for (i = 0; i < count; i++)
					rgba[i] = (uint)RawToColor(_map[i]).ToBgra();

				var hitSpot = new Point((int)_params.HitWndPos.X, (int)_params.HitWndPos.Y);

				int yy, xx;
				uint pt;
				for (yy = 0; yy < Rect.Height; yy++)
					for (xx = 0; xx < Rect.Width; xx++)
					{
						pt = rgba[yy * Rect.Width + xx];

						// The pixel under the hit position is overwritten with a fixed marker
						// value.
						if ((xx == hitSpot.X - Rect.X) && (yy == hitSpot.Y - Rect.Y))
							pt = 0xFFFF00FF;
							
						rgba[yy * Rect.Width + xx] = pt;
					}

				DumpArrayMap(rgba, Rect.Width, Rect.Height);

				// Add orientation hints!
				rgba[0] = 0xFF00FFFF; //top-left
				// The four corner pixels get distinct fixed values after the dump, so the dump
				// shows unmarked corners.
				rgba[Rect.Width - 1] = 0xFF000F0F; // top-right
				rgba[Rect.Height * Rect.Width - 1] = 0xFF0F0F00; // bottom-right
				rgba[Rect.Height * Rect.Width  - Rect.Width] = 0xFF0F000F; // bottom-left


				tex.SetData(rgba, 0, Rect.Width, Rect.Width, Rect.Height);

				// Places the debug image at the rectangle's window position so it overlays the
				// sampled area.
				ri.Position = new Vector2(Rect.X, Rect.Y);
			}

			public static void DumpArrayMap(uint[] map, int w, int h)
			{
				var sb = new System.Text.StringBuilder(256);
				for (int yy = 0; yy < h; yy++)
				{
					for (int xx = 0; xx < w; xx++)
					{
						sb.Append(map[yy * w + xx].ToString("X8"));
						sb.Append(',');
					}

					sb.Clear();
				}
			}

			/// <summary>
			/// Three exact values are special-cased before decoding: 0 gives 0, 0x7F000000 gives 1,
			/// 0x40000000 gives InvalidDepth. Otherwise the low 24 bits become a depth in [0,1).
			/// With swapRB, 0x00112233 is reordered to 0x332211 before dividing.
			/// </summary>
			protected static float ColorToDepth(uint color, bool swapRB)
			{
				if (color == 0x00000000)
					return 0;

				if (color == 0x7F000000) // invalid
					return 1;

				if (color == 0x40000000) // invalid
					return InvalidDepth;

				if (swapRB)
				{
					var r = ((color & 0x00FF0000) >> 16);
					var g = (color & 0x0000FF00);
					var b = ((color & 0x000000FF)) << 16;

					return (b | g | r) / (float)0x1000000;
				}

				return (color & 0x00FFFFFF) / (float)0x1000000;
			}

			/// <summary>
			/// The pixels array must hold at least Rect.Width*Rect.Height entries, each positioned
			/// at its window coordinate.
			/// </summary>
			public override void DbgMapToPixels(RenderPixel[] pixels)
			{
				int curPixel = 0;
				for (int yy = 0; yy < Rect.Height; yy++)
				{
					for (int xx = 0; xx < Rect.Width; xx++)
					{
						var color = RawToColor(_map[yy * Rect.Width + xx]);

						pixels[curPixel].Color = color;
						pixels[curPixel].Position = new Vector2(Rect.X + xx, Rect.Y + yy);

						curPixel++;
					}
				}
			}
			#endregion
		}
		#endregion

		#region Construction
		
		public HitTestParams(
			HitMode mode, 
			RenderDevice device, 
			Vector2 ptWnd, 
			int wndAreaRadius,
			float pixelToWorldScale, 
			TraverseContentDelegate filter)
        {
			Mode = mode;
			_device = device;
			// The viewport is copied once here, so later viewport changes on the device are not
			// reflected.
			ViewPort = device.Viewport;
			HitWndPos = ptWnd;
			HitWndAreaRadius = wndAreaRadius;
			PixelToWorldScale = pixelToWorldScale;
			Filter = filter;
        }

		#endregion Construction

		#region Methods
		public bool DepthTest(float X, float Y, float Z)
		{
			return (_map != null) && _map.DepthTest(X, Y, Z);
		}


		/// <summary>
		/// Returns false both when no map exists and when the pixel lies outside the sampled
		/// rectangle.
		/// </summary>
		public bool GetDepth(int x, int y, out float depth)
		{
			depth = _map != null ? _map.GetDepth(x, y) : InvalidDepth;
			return (depth != InvalidDepth);
		}

		public IRenderTarget GetObject()
		{
			return (_map != null) ? _map.GetObject() : null;
		}

		public static bool WithinDepthEpsilon(float a, float b)
		{
			// Inclusive on both ends, so a difference of exactly depthTestEpsilon still counts as
			// a match.
			float f = a - b;
			return (-depthTestEpsilon <= f) && (f <= depthTestEpsilon);
		}

		public void DbgMapToTexture(RenderImage ri)
		{
			if (_map != null)
				_map.DbgMapToTexture(ri);
		}

		public void DbgMapToPixels(RenderPixel[] pixels)
		{
			if (_map != null)
				_map.DbgMapToPixels(pixels);
		}
		#endregion
	}
}
