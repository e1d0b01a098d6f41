/*
 * Direct3D 11 hit testing. InitMap picks a map by hit mode, and the map's constructor copies the
 * pixels of the query rectangle from the device's hit-test buffer into CPU memory. RawToDepth and
 * RawToColor then interpret those raw pixels according to the buffer format recorded after a
 * successful copy.
 */
using SharpDX.Direct3D11;
using System;
using SharpDX.DXGI;

namespace Jalvador.Lib3D.Render
{
    internal class HitTestParams11 : HitTestParams
    {
        private RenderDevice11 _device11;

        public HitTestParams11(HitMode mode, RenderDevice11 device, SharpDX.Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
            : base(mode, device, ptWnd, wndAreaRadius, pixelToWorldScale, filter)
        {
            _device11 = device;
        }

        public override void InitMap()
        {
            // Object mode reads 32-bit color pixels as uint; every other mode reads 32-bit float
            // depth.
            _map = (Mode == HitMode.Object) ? (HitTestParams.Map)new Map11Object(this) : new Map11Depth(this);
        }

        /// <summary>
        /// Helper class, exraction data from the graphic card
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private abstract class Map11<T> : HitTestParams.Map<T> where T : struct
        {
            private HitTestParams11 _params11;
            protected Format _mapFormat;

            public Map11(HitTestParams11 params11)
                : base(params11)
            {
                _params11 = params11;

                var buf = params11._device11.GetHitTestBuffer(_params11.Mode);
                var descr = buf.Description;
                // Only a float depth buffer or a BGRA color buffer is read. For any other format
                // nothing is copied and _mapFormat keeps its default, so the conversions return
                // their fallback values.
                if (descr.Format != Format.D32_Float && descr.Format != Format.B8G8R8A8_UNorm)
                    return;

                InitRect(descr.Width, descr.Height);
                var rect = Rect;
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                SharpDX.DataStream dataStream;
                // The whole subresource is mapped, so the copy starts at the rectangle's X and Y
                // and advances by RowPitch per row.
                var dataBox = params11._device11.MapSubresource(buf, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out dataStream);

                CopyMapData(dataStream, rect.X, rect.Y, rect.Width, rect.Height, dataBox.RowPitch);
                // The stream is released before unmapping because it reads the mapped memory.
                dataStream.Close();
                dataStream.Dispose();
                params11._device11.UnmapSubresource(buf, 0);

                // Recorded only after a completed copy; the early returns leave it at its default.
                _mapFormat = descr.Format;
            }
        }

        private class Map11Depth : Map11<float>
        {
            public Map11Depth(HitTestParams11 params11)
                : base(params11)
            {
            }

            protected override float RawToDepth(float raw)
            {
                // D32_Float pixels are used as stored depths; a color-format buffer gives
                // float.MaxValue.
                if (_mapFormat == Format.D32_Float)
                    return raw;
                return float.MaxValue;
            }

            protected override SharpDX.Color RawToColor(float raw)
            {
                // Shows the depth as a gray level with full alpha.
                if (_mapFormat == Format.D32_Float)
                    return new SharpDX.Color(raw, raw, raw, 1.0f);
                return InvalidColor;
            }
        }

        private class Map11Object : Map11<uint>
        {
            public Map11Object(HitTestParams11 params11)
                : base(params11)
            {
            }

            protected override float RawToDepth(uint raw)
            {
                // ColorToDepth receives true for the R-first layout and false for the B-first
                // layouts, matching the FromRgba and FromBgra choice below.
                switch (_mapFormat)
                {
                    case Format.R8G8B8A8_UNorm:
                        return ColorToDepth(raw, true);
                    case Format.B8G8R8A8_UNorm:
                    case Format.B8G8R8X8_UNorm:
                        return ColorToDepth(raw, false);
                }
                return float.MaxValue;
            }

            protected override SharpDX.Color RawToColor(uint raw)
            {
                switch (_mapFormat)
                {
                    case Format.R8G8B8A8_UNorm:
                        return SharpDX.Color.FromRgba(raw);
                    case Format.B8G8R8A8_UNorm:
                    case Format.B8G8R8X8_UNorm:
                        return SharpDX.Color.FromBgra(raw);
                }
                return InvalidColor;
            }
        }
    }
}
