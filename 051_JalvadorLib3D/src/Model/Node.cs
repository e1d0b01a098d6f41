using System.Linq;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
	/// <summary>
	/// A node for movement
	/// </summary>
	public class Node : SpatialObject
	{
		#region Fields
		/// <summary>
		/// A Matrix combining all movements down the tree and all Local ones as well
		/// </summary>
		public Matrix MatMovement = Matrix.Identity;

		/// <summary>
		/// A matrix transforming from World Space to Local Space
		/// </summary>
		public Matrix MatWorldToLocal = Matrix.Identity;
		#endregion
		
		public Node()
		{
		}
		
		#region Overrides		
		public override IRenderTarget CreateRendererTarget(RenderDevice device)
		{
			return new RenderNode(this, device);
		}
		
		#endregion Overrides
	}
}
