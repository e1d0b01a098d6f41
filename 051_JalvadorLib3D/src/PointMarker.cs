using SharpDX;
using System;
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Render.D3D9;

namespace Jalvador.Lib3D
{ 
	/// <summary>
	/// Overlay type that displays a point. The point is always displayed in screen coordinates
	/// and is not affected by any transforms placed on the parent node.
	/// </summary>
	public class PointMarker : SpatialObject, IRenderable, IDisposable
	{
		public Material Material
		{
			get; set;
		}

		#region Renderable data

		[Renderable]
		public Vector3 Point = Vector3.Zero;     // Pointer marker point

		[Renderable]
		public int SizeInPixels = 5;

		#endregion Renderable data

		#region Construction

		  /// <summary>
        /// Default constructor.
        /// </summary>
        public PointMarker()
        {
			// Each marker starts with the shared default point marker material; reassign it to
			// change its look.
			Material = Colors3D.PointMarkerMaterial;
        }

		#endregion Construction

		#region Additional methods

		/// <summary>
		/// Only the marker point is added to the extents, not its pixel size.
		/// </summary>
		public override void AddExtents(ref Extents3D ext)
		{
			ext.Update(Point);
			base.AddExtents(ref ext);
		}

		#endregion Additional methods

		/// <summary>
		/// Reports no content even though a render target is created for it.
		/// </summary>
		public override bool HasContent { get { return false; } }
		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderMarker(this, device);
		}

		public override void Dispose()
		{
			base.Dispose();
		}
	}
}
