/*
 * A scene object marking one 3D point, drawn at SizeInPixels (default 5) with the shared
 * point-marker material. It widens the extents by its point, reports no content, and renders
 * through a RenderMarker created for the engine.
 */
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
    public class PointMarker : SpatialObject, IRenderable
    {
        public Render.Material Material { get; set; }
        public Vector3 Point = Vector3.Zero;
        public int SizeInPixels = 5;

        public PointMarker()
        {
            Material = Colors3D.PointMarkerMaterial;
        }

        public override void AddExtents(ref Extents3D ext)
        {
            ext.Update(Point);
            base.AddExtents(ref ext);
        }

        public override bool HasContent
        {
            get { return false; }
        }

        public override IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new RenderMarker(this, engine);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }

}
