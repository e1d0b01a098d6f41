/*
 * Direct3D 9 hit testing. One Map9 serves every hit mode: it copies the query rectangle from the
 * device's hit-test render target and converts pixels to depth or color by the surface format.
 */
using SharpDX.Direct3D9;

namespace Jalvador.Lib3D.Render
{
    internal class HitTestParams9 : HitTestParams
    {
        private RenderDevice9 _device9;

        public HitTestParams9(HitMode mode, RenderDevice9 device, SharpDX.Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
            : base(mode, device, ptWnd, wndAreaRadius, pixelToWorldScale, filter)
        {
            _device9 = device;
        }

        public override void InitMap()
        {
            _map = new Map9(this);
        }

        private class Map9 : Map<uint>
        {
            private Format _mapFormat;
            public Map9(HitTestParams9 params9)
                : base(params9)
            {
                var rt = params9._device9.GetHitTestRenderTarget();
                var descr = rt.Description;
                // Only 32-bit ARGB and ABGR surfaces, with or without alpha, are read; otherwise
                // _mapFormat stays at its default and the conversions return float.MaxValue and
                // InvalidColor.
                if ((descr.Format != Format.A8R8G8B8) && (descr.Format != Format.A8B8G8R8) && (descr.Format != Format.X8B8G8R8) && (descr.Format != Format.X8R8G8B8))
                    return;

                InitRect(descr.Width, descr.Height);
                var rect = Rect;
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                SharpDX.DataStream dataStream;
                // Only the rectangle is locked, so the copy starts at 0,0 of the returned data and
                // advances by its Pitch per row.
                var dr = rt.LockRectangle(rect, LockFlags.ReadOnly, out dataStream);

                CopyMapData(dataStream, 0, 0, rect.Width, rect.Height, dr.Pitch);
                // The stream is released before unlocking because it reads the locked memory.
                dataStream.Close();
                dataStream.Dispose();
                rt.UnlockRectangle();

                _mapFormat = descr.Format;
            }

            protected override float RawToDepth(uint color)
            {
                // A8R8G8B8 and X8R8G8B8 pair with ColorToDepth(..., false) and FromBgra, and the
                // A8B8G8R8 forms with true and FromRgba; any other format yields float.MaxValue.
                switch (_mapFormat)
                {
                    case Format.A8R8G8B8:
                    case Format.X8R8G8B8:
                        return ColorToDepth(color, false);

                    case Format.A8B8G8R8:
                    case Format.X8B8G8R8:
                        return ColorToDepth(color, true);
                }
                return float.MaxValue;
            }

            protected override SharpDX.Color RawToColor(uint raw)
            {
                switch (_mapFormat)
                {
                    case Format.A8R8G8B8:
                    case Format.X8R8G8B8:
                        return SharpDX.Color.FromBgra(raw);

                    case Format.A8B8G8R8:
                    case Format.X8B8G8R8:
                        return SharpDX.Color.FromRgba(raw);
                }
                return InvalidColor;
            }
        }
    }
}
