/*
 * Acts as a render target that draws nothing and takes no part in picking: Render returns the
 * inherited states unchanged, HitTest always reports no hit, and the other two hit-test hooks do
 * nothing.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    public class RenderScene : RenderTarget, IHitTest
    {
        Matrix _renderMatrix = Matrix.Identity;

        public RenderScene(RenderDevice device)
            : base(device)
        {
        }

        public override ISpatialObject DataOrigin { get { return null; } }

        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            return inheritedStates;
        }


        /// <summary>
        /// These are explicit implementations, so they are reached only through an IHitTest
        /// reference.
        /// </summary>
        bool IHitTest.HitTest(HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit)
        {
            return false;
        }

        void IHitTest.RenderForHitTest(HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld)
        {
        }


        void IHitTest.UpdateHitExtents(Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit)
        {
        }
    }
}
