/*
 * Wraps a scene node as a render target that draws nothing itself. The constructor creates a child
 * render target for each child node that can render, and GetTransformation reports the node's
 * local transform.
 */
using Jalvador.Lib3D.Render;
using Jalvador.Lib3D.Properties;
using SharpDX;
using System;
using System.Linq;

namespace Jalvador.Lib3D.Render
{
	public class RenderSpatialObject : RenderTarget
	{
		public readonly SpatialObject Node;
		protected Matrix MatLocalToWorld;

		public RenderSpatialObject(SpatialObject node, I3DEngine engine)
            :base(engine)
		{
            if (node == null)
            {
                throw new ArgumentNullException(null, Localizable.StrNodeCannotBeNull);
            }
			
			this.Node = node;

			// Children that do not implement IRenderable get no target, although the list is sized
			// by the full child count.
			if (Node.HasChildren)
			{
				// fill children with render targets for objects
                if (this._children == null)
                {
                    this._children = new System.Collections.Generic.List<IRenderTarget>(Node.Children.Count());
                }

                foreach (ISpatialObject childNode in Node.Children)
                {
                    IRenderable childRenderable = childNode as IRenderable;
                    if (childRenderable != null)
                    {
                        IRenderTarget childTarget = childRenderable.CreateRenderTarget(engine);
						this._children.Add(childTarget);
					}
				}
			}
		}

        public override ISpatialObject DataOrigin { get { return this.Node; } }

		/// <summary>
		/// Draws nothing and passes the inherited states through unchanged.
		/// </summary>
		public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
		{
            return inheritedStates;
		}

		public override void GetTransformation(out Matrix t)
		{
            t = Node.LocalTransform;
		}
	}
}
