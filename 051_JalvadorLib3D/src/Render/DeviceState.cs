/*
 * Bit flags that name pieces of render device state, one bit each, so several combine into one
 * value. TextureAny joins the eight texture-slot bits 12 to 19, and All sets the low 28 bits.
 * IRenderTarget.Render takes such a mask as inherited state and returns one.
 */
using System;

namespace Jalvador.Lib3D.Render
{
    [Flags]
    public enum DeviceState
    {
        None = 0,
        DepthStencilState = 1 << 0,
        BlendState = 1 << 1,
        Material = 1 << 2,
        LightingEnable = 1 << 3,
        FillMode = 1 << 4,
        GlobalAmbient = 1 << 5,
        SmoothShading = 1 << 6,
        Cull = 1 << 7,
        WorldTransform = 1 << 8,
        ViewTransform = 1 << 9,
        ProjectionTransform = 1 << 10,
        TextureTransform = 1 << 11,
        Texture0 = 1 << 12,
        Texture1 = 1 << 13,
        Texture2 = 1 << 14,
        Texture3 = 1 << 15,
        Texture4 = 1 << 16,
        Texture5 = 1 << 17,
        Texture6 = 1 << 18,
        Texture7 = 1 << 19,
        TextureAny = Texture0 | Texture1 | Texture2 | Texture3 | Texture4 | Texture5 | Texture6 | Texture7,
        All = 0x0FFFFFFF
    }
}
