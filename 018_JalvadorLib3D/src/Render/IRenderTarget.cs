using System.Collections.Generic;

namespace Jalvador.Lib3D.Render
{
	/// <summary>
	/// One handler serves both cases; added is false when the child was removed.
	/// </summary>
	public delegate void ChildCollectionChangedHandler ( IRenderTarget parent, IRenderTarget child, bool added );
	
	public interface IRenderTarget : System.IDisposable
	{
		ISpatialObject DataOrigin { get; }	// the potential source of the IRenderTarget

		/// <summary>
		/// Returns the states this call changed, so the caller can tell which inherited device
		/// states need restoring.
		/// </summary>
		DeviceState Render ( IFrameParameters fp, ref SharpDX.Matrix matLocalToWorld, DeviceState inheritedStates );
		void GetTransformation ( out SharpDX.Matrix t );

		/// <summary>
		/// Build and Destroy are meant to be paired around device creation and loss.
		/// </summary>
		void BuildRenderObjects ();
		void DestroyRenderObjects ();

		RenderOrder RenderOrder { get; set; }
		bool Hidden { get; set; }

		// customState is a bitmask of arbitrary bits that we are in the specified state. Each bit is associated with some ancestor, such that the all "customState" bits above that bit are all zero. This holds for any descendant.
		long CustomState { get; set; }							// customState for this IRenderTarget only
		/// <summary>
		/// Read-only, because it is derived from this target's CustomState and every descendant's.
		/// </summary>
		long CombinedCustomState { get; }						// combined customState between this IRenderTarget and all descendants

		// children
		void AddChild ( IRenderTarget child );
		/// <summary>
		/// Adds a whole sequence at once; each element is added as a child.
		/// </summary>
		void AddChild ( IEnumerable<IRenderTarget> child );
		void RemoveChild ( IRenderTarget child );

		event ChildCollectionChangedHandler ChildCollectionChanged;
		IEnumerable<IRenderTarget> Children { get; }
		bool HasChildren { get; }
		bool HasChild ( IRenderTarget child );
		bool IsDisposed { get; }
	}
}
