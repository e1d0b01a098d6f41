/*
 * Mirrors a scene node as a render target that draws nothing itself but holds render targets for
 * the node's renderable children. Those children are created once in the constructor. After
 * TrackSourceChildren is switched on, the node's child-collection events add new targets, or
 * remove and dispose the target whose DataOrigin matches the removed child. GetTransformation
 * passes the node's own transformation on to callers.
 */
using SharpDX;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// 3D Renderer for Node, transformation container in SCV scene
    /// </summary>
    public class RenderNode : RenderTarget
    {
        #region Fields

        public readonly Model.Node Node;
        bool _trackChildren;

        #endregion

        public RenderNode(Model.Node node, I3DEngine engine) : base(engine)
        {
            Node = node ?? throw new System.ArgumentNullException(null,
                Properties.Localizable.StrNodeCannotBeNull);

            // Allow children to be created by derived classes
            if (Node.HasChildren)
            {
                // An existing list is reused and appended to, and children that aren't IRenderable
                // get no render target.
                if (_children == null)
                    _children = new List<IRenderTarget>(Node.Children.Count());
                foreach (var ch in Node.Children)
                    if (ch is IRenderable chr)
                    {
                        IRenderTarget rt = chr.CreateRenderTarget(engine);
                        _children.Add(rt);
                    }
            }
        }

        public bool TrackSourceChildren
        {
            get { return _trackChildren; }
            set
            {
                if (_trackChildren != value)
                {
                    _trackChildren = value;
                    // Unsubscribing before any subscription, whatever the new value, keeps the
                    // handler from ever being attached twice.
                    Node.ChildCollectionChanged -= OnNode_ChildCollectionChanged;
                    if (value) Node.ChildCollectionChanged += OnNode_ChildCollectionChanged;
                }
            }
        }

        private void OnNode_ChildCollectionChanged(ISpatialObject parent, ISpatialObject child, bool added)
        {
            if (child is IRenderable chr)
            {
                if (added)
                {
                    IRenderTarget rt = chr.CreateRenderTarget(Engine);
                    AddChild(rt);
                }
                else if (_children != null)
                {
                    // Finds the target by its data object; only the first match is removed, and it
                    // is disposed after leaving the list.
                    IRenderTarget rt = _children.FirstOrDefault(c => c.DataOrigin == child);
                    if (rt != null)
                    {
                        RemoveChild(rt);
                        rt.Dispose();
                    }
                }
            }
        }

        public override ISpatialObject DataOrigin { get { return Node; } }

        /// <summary>
        /// Renders node only before children and all object with it.
        /// </summary>
        public override DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // Returns the inherited states untouched, so the node claims no device state for its
            // children.
            return inheritedStates;
        }

        /// <summary>
        /// For hit test
        /// </summary>
        public override void GetTransformation(out Matrix t)
        {
            Node.GetTransformation(out t);
        }
    }
}
