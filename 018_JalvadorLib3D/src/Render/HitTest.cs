using SharpDX;

namespace Jalvador.Lib3D.Render
{
	public enum HitMode
	{
		Point,					// click / point query
		/// <summary>
		/// Object mode tests an extent, so UpdateHitExtents applies rather than a single point.
		/// </summary>
		Object,					// extent query
		// names the picking modes use: the object under the cursor, or the point hit there
		Closest = Object,
		FirstHit = Object,
		VisibleFrontMost = Object,
		BestHit = Point,
		WithinArea = Point,
	}

	public interface IHitTest
	{
		bool HitTest ( HitTestParams parms, ref Matrix matLocalToScreen, HitResult hit );
		void RenderForHitTest ( HitTestParams parms, RenderDevice device, ref Matrix matLocalToWorld );
		/// <summary>
		/// Grows hit with whatever falls inside hitArea after projecting through matLocalToScreen.
		/// </summary>
		void UpdateHitExtents ( Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, Extents3D hit );
	}
}
