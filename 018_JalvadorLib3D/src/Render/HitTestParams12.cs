/*
 * Reads back the GPU hit-test buffers of a Direct3D 12 render device into the CPU-side hit map for
 * the area around a window point. InitMap picks a depth map or an object map by Mode. Its Map12
 * constructor fetches the device's render buffer and staging buffer for that mode. It validates
 * both, maps the staging buffer and copies the pixels under Rect. If any check fails, the copy is
 * skipped and _initialized stays false, so every raw value then converts to float.MaxValue depth
 * and InvalidColor.
 */
using System;
using SharpDX;
using SharpDX.Direct3D12;
using SharpDX.DXGI;
using Jalvador.Lib3D.Render;
using static Jalvador.Lib3D.HitTestParams;

namespace Jalvador.Lib3D.Render
{
    class HitTestParams12 : HitTestParams
    {
        /// <summary>
        /// Typed device kept so Map12 can fetch the hit-test buffers by mode; the base constructor
        /// has already received the same device before the null check below runs.
        /// </summary>
        RenderDevice12 _device;

        public HitTestParams12(HitMode mode, RenderDevice12 device,
            Vector2 ptWnd, int wndAreaRadius, float pixelToWorldScale, TraverseContentDelegate filter)
           : base(mode, device, ptWnd, wndAreaRadius, pixelToWorldScale, filter)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public override void InitMap()
        {
            // The cast gives both arms of the conditional the shared base map type; the map reads
            // the buffers in its constructor, so this call does the readback.
            _map = Mode == HitMode.Object ? (HitTestParams.Map) new Map12Object(this) : new Map12Depth(this);
        }

        #region Privates

        abstract class Map12<T> : Map<T> where T : struct
        {
            HitTestParams12 _params12;
            protected bool _initialized = false;

            public Map12(HitTestParams12 params12) : base(params12)
            {
                if (params12 == null)
                    throw new ArgumentNullException("params12");

                _params12 = params12;

                var hittestBuffer = params12._device.GetHitTestBuffer(params12.Mode);
                var hittestBufferStage = params12._device.GetHitTestBufferStage(params12.Mode);

                // A device with no buffer for this mode leaves the map uninitialized rather than
                // throwing.
                if (hittestBuffer == null || hittestBufferStage == null)
                    return;

                var rdHbuff = hittestBuffer.Description;
                // Both accepted formats are 4 bytes per pixel, which the row pitch and the stream
                // length below rely on.
                if (rdHbuff.Format != Format.B8G8R8A8_UNorm && rdHbuff.Format != Format.D32_Float)
                    return;

                var width = (int)rdHbuff.Width;
                var height = rdHbuff.Height;

                var rdHbuffSys = hittestBufferStage.Description;
                // The staging resource must be a plain untyped buffer.
                if (rdHbuffSys.Dimension != ResourceDimension.Buffer ||
                    rdHbuffSys.Format != Format.Unknown)
                    return;

                InitRect(width, height);

                var rect = Rect;
                // An empty area aborts before anything is mapped.
                if (rect.Width <= 0 || rect.Height <= 0)
                    return;

                try
                {
                    // The stream wraps the mapped pointer for reading only.
                    using (var ds = new DataStream(hittestBufferStage.Map(0), 4 * rdHbuffSys.Width, true, false))
                    {
                        // Rows in the staging buffer are padded to a multiple of 256 bytes: width
                        // 1000 gives 4000 bytes, rounded to (4255/256)*256 = 4096; width 64 gives
                        // exactly 256.
                        int pitch = (width * 4 + 0xff) / 0x100 * 0x100;
                        CopyMapData(ds, rect.X, rect.Y, rect.Width, rect.Height, pitch);
                    }
                }
                finally
                {
                    // Unmap runs even if the copy throws; _initialized is set only after a
                    // successful copy.
                    hittestBufferStage.Unmap(0);
                }

                _initialized = true;
            }
        }

        class Map12Depth : Map12<float>
        {
            public Map12Depth(HitTestParams12 params12) : base(params12)
            {
            }

            protected override float RawToDepth(float raw)
            {
                return _initialized ? raw : float.MaxValue;
            }

            protected override Color RawToColor(float raw)
            {
                // Depth becomes a grey level with full alpha.
                return _initialized ? new Color(raw, raw, raw, 1.0f) : InvalidColor;
            }
        }

        class Map12Object : Map12<UInt32>
        {
            public Map12Object(HitTestParams12 params12) : base(params12)
            {
            }

            protected override float RawToDepth(UInt32 raw)
            {
                // Object pixels are packed 32-bit values; depth comes from the base ColorToDepth
                // helper.
                return _initialized ? ColorToDepth(raw, false) : float.MaxValue;
            }

            protected override Color RawToColor(UInt32 raw)
            {
                // FromBgra matches the B8G8R8A8 layout of the object buffer.
                return _initialized ? Color.FromBgra(raw) : InvalidColor;
            }
        }
        #endregion
    }
}
