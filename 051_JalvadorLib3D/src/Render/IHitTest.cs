/*
 * Hit-testing contract: test a hit in screen space, render in hit-test mode, and update hit
 * extents for a screen area.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public interface IHitTest
    {
        bool HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit);
        void RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld);
        void UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit);
    }
}
