using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    using Model;
    using Jalvador.Lib3D.Properties;

    /// <summary>
    /// Base class for the scene graphs. Each <c>RenderTarget</c> object represents a
    /// graphics entity that can be drawn. It has a type and a Object reference that points to
    /// the geometry definition data.
    /// </summary>
    public abstract class RenderTarget : IRenderTarget, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderTarget"/> class.
        /// </summary>
        /// <param name="engine"></param>
        public RenderTarget(I3DEngine engine)
        {
            // A node is useless without an engine, because every change notification and device
            // lookup goes through it.
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        }
        /// <summary>
        /// For rendering objects that are not really part of the scene being rendered
        /// by their own use (for example: gizmos). These objects won't be found by the HitTest
        /// members.
        /// </summary>
        public RenderOrder RenderOrder { get; set; }

        /// <summary>
        /// Reading reports hidden if either this node's own state or its source object's state
        /// carries the hidden flag. Setting it only changes this node's own state.
        /// </summary>
        public bool Hidden
        {
            // This reads the combined state, so a node can read as hidden even after Hidden was
            // set to false here, when its source object carries the flag.
            get => EntityFlags.IsOn(CombinedCustomState, EntityFlags.Reserved.Hidden);
            set
            {
                // Bit 0 of the node's own state holds the hidden flag. Other bits are kept as they
                // are.
                if (value) CustomState |= 1L;
                else CustomState &= ~1L;
            }
        }

        /// <summary>
        /// True when any bit of the combined state matches any bit of the mask. A zero mask never
        /// hides anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool HiddenByIgnoreMask(IRenderTarget node, long ignoreMask) => (node.CombinedCustomState & ignoreMask) != 0;

        /// <summary>
        /// Used only by the draw walk. It also checks the node's own Hidden and its source object's
        /// Hidden, which the hit-test walks skip here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool HiddenForRender(IRenderTarget node, long ignoreMask)
            => HiddenByIgnoreMask(node, ignoreMask) || node.Hidden || node.DataOrigin?.Hidden == true;

        /// <summary>
        /// Setting an equal value returns early so the engine is not marked modified for nothing.
        /// </summary>
        public virtual long CustomState
        {
            set
            {
                if (_customState == value) return;
                _customState = value;
                _engine.SetModified();
            }
            get => _customState;
        }

        /// <summary>
        /// Bits are ORed from this node and its source object. A bit can be added by either side
        /// but cleared by neither alone.
        /// </summary>
        public virtual long CombinedCustomState => DataOrigin == null ? _customState : _customState | DataOrigin.CustomState;

        /// <summary>
        /// Engine that this node belongs to.
        /// </summary>
        public I3DEngine Engine => _engine;

        /// <summary>
        /// Enclosing <c>RenderDevice</c>
        /// </summary>
        public RenderDevice Device => _engine.Device;

        /// <summary>
        /// Get the source object (data)
        /// </summary>
        public abstract ISpatialObject DataOrigin { get; }

        /// <summary>
        /// Do the rendering on this node.
        /// </summary>
        /// <param name="fp">frame parameters</param>
        /// <param name="matLocalToWorld">local to world coordinate transformation (update as we traverse through the tree)</param>
        /// <param name="inheritedStates">accumulated device states - useful for some subsystems (typically materials first, then lighting)</param>
        /// <returns>accumulated device states - if parent nodes expect to restore some states, they can start them here</returns>
        public abstract DeviceState Render(IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates);

        /// <summary>
        /// Get the world to local transformation for this node.
        /// </summary>
        /// <param name="t"></param>
        public virtual void GetTransformation(out Matrix t) => t = DataOrigin?.LocalTransform ?? Matrix.Identity;

        /// <summary>
        /// Build any rendering objects that are associated with this node.
        /// </summary>
        /// <remarks>
        /// This is typically invoked when a new node is created or when the rendering device has actually been changed.
        /// </remarks>
        public virtual void BuildRenderObjects()
        {
            // Children are created lazily, so a node that never had any has a null list.
            if (_children != null)
            {
                foreach (var n in _children) n.BuildRenderObjects();
            }
        }

        /// <summary>
        /// Destroy and device specific rendering objects that have been allocated in
        /// the BuildRenderObjects member.
        /// </summary>
        public virtual void DestroyRenderObjects()
        {
            // Children are created lazily, so a node that never had any has a null list.
            if (_children != null)
            {
                foreach (var n in _children) n.DestroyRenderObjects();
            }
        }

        /// <summary>
        /// Add a child node
        /// </summary>
        /// <seealso cref="RemoveChild"/>
        /// <seealso cref="HasChild"/>
        /// <seealso cref="Children"/>
        /// <seealso cref="HasChildren"/>
        public void AddChild(IRenderTarget child)
        {
            // Adding a child that is already present does nothing. No rebuild and no event fire
            // for it.
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            // The list is created on the first add.
            _children ??= new List<IRenderTarget>();
            if (!_children.Contains(child))
            {
                // The child is linked and the engine marked modified before its render objects are
                // built. The event fires last, so handlers see a fully built child.
                _children.Add(child);
                _engine.SetModified();
                child.BuildRenderObjects();
                OnChildCollectionChanged(child, true);
            }
        }

        /// <summary>
        /// Add a child node
        /// </summary>
        /// <seealso cref="RemoveChild"/>
        /// <seealso cref="HasChild"/>
        /// <seealso cref="Children"/>
        /// <seealso cref="HasChildren"/>
        public void AddChild(int pos, IRenderTarget child)
        {
            // Same rules as the add without a position. A position past the end appends. A
            // negative position makes Insert throw.
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            _children ??= new List<IRenderTarget>();
            if (!_children.Contains(child))
            {
                if (pos >= _children.Count) _children.Add(child);
                else _children.Insert(pos, child);
                _engine.SetModified();
                child.BuildRenderObjects();
                OnChildCollectionChanged(child, true);
            }
        }

        /// <summary>
        /// A null sequence is ignored. Null items inside it throw through the single-item add.
        /// </summary>
        public void AddChild(IEnumerable<IRenderTarget> child)
        {
            if (child != null)
            {
                // Items already present are skipped one by one, so a partial sequence can still
                // add the rest.
                foreach (IRenderTarget irt in child) AddChild(irt);
            }
        }

        /// <summary>
        /// Remove the given node
        /// </summary>
        /// <seealso cref="AddChild(IRenderTarget)"/>
        /// <seealso cref="HasChild(IRenderTarget)"/>
        /// <seealso cref="Children"/>
        /// <seealso cref="HasChildren"/>
        public void RemoveChild(IRenderTarget child)
        {
            // Removing a node that is not a child does nothing. Removal does not destroy or
            // dispose the child's render objects.
            if (child == null) throw new ArgumentNullException(null, Localizable.StrChildCannotBeNull);
            if (HasChild(child))
            {
                _children.Remove(child);
                _engine.SetModified();
                OnChildCollectionChanged(child, false);
            }
        }
        /// <summary>
        /// Called when children are added or removed.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="added"><c>true</c> if node was added otherwise false</param>
        /// <remarks>
        /// If you need to add or remove child nodes from a node change event handler,
        /// make sure you use one of the helper methods (e.g. DrawingGroup.Children.Add)
        /// and not one of the virtuals as it is not guaranteed that they will get the event
        /// through their overridden methods.
        /// </remarks>
        protected virtual void OnChildCollectionChanged(IRenderTarget child, bool added)
        {
            // The handler receives the parent first, then the child, then true for an add or false
            // for a remove.
            ChildCollectionChanged?.Invoke(this, child, added);
        }

        /// <summary>
        /// The child collection has been modified
        /// </summary>
        public event ChildCollectionChangedHandler ChildCollectionChanged;
        #region Children

        /// <summary>
        /// Child node collection (read only)
        /// </summary>
        /// <seealso cref="AddChild(IRenderTarget)"/>
        /// <seealso cref="RemoveChild(IRenderTarget)"/>
        /// <seealso cref="HasChild(IRenderTarget)"/>
        /// <seealso cref="HasChildren"/>
        public IEnumerable<IRenderTarget> Children => _children;

        /// <summary>
        /// Child node collection (read only)
        /// </summary>
        /// <seealso cref="AddChild(IRenderTarget)"/>
        /// <seealso cref="RemoveChild(IRenderTarget)"/>
        /// <seealso cref="HasChild(IRenderTarget)"/>
        /// <seealso cref="Children"/>
        public bool HasChildren => _children != null && _children.Count > 0;

        /// <summary>
        /// Found by reference equality through List.Contains, unless the node type overrides
        /// Equals.
        /// </summary>
        public bool HasChild(IRenderTarget child) => _children != null && _children.Contains(child);
        #endregion

        #region Virtuals

        /// <summary>
        /// Has this object been destroyed?
        /// </summary>
        public bool IsDisposed => _isDisposed;

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        /// <seealso cref="IDisposable"/>
        public virtual void Dispose()
        {
            // Render objects are torn down before the children are disposed. After this the node
            // holds no engine, so later changes that mark the engine modified would fail.
            DestroyRenderObjects();
            if (_children != null)
            {
                foreach (var n in _children) n.Dispose();
                _children.Clear();
                _children = null;
            }
            _engine = null;
            _isDisposed = true;
        }
        #endregion

        #region Various Static Search Methods
        #region A utility method to look for a parent in a named object.
        /// <summary>
        /// Find the parent object (of the given child)
        /// </summary>
        /// <param name="child">child to search for</param>
        /// <param name="startFrom">where to start</param>
        /// <remarks>The search is not-recursive to keep it quick</remarks>
        public static IRenderTarget FindParent(IRenderTarget child, IRenderTarget startFrom)
        {
            // The direct children are checked first, then each subtree depth-first. A match one
            // level down is found before any deeper one. Despite the remark above, the search does
            // recurse.
            if (startFrom.HasChildren)
            {
                foreach (var n in startFrom.Children)
                {
                    if (n == child) return startFrom;
                }
                foreach (var n in startFrom.Children)
                {
                    var result = FindParent(child, n);
                    if (result != null) return result;
                }
            }
            return null;
        }
        #endregion

        #region FindVisual - see if the given source object has any visuals associated with it
        /// <summary>
        /// Find the visual (if any) corresonding to the source object.
        /// </summary>
        /// <param name="startFrom"></param>
        /// <param name="dataOrigin"></param>
        /// <returns></returns>
        public static IRenderTarget FindVisual(IRenderTarget startFrom, ISpatialObject dataOrigin)
        {
            // The first node whose source object matches wins, checking shallow levels before deep
            // ones. A null dataOrigin matches the first node without a source object.
            if (startFrom.DataOrigin == dataOrigin)
                return startFrom;
            if (startFrom.HasChildren)
            {
                foreach (var n in startFrom.Children)
                {
                    if (n.DataOrigin == dataOrigin) return n;
                }
                foreach (var n in startFrom.Children)
                {
                    var result = FindVisual(n, dataOrigin);
                    if (result != null) return result;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Push/pop node walker
        /// </summary>
        /// <param name="node"></param>
        /// <param name="startFrom"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool FindPath_NodeWalker(IRenderTarget node, IRenderTarget startFrom, Stack<IRenderTarget> path)
        {
            // Each node is pushed on the way down and popped on a dead end. On success the stack
            // holds exactly the chain from startFrom to node.
            path.Push(startFrom);   // save our search (for the return path)
            if (startFrom == node)  // Found it?
                return true;        // yes we're done
            if (startFrom.HasChildren)
            {   // now start recursing into children
                foreach (var n in startFrom.Children)
                {
                    if (FindPath_NodeWalker(node, n, path))
                        return true;        // track back
                }
            }
            // Popping here keeps the stack equal to the current descent path.
            path.Pop();     // not here, remove us from the return path
            return false;
        }

        /// <summary>
        /// Create a top-down path of objects (within the child nodes)
        /// </summary>
        /// <param name="node"></param>
        /// <param name="startFrom"></param>
        /// <remarks>
        /// The returned (stack) first item is the startFrom. The last will be the node.
        /// </remarks>
        /// <returns></returns>
        public static Stack<IRenderTarget> FindPath(IRenderTarget node, IRenderTarget startFrom)
        {
            // Returns null when node is null or cannot be reached. Because Stack enumerates
            // last-pushed first, enumeration yields the node first and startFrom last.
            if (node == null) return null;
            // The initial capacity of 64 covers trees up to 64 deep without the stack growing.
            var path = new Stack<IRenderTarget>(64);    // Re-use as much memory as possible (try to avoid new/free)
            return FindPath_NodeWalker(node, startFrom, path) ? path : null;
        }

        /// <summary>
        /// Find out if this item is a child of the given parent
        /// </summary>
        public static bool IsChild(IRenderTarget parent, IRenderTarget child)
        {
            // Any depth counts as a child, not only direct children. The parent itself is not
            // counted as its own child.
            if (parent.HasChildren)
            {
                foreach (var n in parent.Children)
                {
                    if (n == child) return true;
                }
                foreach (var n in parent.Children)
                {
                    if (IsChild(n, child)) return true;
                }
            }
            return false;
        }

        #endregion

        #region Various Static Worker Methods

        /// <summary>
        /// Recursive rewrite.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fp"></param>
        /// <param name="matLocalToWorld"></param>
        /// <param name="inheritedStates">the states that change becuase of our action</param>
        public static void Render_NodeWalker(IRenderTarget node, IFrameParameters fp, ref Matrix matLocalToWorld, DeviceState inheritedStates)
        {
            // Check for rendering visibility for this node.
            // Although relatively rare, this should be the fastest visible comparison to make.
            if (HiddenForRender(node, fp.VisibilityMask))
                return;

            // To start, get the transformation (optimizations are made to make this as fast as possible)
            node.GetTransformation(out Matrix m);
            // The node's local matrix goes on the left of the parent's accumulated matrix
            // (row-vector convention). The result is the world matrix for this node and all of its
            // children.
            m *= matLocalToWorld;   // Compute the net --> Uses a lot of DirectX math - try to avoid memory allocation

            // Give this node an opportunity to render anything it wanted to
            var nodeFinishedInherited = node.Render(fp, ref m, inheritedStates);

            // render children, but onTop items last if possible
            int onTopPos = -1;
            // First pass draws Scene children in order and remembers the index of the first child
            // with any other order.
            int pos = 0;
            // Children receive the state this node returned, not the state it inherited.
            if (node.HasChildren)
            {
                foreach (var n in node.Children)
                {
                    if (n.RenderOrder == RenderOrder.Scene)
                        Render_NodeWalker(n, fp, ref m, nodeFinishedInherited);   //pass down to next node
                    else if (onTopPos < 0)
                        onTopPos = pos;
                    pos++;
                }
                // Second pass draws only OnTop children, after every Scene sibling, so they draw
                // over them. For example, with children [Scene, OnTop, Scene], the order is 0, 2,
                // 1.
                if (onTopPos >= 0)
                {
                    // Transparent children are drawn in a pass of their own before the OnTop ones.
                    foreach (var order in new[] { RenderOrder.Transparent, RenderOrder.OnTop })
                    {
                        pos = 0;
                        foreach (var n in node.Children)
                        {
                            // Indices before the first non-Scene child hold only Scene children, so
                            // they are skipped.
                            if (pos++ >= onTopPos && n.RenderOrder == order)
                                Render_NodeWalker(n, fp, ref m, nodeFinishedInherited);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive rewrite
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parms"></param>
        /// <param name="ignoreMask"></param>
        /// <param name="matLocalToScreen"></param>
        /// <param name="hit"></param>
        public static bool HitTest_NodeWalker(IRenderTarget node, HitTestParams parms, long ignoreMask, ref Matrix matLocalToScreen, HitResult hit)
        {
            //
            // Hidden Optimization
            //
            if (HiddenByIgnoreMask(node, ignoreMask)) return false;
            // Unlike the draw walk, the node's own Hidden property is not checked here. Only the
            // ignore mask and the source object's flag hide a node from hit tests.
            if (node.DataOrigin?.Hidden == true) return false;

            //
            // Handle User Filtering
            //
            IHitTest ihtNode = node as IHitTest;
            bool descend = true;
            // The filter can prune a whole subtree (None), skip this node while still visiting
            // its children (ChildrenOnly) or test this node alone (ContentOnly). Any other result
            // tests both.
            if (parms.Filter != null)
            {
                switch (parms.Filter(node))
                {
                    case TraverseState.None:
                        return false;
                    case TraverseState.ChildrenOnly:
                        ihtNode = null;
                        break;
                    case TraverseState.ContentOnly:
                        descend = false;
                        break;
                }
            }
            //
            // Compute the nodes transformation
            //
            Matrix m = Matrix.Identity;
            // The transform is only computed when something will use it. A childless node that is
            // not hit-testable skips the matrix multiply.
            if (ihtNode != null || node.HasChildren)
            {
                node.GetTransformation(out m);
                // The local matrix goes on the left of the accumulated local-to-screen matrix.
                m *= matLocalToScreen;      // scale by the cameras view 
            }

            //
            // Now, see if we hit this node.
            //
            bool notFound = ihtNode != null && ihtNode.HitTest(parms, ref m, hit);

            //
            // May need to search children, also.
            //
            if (descend && node.HasChildren)
            {
                // Every child is tested, even after a hit, so the shared hit object is rewritten
                // by each later match. Parent is set to the closest ancestor above the last child
                // that reported true.
                foreach (var n in node.Children)
                {
                    if (HitTest_NodeWalker(n, parms, ignoreMask, ref m, hit))
                    {
                        hit.Parent = node;
                        notFound = false;
                    }
                }
            }

            // True when this node was hit and no child reported true: a child's hit records this
            // node as its parent, and the caller one level up then leaves Parent as it is.
            return notFound;
        }

        /// <summary>
        /// Recursive node helper for RenderForHitTest
        /// </summary>
        public static void RenderForHitTest_NodeWalker(IRenderTarget node, HitTestParams parms, long ignoreMask, RenderDevice device, ref Matrix matLocalToWorld)
        {
            //
            // Hidden Optimization
            //
            if (HiddenByIgnoreMask(node, ignoreMask)) return;
            // Uses the same visibility and filter rules as the hit-test walk, so what is drawn for
            // picking matches what can be picked.
            if (node.DataOrigin?.Hidden == true) return;

            //
            // Handle Filtering
            //
            IHitTest ihtNode = node as IHitTest;
            bool descend = true;
            if (parms.Filter != null)
            {
                switch (parms.Filter(node))
                {
                    case TraverseState.None:
                        return;
                    case TraverseState.ChildrenOnly:
                        ihtNode = null;
                        break;
                    case TraverseState.ContentOnly:
                        descend = false;
                        break;
                }
            }

            //
            // Compute the nodes transformation
            //
            Matrix m = Matrix.Identity;
            // The transform is only computed when this node or its children will use it.
            if (ihtNode != null || node.HasChildren)
            {
                node.GetTransformation(out m);
                m *= matLocalToWorld;       // scale by the cameras view transformation
            }

            //
            // Render this node for hit test processing
            //
            ihtNode?.RenderForHitTest(parms, device, ref m);

            //
            // May need to search children, also.
            //
            if (descend && node.HasChildren)
            {
                foreach (var n in node.Children)
                {
                    RenderForHitTest_NodeWalker(n, parms, ignoreMask, device, ref m);
                }
            }
        }

        /// <summary>
        /// Only recurses and builds transforms. Nodes here do no measuring of their own, and leaf
        /// nodes do nothing.
        /// </summary>
        public static void UpdateHitExtents_NodeWalker(IRenderTarget node, Extents2D hitArea, ref Viewport viewPort,
            ref Matrix matLocalToScreen, long ignoreMask, Extents3D hit)
        {
            //
            // Hidden/Optimization (for speed)
            //
            if (HiddenByIgnoreMask(node, ignoreMask)) return;
            // Nodes hidden by the mask or by their source object are left out of the measured
            // extents.
            if (node.DataOrigin?.Hidden == true) return;

            //
            // Look for children that might need to be hit tested
            //
            if (node.HasChildren)
            {
                //
                // Compute the nodes transformation
                //
                node.GetTransformation(out Matrix m);
                m *= matLocalToScreen;      // scale by the cameras view transformation

                foreach (var n in node.Children)
                {
                    UpdateHitExtents_NodeWalker(n, hitArea, ref viewPort, ref m, ignoreMask, hit);
                }
            }
        }
        #endregion

        #region Private Data Members
        protected List<IRenderTarget> _children = null;
        private I3DEngine _engine = null;
        private long _customState;
        private bool _isDisposed = false;
        #endregion
    }
}
