using System;
using System.Collections.Generic;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Interface for 3D engine to render a rendering tree
	/// </summary>
	public interface I3DEngine : IDisposable
	{
		/// <summary>
		/// Null until Initialize has been given a device; Initialize accepts a device only once per
		/// engine.
		/// </summary>
		RenderDevice Device { get; }
		void Initialize(RenderDevice device);
		/// <summary>
		/// Clear view and render all nodes
		/// </summary>
		void RenderFrame();
		/// <summary>
		/// Set up scene MVP
		/// </summary>
		void InitializePerFrame();

		void SetRenderVolume(Extents3D extents);
		Camera Camera { get; }
		RenderDevice.FillMode FillMode{ get; set; }
		RenderDevice.CullMode CullMode{ get; set; }

		//hit test
		HitTestParams RenderForHitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter);
		/// <summary>
		/// Returns null when the scene is empty or nothing was hit, so callers must check before
		/// use.
		/// </summary>
		HitResult HitTest(HitMode mode, float wndX, float wndY, int wndAreaRadius, TraverseContentDelegate filter);

		// Entity Visibility
		long VisibilityMask { get; set;}
		IRenderTarget FindParent(IRenderTarget child);
		Stack<IRenderTarget> FindPath(IRenderTarget node);
		IRenderTarget FindVisual(ISpatialObject dataOrigin);
		IRenderTarget Root{ get; }

		//serialization
		void FromXml(System.Xml.Linq.XElement xeEngine);
		/// <summary>
		/// Writes the same element name and attributes that FromXml reads back.
		/// </summary>
		System.Xml.Linq.XElement ToXml();
	}
}
