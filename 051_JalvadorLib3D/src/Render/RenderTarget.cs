using System;
using System.Collections.Generic;
using SharpDX;
using Jalvador.Lib3D.Model;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// A common base class for rendering targets
    /// </summary>
    public abstract class RenderTarget : IRenderTarget, IDisposable
    {

        #region host

        private RenderDevice _device;

        /// <summary>
        /// Gets the <see cref="RenderDevice"/> on which this object runs
        /// </summary>
        public RenderDevice Device
        {
            get { return _device; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="device"></param>
        public RenderTarget(RenderDevice device)
            : base()
        {
            _device = device;
        }

        #endregion
        #region some more abstract methods

        /// <summary>
        /// Renders this object and returns the device states that are passed on to the children.
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="matLocalToWorld"></param>
        /// <param name="inheritedStates"></param>
        /// <returns></returns>
        public abstract DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates);

        /// <summary>
        /// Populates the transform matrix to transform a model on this level to level of the parent, or if this is the topmost parent
        /// in this hierarchy, to world space.
        /// </summary>
        /// <param name="t"></param>
        public virtual void GetTransformation(out Matrix t)
        {
            // Without a data origin the node adds no transform of its own, so its children are
            // placed in the parent's space unchanged.
            t = DataOrigin == null ? Matrix.Identity : DataOrigin.LocalTransform;
        }

        /// <summary>
        /// Called to trigger a reconstruction of the render helper objects for use with the current device.
        /// </summary>
        public virtual void BuildRenderObjects()
        {
            // The children list is created lazily and may still be null on a node that never had a
            // child, so every walk over it is guarded.
            if (_children != null)
            {
                foreach (var c in _children)
                    c.BuildRenderObjects();
            }
        }

        /// <summary>
        /// Called to tell the render helper objects to destroy their DX resources and release their references to D3D objects.
        /// </summary>
        public virtual void DestroyRenderObjects()
        {
            if (_children != null)
            {
                foreach (var c in _children)
                    c.DestroyRenderObjects();
            }
        }

        #endregion
        #region general properties

        /// <summary>
        /// Returns the object to which the current RenderTarget belongs to. This is needed to connect the RenderTarget to the data origin while rendering.
        /// RenderTargets themselves are not added to a data tree.
        /// </summary>
        public abstract ISpatialObject DataOrigin { get; }

        /// <summary>
        /// Gets or sets when the current object should be rendered.
        /// </summary>
        public RenderOrder RenderOrder { get; set; }

        /// <summary>
        /// Returns or sets whether or not this object should be shown or hidden. 
        /// </summary>
        public bool Hidden
        {
            // Hidden reads the combined CustomState, so a Hidden bit set on the data origin also
            // reports this target as hidden, but clearing it here only clears the local bit.
            get { return EntityFlags.IsOn(CustomState, EntityFlags.Reserved.Hidden); }
            set
            {
                if (value)
                    CustomState |= EntityFlags.Reserved.Hidden;
                else
                    CustomState &= ~EntityFlags.Reserved.Hidden;
            }
        }

        /// <summary>
        /// Gets or sets the custom state. It is just a 64 bit integer with application defined meaning.
        /// </summary>
        public virtual long CustomState
        {
            // The getter ORs the local bits with those of the data origin, so a flag set on the
            // model object cannot be switched off through this setter; the setter only replaces
            // the local bits.
            get { return _customState | (DataOrigin == null ? 0 : DataOrigin.CustomState); }
            set { _customState = value; }
        }
        private long _customState;

        #endregion

        #region children creation

        /// <summary>
        /// Adds a child RenderObject. In D3D context a call to <see cref="Jalvador.Lib3D.Render.RenderTarget.BuildRenderObjects"/> is done
        /// after the child has been added.
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(IRenderTarget child)
        {
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            // Adding a child instance that is already present is ignored, with no event and no
            // rebuild, so a node appears at most once in a given list.
            if (_children == null) _children = new List<IRenderTarget>();
            if (!_children.Contains(child))
            {
                _children.Add(child);
                // Render objects are built before the change is announced, so handlers of
                // ChildCollectionChanged see a child that is ready to render.
                child.BuildRenderObjects();
                OnChildCollectionChanged(child, true);
            }
        }

        /// <summary>
        /// Adds a child RenderObject. In D3D context a call to <see cref="Jalvador.Lib3D.Render.RenderTarget.BuildRenderObjects"/> is done
        /// after the child has been added.
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(int pos, IRenderTarget child)
        {
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            if (_children == null) _children = new List<IRenderTarget>();
            if (!_children.Contains(child))
            {
                // A position at or past the end appends, e.g. pos 7 on a list of 3 adds at index
                // 3; a negative position is passed straight to Insert.
                if (pos >= _children.Count)
                    _children.Add(child);
                else
                    _children.Insert(pos, child);
                child.BuildRenderObjects();
                OnChildCollectionChanged(child, true);
            }
        }

        /// <summary>
        /// Adds a list of child RenderObject. In D3D context a call to <see cref="Jalvador.Lib3D.Render.RenderTarget.BuildRenderObjects"/> is done
        /// after the children are added.
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(IEnumerable<IRenderTarget> child)
        {
            // A null sequence is ignored here, unlike the single-child overloads, but a null
            // element inside it still throws through AddChild.
            if (child != null)
            {
                foreach (var c in child)
                    AddChild(c);
            }
        }

        /// <summary>
        /// Removes a render object from the children list.
        /// </summary>
        /// <param name="child"></param>
        public void RemoveChild(IRenderTarget child)
        {
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            // Removing a child that is not present does nothing and fires no event; the removed
            // child is neither destroyed nor disposed here.
            if (HasChild(child))
            {
                _children.Remove(child);
                OnChildCollectionChanged(child, false);
            }
        }

        /// <summary>
        /// Notifies about changes of the child collection.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="added"></param>
        protected virtual void OnChildCollectionChanged(IRenderTarget child, bool added)
        {
            if (ChildCollectionChanged != null)
                ChildCollectionChanged(this, child, added);
        }


        /// <summary>
        /// Fired when a child item is added or removed.
        /// </summary>
        public event ChildCollectionChangedHandler ChildCollectionChanged;
        #endregion

        #region children properties and methods

        /// <summary>
        /// Gets the collection of children. May be null. Children should only be modified through <see cref="AddChild(IRenderTarget)"/> and 
        /// <see cref="RemoveChild"/>. If this method returns <c>null</c>, <see cref="HasChildren"/> returns <c>false</c>.
        /// </summary>
        public IEnumerable<IRenderTarget> Children { get { return _children; } }
        /// <summary>
        /// Stores the collection of children.
        /// </summary>
        protected List<IRenderTarget> _children;

        /// <summary>
        /// Returns true if the Children collection is populated and has at least one child.
        /// </summary>
        public bool HasChildren { get { return _children != null && _children.Count > 0; } }
        /// <summary>
        /// Returns a value indicating whether the given object is in the child collection.
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        public bool HasChild(IRenderTarget child)
        {
            return _children != null && _children.Contains(child);
        }

        #endregion

        #region conditional flags

        private bool _isDisposed;
        /// <summary>
        /// Gets a value indicating whether this <see cref="RenderObject"/> is disposed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return _isDisposed; } }

        /// <summary>
        /// Disposes all DX resources, recursively for the entire render tree.
        /// </summary>
        public virtual void Dispose()
        {
            // Device resources are released before the children are disposed and the list is
            // dropped, so DestroyRenderObjects can still reach every child.
            DestroyRenderObjects();
            if (_children != null)
            {
                foreach (var c in _children) c.Dispose();
                _children.Clear();
            }
            _children = null;
            _device = null;
            _isDisposed = true;
        }

        #endregion



        #region static tree traverser functions

        /// <summary>
        /// Recursively searches a tree for the parent of the given child node.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="startFrom"></param>
        /// <returns></returns>
        public static IRenderTarget FindParent(IRenderTarget child, IRenderTarget startFrom)
        {
            // Direct children are checked before descending, so a direct child is found without
            // walking any deeper subtree; startFrom itself is never returned as its own parent.
            if (startFrom.HasChildren)
            {
                foreach (var c in startFrom.Children)
                    if (c == child)
                        return startFrom;
                foreach (var c in startFrom.Children)
                {
                    var p = FindParent(child, c);
                    if (p != null) return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Recursively searches a tree for the <see cref="Jalvador.Lib3D.Render.RenderTarget"/> node that is linked to the given <see cref="Jalvador.Lib3D.ISpatialObject"/>.
        /// </summary>
        /// <param name="startFrom"></param>
        /// <param name="dataOrigin"></param>
        /// <returns></returns>
        public static IRenderTarget FindVisual(IRenderTarget startFrom, ISpatialObject dataOrigin)
        {
            // The start node itself is checked first, then its direct children, then each subtree
            // depth first; the first match wins when several targets share one data origin.
            if (startFrom.DataOrigin == dataOrigin) return startFrom;
            if (startFrom.HasChildren)
            {
                foreach (var c in startFrom.Children)
                    if (c.DataOrigin == dataOrigin) return c;
                foreach (var c in startFrom.Children)
                {
                    var p = FindVisual(c, dataOrigin);
                    if (p != null) return p;
                }
            }
            return null;
        }
        private static bool FindPath_NodeWalker(IRenderTarget node, IRenderTarget startFrom, Stack<IRenderTarget> path)
        {
            // The node is pushed on entry and popped again when its subtree fails, so after
            // success the stack holds exactly the path, with the searched node on top and
            // startFrom at the bottom.
            path.Push(startFrom);
            if (startFrom == node) return true;
            if (startFrom.HasChildren)
            {
                foreach (var c in startFrom.Children)
                    if (FindPath_NodeWalker(node, c, path)) return true;
            }
            path.Pop();
            return false;
        }
        /// <summary>
        /// Recursively searches the tree until the given node has been found. Returns a stack that contains the path to the discovered node.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="startFrom"></param>
        /// <returns>A stack that contains the path to the discovered node, or <c>null</c> of the node has not been found in the subtree.</returns>
        public static Stack<IRenderTarget> FindPath(IRenderTarget node, IRenderTarget startFrom)
        {
            if (node == null) return null;
            // The capacity of 64 only presizes the stack; deeper trees still work because the
            // stack grows.
            var res = new Stack<IRenderTarget>(64);
            if (FindPath_NodeWalker(node, startFrom, res)) return res;
            return null;
        }

        /// <summary>
        /// Checks if a given object is a child of another object. In Jalvador.Lib3D render targets don't store their own parent, hence to find the parent
        /// of any given node, any SubTree up to the root has to be traversed until the parent is found.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool IsChild(IRenderTarget parent, IRenderTarget child)
        {
            if (parent.HasChildren)
            {
                foreach (var ch in parent.Children)
                    if (ch == child) return true;
                foreach (var ch in parent.Children)
                    if (IsChild(ch, child)) return true;
            }
            return false;
        }

        /// <summary>
        /// Calls <see cref="IRenderTarget.Render"/> on the given node and recursively on all direct and indirect child objects.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fp"></param>
        public static void Render_NodeWalker(IRenderTarget node, IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // Any bit shared between the combined CustomState and the visibility mask drops the
            // node together with its whole subtree.
            if ((node.CustomState & fp.VisibilityMask) != 0)
                return;
            if (node.DataOrigin != null && node.DataOrigin.Hidden)
                return;

            Matrix matTransform;

            node.GetTransformation(out matTransform);
            
            // The local transform is multiplied on the left of the parent's, so with SharpDX row
            // vectors it is applied first and the parent's transform after it.
            matTransform *= matLocalToWorld;

            var subStates = node.Render(fp, ref matTransform, inheritedStates);

            // Sequential children are drawn in list order in the first pass, while the index of
            // the first non-sequential child is remembered so the second pass can skip everything
            // before it.
            int firstOnTop = -1;
            int ix = 0;
            if (node.HasChildren)
            {
                foreach (var ch in node.Children)
                {
                    if (ch.RenderOrder == RenderOrder.Sequential)
                        Render_NodeWalker(ch, fp, ref matTransform, subStates);
                    else
                        if (firstOnTop < 0) firstOnTop = ix;
                    ix++;
                }
                if (firstOnTop >= 0)
                {

                    ix = 0;
                    foreach (var ch in node.Children)
                    {
                        // Only children marked OnTop are drawn in the second pass, after all
                        // sequential siblings; children with any other RenderOrder value are drawn
                        // in neither pass.
                        if (ix++ >= firstOnTop && ch.RenderOrder == RenderOrder.OnTop)
                            Render_NodeWalker(ch, fp, ref matTransform, subStates);
                    }
                }
            }
        }

        /// <summary>
        /// Recursively searches a node tree for objects with are laying under the mouse pointer.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parms"></param>
        /// <param name="ignoreMask"></param>
        /// <param name="matLocalToScreen"></param>
        /// <param name="hit"></param>
        /// <returns>true, when the cursor is within the extents of a geometric object, false otherwise</returns>
        public static bool HitTest_NodeWalker(IRenderTarget node, HitTestParams parms, long ignoreMask,
            ref Matrix matLocalToScreen, HitResult hit)
        {
            // Nodes excluded by the mask or hidden on their data origin are skipped with their
            // whole subtree, so nothing below them can be hit.
            if ((node.CustomState & ignoreMask) != 0)
                return false;
            if (node.DataOrigin != null && node.DataOrigin.Hidden) return false;
            IHitTest hitTestInterface = node as IHitTest;
            // user filtering
            if (parms.Filter != null)
            {
                TraverseState ts = parms.Filter(node);
                if (ts == TraverseState.Skip) return false;
                // ChildrenOnly keeps the node out of the test itself but still walks its children,
                // which still receive this node's transform.
                if (ts == TraverseState.ChildrenOnly) hitTestInterface = null;
            }
            Matrix matTransform = Matrix.Identity;
            // The transform is only computed when it will be used, either by this node's own test
            // or to pass down to children.
            if (hitTestInterface != null || node.HasChildren)
            {
                node.GetTransformation(out matTransform);
                matTransform *= matLocalToScreen;
            }
            bool res = hitTestInterface != null && hitTestInterface.HitTest(parms, ref matTransform, hit);
            if (node.HasChildren)
            {
                foreach (IRenderTarget ch in node.Children)
                {
                    // Every child is visited even after a hit, so a later hit child can overwrite
                    // what an earlier one put into the shared result.
                    if (HitTest_NodeWalker(ch, parms, ignoreMask, ref matTransform, hit))
                    {
                        // A hit in a child records this node as its parent and makes this node
                        // report false, so the caller one level up does not overwrite Parent with
                        // its own node.
                        hit.Parent = node;
                        res = false;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Recursively renders all nodes in the tree so that they can be used in a hit test.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parms"></param>
        /// <param name="ignoreMask"></param>
        /// <param name="device"></param>
        /// <param name="matLocalToWorld"></param>
        public static void RenderForHitTest_NodeWalker(IRenderTarget node, HitTestParams parms, long ignoreMask, RenderDevice device,
            ref Matrix matLocalToWorld)
        {
            if ((node.CustomState & ignoreMask) != 0)
                return;
            if (node.DataOrigin != null && node.DataOrigin.Hidden) return;
            IHitTest hitTestInterface = node as IHitTest;
            // user filtering
            if (parms.Filter != null)
            {
                TraverseState ts = parms.Filter(node);
                if (ts == TraverseState.Skip) return;
                if (ts == TraverseState.ChildrenOnly) hitTestInterface = null;
            }

            Matrix matTransform = Matrix.Identity;
            // As in the hit test, a node skipped by ChildrenOnly still passes its transform down
            // so its children are rendered in the right place.
            if (hitTestInterface != null || node.HasChildren)
            {
                node.GetTransformation(out matTransform);
                matTransform *= matLocalToWorld;
            }

            if (hitTestInterface != null)
                hitTestInterface.RenderForHitTest(parms, device, ref matTransform);

            if (node.HasChildren)
            {
                foreach (var ch in node.Children)
                    RenderForHitTest_NodeWalker(ch, parms, ignoreMask, device, ref matTransform);
            }
        }

        /// <summary>
        /// Recursively walks the visible nodes of a tree, passing the accumulated transformation down to the children.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="hitArea"></param>
        /// <param name="viewPort"></param>
        /// <param name="matLocalToScreen"></param>
        /// <param name="ignoreMask"></param>
        /// <param name="hit"></param>
        public static void UpdateHitExtents_NodeWalker(IRenderTarget node, Extents2D hitArea, ref Viewport viewPort, ref Matrix matLocalToScreen, long ignoreMask,
            Extents3D hit)
        {
            if ((node.CustomState & ignoreMask) != 0)
                return;
            if (node.DataOrigin != null && node.DataOrigin.Hidden) return;
            // Leaf nodes are not processed further here, and only nodes with children build a
            // transform to hand down.
            if (node.HasChildren)
            {
                Matrix matLocalToScreenBefore;
                node.GetTransformation(out matLocalToScreenBefore);
                matLocalToScreenBefore *= matLocalToScreen;
                foreach (var ch in node.Children)
                    UpdateHitExtents_NodeWalker(ch, hitArea, ref viewPort, ref matLocalToScreenBefore, ignoreMask, hit);
            }
        }

        #endregion
    }
}
