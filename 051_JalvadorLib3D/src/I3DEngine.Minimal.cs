/*
 * Declares the minimal engine contract: the render device, the root render target, rendering one
 * frame, and filtered hit-test rendering at a window point.
 */
using SharpDX;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    public interface I3DEngine
    {
        RenderDevice Device { get; }
        void RenderFrame();
        IRenderTarget Root { get; }

        HitTestParams RenderForHitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter);
    }
}
