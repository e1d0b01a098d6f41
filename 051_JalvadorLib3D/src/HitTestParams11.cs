/*
 * Reads back a GPU hit-test buffer for a Direct3D 11 render device and turns its texels into
 * depths or colors. InitMap chooses the map type from the hit mode: object mode reads packed
 * 32-bit colors, and every other mode reads floats. The Map11 constructor fetches the device's
 * buffer for that mode, checks its format and region, maps it for reading, copies the region and
 * unmaps it. The subclasses then decode raw values according to the recorded format.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Jalvador.Lib3D.Render;
using SharpDX.DXGI;
using MapMode = SharpDX.Direct3D11.MapMode;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Jalvador.Lib3D
{
    class HitTestParams11 : HitTestParams
    {
        private RenderDevice11 _device11;

        public HitTestParams11(HitMode mode, RenderDevice11 device, Vector2 ptWnd,
            int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
            : base(mode, device, ptWnd, wndAreaRadius, pixelToWorldScale, filter)
        {
            _device11 = device;
        }

        public override void InitMap()
        {
            // Object mode gets a uint map of packed color texels. Every other mode gets a float
            // map.
            _map = Mode != HitMode.Object ? (Map) new Map11Depth(this) : new Map11Object(this);
        }

        #region Maps

        private abstract class Map11<T> : Map<T>
            where T : struct
        {
            private HitTestParams11 _params11;

            protected Format _mapFormat;

            public Map11(HitTestParams11 params11)
                : base(params11)
            {
                _params11 = params11;

                var map = params11._device11.GetHitTestBuffer(_params11.Mode);
                var desc = map.Description;

                // Any other format returns here with _mapFormat still at its default, so
                // RawToDepth and RawToColor later fall to their float.MaxValue or InvalidColor
                // branches.
                if ((desc.Format != Format.D32_Float && desc.Format != Format.B8G8R8A8_UNorm))
                    return;

                InitRect(desc.Width, desc.Height);
                var rect = Rect;
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                DataStream ds;
                // Mapping with MapMode.Read needs a buffer the CPU can read, and each
                // MapSubresource call must be paired with the UnmapSubresource call below.
                var dataBox = params11._device11.MapSubresource(map, 0, MapMode.Read, MapFlags.None, out ds);

                // RowPitch is passed because mapped rows can be padded beyond width times the
                // texel size.
                CopyMapData(ds, rect.X, rect.Y, rect.Width, rect.Height, dataBox.RowPitch);

                ds.Close();
                ds.Dispose();

                params11._device11.UnmapSubresource(map, 0);

                // This is set only after a completed copy, so a valid format also means the copied
                // data is present.
                _mapFormat = desc.Format;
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
                // A depth-mode map backed by a color buffer reports float.MaxValue, the farthest
                // depth, for every texel.
                return _mapFormat == Format.D32_Float ? raw : float.MaxValue;
            }

            protected override Color RawToColor(float raw)
            {
                // The depth value is written into all three channels, which gives a grayscale
                // color.
                return _mapFormat == Format.D32_Float
                    ? new Color(raw, raw, raw, 1f)
                    : InvalidColor;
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
                // The BGRA and RGBA byte orders both go through ColorToDepth, each with its own
                // flag. Unknown formats return float.MaxValue.
                switch (_mapFormat)
                {
                    case Format.B8G8R8A8_UNorm:
                    case Format.B8G8R8X8_UNorm:
                        return ColorToDepth(raw, false);
                    case Format.R8G8B8A8_UNorm:
                        return ColorToDepth(raw, true);
                    default:
                        return float.MaxValue;
                }
            }

            protected override Color RawToColor(uint raw)
            {
                switch (_mapFormat)
                {
                    case Format.B8G8R8A8_UNorm:
                    case Format.B8G8R8X8_UNorm:
                        return Color.FromBgra(raw);
                    case Format.R8G8B8A8_UNorm:
                        return Color.FromRgba(raw);
                    default:
                        return InvalidColor;
                }
            }
        }

        #endregion
    }
}
