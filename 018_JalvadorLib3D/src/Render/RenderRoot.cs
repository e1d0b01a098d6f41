/*
 * An empty root node: Render draws nothing and passes inherited states through, and as a hit-test
 * target it never reports a hit, draws nothing for hit testing and adds no extents.
 */
using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public class RenderRoot : RenderTarget, IHitTest
	{
		private Matrix _renderMatrix = Matrix.Identity;

		public RenderRoot(I3DEngine engine) : base(engine)
		{
		}

		public override ISpatialObject DataOrigin
		{
			get { return null; }
		}

		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
			return inheritedStates;
		}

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
