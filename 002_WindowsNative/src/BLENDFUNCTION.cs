using System.Runtime.InteropServices;

namespace Windows.Native
{
    /// <summary>
    /// Blend description for UpdateLayeredWindow. The constructor gives AC_SRC_OVER with the
    /// bitmap's per-pixel alpha (AC_SRC_ALPHA) scaled by the constant alpha.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BLENDFUNCTION
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;

        public BLENDFUNCTION(byte alpha)
        {
            BlendOp = 0;            // AC_SRC_OVER
            BlendFlags = 0;
            SourceConstantAlpha = alpha;
            AlphaFormat = 1;        // AC_SRC_ALPHA
        }
    }
}
