using System;
using System.Linq;
using SharpDX;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    public class RenderNode : RenderTarget
    {


        /// <summary>
        /// The model node is fixed for the lifetime of this target and never null.
        /// </summary>
        public readonly Node Node;
        /// <summary>
        /// Creates render targets for all renderable children of the given node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="device"></param>
        public RenderNode(Node node, RenderDevice device)
            : base(device)
        {
            if (node == null) throw new ArgumentNullException(null, Localizable.StrNodeCannotBeNull);
            Node = node;
            // The cached inverse must be ready before any transform is requested, so it is
            // computed before the children are created.
            UpdateLocalToWorld();
            if (Node.HasChildren)
            {
                // Model children that are not IRenderable get no target, so this list can be
                // shorter than the model's child list.
                if (_children == null) _children = new System.Collections.Generic.List<IRenderTarget>(Node.Children.Count());
                foreach (var child in Node.Children)
                {
                    var v = child as IRenderable;
                    if (v != null)
                    {
                        // Children are added directly rather than through AddChild, so no
                        // BuildRenderObjects call and no ChildCollectionChanged event happen for
                        // them here.
                        var rt = v.CreateRendererTarget(device);
                        _children.Add(rt);
                    }
                }
            }
        }

        /// <summary>
        /// Directly store the transformation matrix for performance.
        /// </summary>
        protected Matrix MatLocalToWorld;
        /// <summary>
        /// This method needs to be called after external change of the transformation to local space.
        /// </summary>
        public void UpdateLocalToWorld()
        {
            // The inverse of the world-to-local matrix is cached because GetTransformation needs
            // it on every frame; it goes stale if the model's matrix changes without a new call
            // here.
            MatLocalToWorld = Node.MatWorldToLocal;
            MatLocalToWorld.Invert();
        }

        /// <summary>
        /// Returns a reference to a <see cref="Node"/> object
        /// </summary>
        public override ISpatialObject DataOrigin
        {
            get { return Node; }
        }

        /// <summary>
        /// Implementation of <see cref="IRenderTarget.Render"/>.
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="matLocalToWorld"></param>
        /// <param name="inheritedStates"></param>
        /// <returns></returns>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // A plain node draws nothing and passes the inherited states on to its children
            // unchanged.
            return inheritedStates;
        }
        /// <summary>
        /// Populates a transformation matrix. Directly used instead of <see cref="RenderTarget.GetTransformation"/>.
        /// </summary>
        /// <param name="t"></param>
        public override void GetTransformation(out Matrix t)
        {
            // The point is moved into local space, has the movement applied there, and is then
            // taken back to world space, so the movement acts about the node's own frame.
            t = Node.MatWorldToLocal * Node.MatMovement * MatLocalToWorld;
        }

        /// <summary>
        /// Overridden to call the base implementation.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
